/*
 * Animates a dropped pearl that the player can tap to collect. Start wires the tap and runs Drop,
 * which grows the object from zero scale while it follows a quadratic Bézier arc. Drop then starts
 * a blinking phase that fades and destroys an uncollected pearl. A tap runs Gather once: it sets
 * _isGathered, which the blinking loops poll so they stop, then flies the pearl toward
 * targetTranslateTo, credits one pearl and destroys the object.
 */
using System.Collections;
using UnityEngine;
using ObvaLin.Core;


namespace ObvaLin
{
    public class DropPearl : MonoBehaviour
    {
        public PPSprite sprite;
        public PPSpriteButton button;
        public GameObject gatherParticle;
        public float secsWait;
        public float secsBlink;
        public float pulseSpeed;
        public Vector2 p1;
        public Vector2 p2;
        public Vector2 p3;
        public float tSpeed;
        public Vector2 flySpeed;
        public Transform targetTranslateTo;
        /// <summary>
        /// Set when a tap starts gathering. It blocks a second gather and halts the blink and fade
        /// phases.
        /// </summary>
        private bool _isGathered;

        private void Start()
        {
            this.button.Tap = this.CoinTap;
            this.StartCoroutine(this.Drop());
        }

        public IEnumerator Scale()
        {
            Transform trans = this.transform;
            Vector3 oldScale = trans.localScale;
            trans.localScale = Vector3.zero;
            // Each axis grows by 0.8 per second until x reaches the original x; e.g. an original
            // scale of 1 takes about 1.25 s. The final assignment removes any overshoot.
            while (trans.localScale.x < oldScale.x)
            {
                trans.localScale = new Vector3(trans.localScale.x + Time.deltaTime * 0.8f, trans.localScale.y + Time.deltaTime * 0.8f, trans.localScale.z + Time.deltaTime * 0.8f);
                yield return null;
            }
            trans.localScale = oldScale;
        }

        public IEnumerator Move()
        {
            Transform trans = this.transform;
            Vector3 initialLp = trans.localPosition;
            float t = 0.0f;
            // Integer Random.Range excludes the upper bound, so rand is 0 or 1. On 1, all three
            // control points are mirrored in x. This writes to the fields, so the mirroring
            // carries over to any later Move call.
            int rand = UnityEngine.Random.Range(0, 2);
            if (rand == 1)
            {
                p1.x = -p1.x;
                p2.x = -p2.x;
                p3.x = -p3.x;
            }
            // Quadratic Bézier B(t) = (1−t)²p1 + 2(1−t)t·p2 + t²p3, giving offsets from the start
            // position. At t = 0 it equals p1.
            float newX = Mathf.Pow(1f - t, 2f) * p1.x + 2f * (1f - t) * t * p2.x + Mathf.Pow(t, 2f) * p3.x;
            float newY = Mathf.Pow(1f - t, 2f) * p1.y + 2f * (1f - t) * t * p2.y + Mathf.Pow(t, 2f) * p3.y;
            // Runs while x lies between p1.x and p3.x inclusive, so the move ends once x passes
            // p3.x. The end does not depend on t reaching 1. E.g. with p1.x = 0, p2.x = 10 and
            // p3.x = 20, x = 20t, and the loop ends on the first frame where t exceeds 1.
            while ((newX <= p1.x && newX >= p3.x) || (newX >= p1.x && newX <= p3.x))
            {
                // tSpeed is curve progress per second; e.g. 2 covers t from 0 to 1 in half a
                // second.
                t += Time.deltaTime * this.tSpeed;
                newX = Mathf.Pow(1f - t, 2f) * p1.x + 2f * (1f - t) * t * p2.x + Mathf.Pow(t, 2f) * p3.x;
                newY = Mathf.Pow(1f - t, 2f) * p1.y + 2f * (1f - t) * t * p2.y + Mathf.Pow(t, 2f) * p3.y;
                // Offsets are added to the position captured at the start, and z is kept.
                trans.localPosition = new Vector3(initialLp.x + newX, initialLp.y + newY, trans.localPosition.z);
                yield return null;
            }
            yield break;
        }

        public IEnumerator Drop()
        {
            // Scale runs alongside Move. Only Move is awaited before blinking starts.
            this.StartCoroutine(this.Scale());
            yield return this.StartCoroutine(this.Move());
            this.StartCoroutine(this.StartBlinking());
        }

