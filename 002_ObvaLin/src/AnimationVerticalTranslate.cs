/*
 * Moves the object's local y from yStartPos to yEndPos at a constant rate, so that the move lasts
 * speedSec seconds. The direction enum picks the stop test, and None returns at once. Awake caches
 * the transform; SetInitialState computes the rate and places the object at the start.
 */
using UnityEngine;
using System.Collections;

namespace ObvaLin {
	public class AnimationVerticalTranslate : MonoBehaviour {
		public enum VerticalTranslate{
			None,
			TopToBot,
			BotToTop
		}

		public float yStartPos;
		public float yEndPos;
		public float speedSec;
		public VerticalTranslate verticalTranslate;

		private float _speedY;
		private Transform _objectToTranslate;
		private bool _animationEnded;

		public void Awake() {
			_objectToTranslate = gameObject.transform;
		}

		public void SetInitialState() {
			// The sign of the rate comes from the positions, not from the enum. Example: start 2
			// and end -1 over 0.5 s give -6 per second, which fits TopToBot.
			_speedY = (yEndPos - yStartPos) / speedSec;
			_objectToTranslate.localPosition = new Vector3(_objectToTranslate.localPosition.x, yStartPos, _objectToTranslate.localPosition.z);
		}

		public IEnumerator Animate() {
			_animationEnded = false;

			if (verticalTranslate == VerticalTranslate.None) {
				yield break;
			}

			while (!_animationEnded) {
				_objectToTranslate.Translate(0, _speedY * Time.deltaTime, 0);

				if (verticalTranslate == VerticalTranslate.TopToBot) {
					// Overshoot is clamped to yEndPos, and the loop ends on that pass.
					if (_objectToTranslate.localPosition.y <= yEndPos) {
					_animationEnded = true;
					_objectToTranslate.localPosition = new Vector3(_objectToTranslate.localPosition.x, yEndPos, _objectToTranslate.localPosition.z);
					yield return null;
					}
				}

				if (verticalTranslate == VerticalTranslate.BotToTop) {
					if (_objectToTranslate.localPosition.y >= yEndPos) {
					_animationEnded = true;
					_objectToTranslate.localPosition = new Vector3(_objectToTranslate.localPosition.x, yEndPos, _objectToTranslate.localPosition.z);
					yield return null;
					}
				}

				yield return null;
			}
		}
	}
}
