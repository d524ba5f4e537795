/*
 * Sways an object left and right by xOffset on each side of the x position it had when the
 * coroutine started. It moves at speed units per second until the GameObject is gone, and nothing
 * here starts it.
 */
using System.Collections;
using UnityEngine;

namespace ObvaLin
{
    public class ShakingRightLeft : MonoBehaviour
    {
        public float xOffset = 100f;
        public float speed = 100f;

        private float _xStartPosition;
        private Transform _transform;

        public IEnumerator ShakeAnimation()
        {
            _transform = transform;
            _xStartPosition = _transform.position.x;

            while (gameObject != null)
            {
                var xChanged = _transform.position.x;

                // Each leg runs until the bound is passed, so the swing can overshoot by up to one
                // frame's step; the first leg starts from the current position.
                while (xChanged > _xStartPosition - xOffset)
                {
                    _transform.Translate(-speed * Time.deltaTime, 0f, 0f);
                    xChanged = _transform.position.x;
                    yield return null;
                }

                while (xChanged < _xStartPosition + xOffset)
                {
                    _transform.Translate(speed * Time.deltaTime, 0f, 0f);
                    xChanged = _transform.position.x;
                    yield return null;
                }

                yield return null;
            }
        }
    }
}