        public IEnumerator StartBlinking()
        {
            // After secsWait, each cycle sets full opacity, fades to 0.2 and back to 1 at
            // pulseSpeed per second. Cycles repeat until secsBlink seconds have accumulated or the
            // pearl is gathered.
            yield return new WaitForSeconds(this.secsWait);
            float timePassed = 0.0f;
            while (timePassed < this.secsBlink && !this._isGathered)
            {
                this.sprite.opacity = 1f;
                timePassed += Time.deltaTime;
                while ((double)this.sprite.opacity > 0.200000002980232 && !this._isGathered)
                {
                    this.sprite.opacity -= Time.deltaTime * this.pulseSpeed;
                    timePassed += Time.deltaTime;
                    yield return null;
                }
                while (this.sprite.opacity < 1f && !this._isGathered)
                {
                    this.sprite.opacity += Time.deltaTime * this.pulseSpeed;
                    timePassed += Time.deltaTime;
                    yield return null;
                }
                yield return null;
            }
            // An ungathered pearl then fades out at 1.5 opacity per second. The second check lets
            // a tap during this fade finish its own gather, which destroys the object itself.
            if (!this._isGathered)
            {
                while (this.sprite.opacity > 0f)
                {
                    this.sprite.opacity -= Time.deltaTime * 1.5f;
                    timePassed += Time.deltaTime;
                    yield return null;
                }
                if (!this._isGathered)
                    UnityEngine.Object.Destroy(this.gameObject);
            }
        }

        public void CoinTap(PPButtonBase but)
        {
            if (this._isGathered)
                return;
            this.StartCoroutine(this.Gather());
        }

        public IEnumerator Gather()
        {
            // The particle is placed in the pearl's local space at z −2, then reparented to the
            // pearl's parent, so destroying the pearl does not take the particle with it.
            GameObject particle = UnityEngine.Object.Instantiate(this.gatherParticle);
            particle.transform.parent = this.transform;
            particle.transform.localPosition = new Vector3(0.0f, 0.0f, -2f);
            particle.transform.localScale = this.gatherParticle.transform.localScale;
            particle.transform.parent = this.transform.parent;
            this._isGathered = true;
            Transform flyPearlTransform = this.transform;
            // Launches at a fixed 60 units/s sideways and 120 up, heading away from the target in
            // x. The x of flySpeed is negated when the target lies to the right.
            Vector2 newSpeed = new Vector2(60f, 120f);
            Vector2 acceleration = this.flySpeed;
            if (this.targetTranslateTo.position.x > flyPearlTransform.position.x)
            {
                acceleration.x = -acceleration.x;
                newSpeed = new Vector2(-60f, 120f);
            }
            float newX = flyPearlTransform.position.x;
            float newY = flyPearlTransform.position.y;
            while (this.gameObject)
            {
                newX = flyPearlTransform.position.x + Time.deltaTime * newSpeed.x;
                newY = flyPearlTransform.position.y + Time.deltaTime * newSpeed.y;
                flyPearlTransform.position = new Vector3(newX, newY, flyPearlTransform.position.z);
                // When acceleration.x points away from the target, it reverses and grows fivefold.
                // This pulls the pearl back harder each time it overshoots.
                if (this.targetTranslateTo.position.x > flyPearlTransform.position.x && acceleration.x < 0f)
                    acceleration.x = -acceleration.x * 5f;
                else if (this.targetTranslateTo.position.x < flyPearlTransform.position.x && acceleration.x > 0f)
                    acceleration.x = -acceleration.x * 5f;
                newSpeed.x += acceleration.x * Time.deltaTime;
                newSpeed.y += acceleration.y * Time.deltaTime;
                // Hands off to a straight AnimationTranslateTo once the pearl is falling, is above
                // the target and moves horizontally toward it. E.g. with the target to the right,
                // speed.x > 0, speed.y < 0 and the pearl higher than the target, the handoff
                // happens.
                if (newSpeed.x > 0f && this.targetTranslateTo.position.x > flyPearlTransform.position.x && (newSpeed.y < 0f && this.targetTranslateTo.position.y < flyPearlTransform.position.y) || newSpeed.x < 0f && this.targetTranslateTo.position.x < flyPearlTransform.position.x && (newSpeed.y < 0f && this.targetTranslateTo.position.y < flyPearlTransform.position.y))
                {
                    AnimationTranslateTo animation = this.gameObject.AddComponent<AnimationTranslateTo>();
                    animation.target = this.targetTranslateTo.position;
                    animation.speed = 600f;
                    yield return this.StartCoroutine(animation.Animate());
                    // The pearl is credited only after the translate animation finishes, and then
                    // the pearl is destroyed.
                    GameCore.current.GatherPearls(1, "maingame", "drop");
                    UnityEngine.Object.Destroy(this.gameObject);
                    yield break;
                }
                yield return null;
            }
            UnityEngine.Object.Destroy(this.gameObject);
        }
    }
}
