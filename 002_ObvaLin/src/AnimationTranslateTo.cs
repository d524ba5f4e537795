/*
 * A coroutine that moves the object in x and y to a world-space target. When speed is zero or
 * less, each axis covers its distance in travelTime seconds; otherwise speed is split between the
 * axes in proportion to the distance left on each. The loop ends when both axes have reached or
 * passed the target, and then the position snaps to it, z included.
 */
using UnityEngine;
using System.Collections;

namespace ObvaLin {
	public class AnimationTranslateTo : MonoBehaviour {
		public Vector3 target;
		public float travelTime;
		public float speed;

		private float _speedX;
		private float _speedY;
		private Transform _objectToTranslate;
		private bool _animationEnded;

		public IEnumerator Animate() {
			_objectToTranslate = gameObject.transform;
			// The one-unit z shift happens before the distances are measured, and z is not moved
			// again until the final snap.
			_objectToTranslate.Translate(0, 0, -1); //Z below UI elements

			float distanceX = target.x - _objectToTranslate.position.x;
			float distanceY = target.y - _objectToTranslate.position.y;

			if (speed <= 0) {
				_speedX = distanceX / travelTime;
				// An axis nearer than 0.01 gets zero speed, so it counts as reached from the first
				// frame.
				if (Mathf.Abs(distanceX) < 0.01f) {
					_speedX = 0;
				}

				_speedY = distanceY / travelTime;
				if (Mathf.Abs(distanceY) < 0.01f) {
					_speedY = 0;
				}
			} else {
				float wholeDistance = Mathf.Abs(distanceX) + Mathf.Abs(distanceY);
				// A target already reached makes wholeDistance zero; y then takes the whole speed
				// and the first frame snaps to the target.
				float xPart = wholeDistance > 0 ? Mathf.Abs(distanceX) / wholeDistance : 0;
				float yPart = 1f - xPart;

				// Example: dx = 3, dy = -1 and speed 100 give xPart 0.75, which means 75 units per
				// second on x and -25 on y.
				_speedX = xPart * speed * Mathf.Sign(distanceX);
				_speedY = yPart * speed * Mathf.Sign(distanceY);
			}

			while (!_animationEnded) {
				_objectToTranslate.Translate(_speedX * Time.deltaTime, _speedY * Time.deltaTime, 0);

				bool xReached = false;
				bool yReached = false;

				// For an axis with zero speed one of these two checks always holds, so that axis
				// never holds up the end.
				if (_speedX <= 0) {
					if (_objectToTranslate.position.x <= target.x) {
						xReached = true;
					}
				}

				if (_speedX >= 0) {
					if (_objectToTranslate.position.x >= target.x) {
						xReached = true;
					}
				}

				if (_speedY <= 0) {
					if (_objectToTranslate.position.y <= target.y) {
						yReached = true;
					}
				}

				if (_speedY >= 0) {
					if (_objectToTranslate.position.y >= target.y) {
						yReached = true;
					}
				}

				if (xReached && yReached) {
					_animationEnded = true;
					_objectToTranslate.position = target;
				}

				yield return null;
			}
		}
	}
}
