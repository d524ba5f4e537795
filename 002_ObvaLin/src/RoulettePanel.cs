/*
 * Holds the wheel's sprites, their rewards and the arrow, creates spins from its configured speeds
 * and plays them. SpinArrow drives the arrow along the spin's precomputed curve, then dims the
 * losing sprites and attaches a bounce animation to the winner. BreakBounce and the next SpinArrow
 * flag that bounce to end.
 */
using UnityEngine;
using System.Collections;

namespace ObvaLin
{
    public class RoulettePanel : MonoBehaviour
    {
		/// <summary>
		/// objects, objectsResources and rouletteBack.sectorsAngles are indexed alike, since a
		/// spin's resultIndex is used in all three.
		/// </summary>
		public PPSprite[] objects;
		public Roulette.ResourceType[] objectsResources;
        public Transform arrow;
        public RouletteBack rouletteBack;

        public float rotateSpeed;
        public float rotateSecBeforeSlowdown;
        public float randomizeSecBeforeSlowdown;

        public float speedSlowDown;

        private AnimateionScaleWithPause _bounceAnimation;

        /// <summary>
        /// A spin from startAngle at rotateSpeed, held for rotateSecBeforeSlowdown plus a uniform
        /// random part of randomizeSecBeforeSlowdown, then slowed by speedSlowDown; the result is
        /// looked up in the back's sectors.
        /// </summary>
        public void MakeSpin(float startAngle, out RouletteSpin spin)
        {
            spin = new RouletteSpin(startAngle, rotateSpeed,
                rotateSecBeforeSlowdown + Random.Range(0f, randomizeSecBeforeSlowdown),
                speedSlowDown, rouletteBack.sectorsAngles, objectsResources);
        }

        public void BreakBounce()
        {
            if (_bounceAnimation != null)
            {
                _bounceAnimation.shouldBreak = true;
            }
        }

        /// <summary>
        /// Flags the previous winner's bounce to stop and restores every sprite to full opacity
        /// before animating.
        /// </summary>
        public IEnumerator SpinArrow(RouletteSpin spin)
        {
            if (_bounceAnimation != null)
            {
                _bounceAnimation.shouldStop = true;
            }

			for (int i = 0; i < objects.Length; ++i)
			{
				objects[i].opacity = 1;
			}

            float time = 0;
			float totalTime = spin.fullSpeedTime + spin.slowDownTime;

			// Ends when the spin's time runs out or the GameObject has been destroyed; the arrow
			// is then snapped to finalAngle, so frame timing cannot leave it short.
			while (gameObject && time < totalTime)
            {
                arrow.localRotation = Quaternion.Euler(0, 0, spin.GetAngleAtTime(time));

                yield return null;
                time += Time.deltaTime;
            }

			arrow.localRotation = Quaternion.Euler(0, 0, spin.finalAngle);

			for (int i = 0; i < objects.Length; ++i)
			{
				if (i != spin.resultIndex)
				{
					objects[i].opacity = 0.7f;
				}
			}

            // A new bounce component is added on each spin. It scales the winner between its
            // current scale and 1.2 times that, with speedInSec 0.5.
            _bounceAnimation = objects[spin.resultIndex].gameObject.AddComponent<AnimateionScaleWithPause>();
            _bounceAnimation.shouldStop = false;
            _bounceAnimation.scaleMin = objects[spin.resultIndex].transform.localScale.x;
            _bounceAnimation.scaleMax = _bounceAnimation.scaleMin * 1.2f;
            _bounceAnimation.speedInSec = 0.5f;
        }
    }
}
