/*
 * Pulses the object's x and y scale from its Awake-time x scale up by bounceDistance and back
 * down, over and over, until StopAnimate is called. isBouncing is true while the coroutine runs.
 */
using UnityEngine;
using System.Collections;
	
namespace ObvaLin {
	public class AnimationBounce : MonoBehaviour {
		public float bounceDistance;
		public float speedInSec;
		public bool isBouncing = false;

		bool _animationEnded;
		Transform _objectToBounce;
		float _scaleStart;

		public void Awake() {
			_objectToBounce = gameObject.transform;
			// Only the x scale is recorded; every step writes the same value to both x and y.
			_scaleStart = transform.localScale.x;
		}

		public IEnumerator Animate() {
			_animationEnded = false;
			isBouncing = true;
			while (!_animationEnded) {

				while (_scaleStart + bounceDistance > _objectToBounce.localScale.x) {
					float newScale = _objectToBounce.localScale.x + speedInSec * Time.deltaTime;
					_objectToBounce.localScale = new Vector3(newScale, newScale, _objectToBounce.localScale.z);
					yield return null;
				} 
				
				// The stop flag is read only by the outer loop, so StopAnimate takes effect after
				// the current grow-and-shrink cycle ends.
				while (_scaleStart < _objectToBounce.localScale.x) {
					float newScale = _objectToBounce.localScale.x - speedInSec * Time.deltaTime;
					_objectToBounce.localScale = new Vector3(newScale, newScale, _objectToBounce.localScale.z);
					yield return null;
				}
				yield return null;
			}
			
			isBouncing = false;
		}

		public void StopAnimate() {
			_animationEnded = true;
		}


	}
}
