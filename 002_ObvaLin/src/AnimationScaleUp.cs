/*
 * Grows the object's x and y scale from scaleMin to scaleMax over scaleSpeedSec seconds.
 * SetInitialState must run before Animate, because it caches the transform, computes the rate and
 * resets the scale.
 */
using UnityEngine;
using System.Collections;

namespace ObvaLin {
	public class AnimationScaleUp : MonoBehaviour {
		public float scaleMin;
		public float scaleMax;
		public float scaleSpeedSec;

		private float _scaleSpeed;
		private bool _animationEnded;
		private Transform _objectToScale;

		public void SetInitialState() {
			_objectToScale = gameObject.transform;
			// Example: min 0, max 1 over 0.14 s gives about 7.14 scale units per second.
			_scaleSpeed = (scaleMax - scaleMin) / scaleSpeedSec;
			_objectToScale.localScale = new Vector3(scaleMin, scaleMin, 1);
		}
	
		public IEnumerator Animate() {
			_animationEnded = false;
			while (!_animationEnded) {
				float newXScale = _objectToScale.localScale.x + _scaleSpeed * Time.deltaTime;
				float newYScale = _objectToScale.localScale.y + _scaleSpeed * Time.deltaTime;
				_objectToScale.localScale = new Vector3(newXScale, newYScale, 1);

				// A step that overshoots is clamped back to scaleMax on the frame the animation
				// ends.
				if (newXScale >= scaleMax) {
					_animationEnded = true;
					_objectToScale.localScale = new Vector3(scaleMax, scaleMax, 1);
					yield return null;
				}

				yield return null;			
			}
		}
	}
}
