/*
 * Sways a sprite between -offset and +offset on its local x axis while it is visible.
 * StartAnimation waits its delay, fades the sprite in through Show, and then loops the sweep until
 * opacity reaches 0. Hide performs that fade-out and later destroys the object, so calling Hide is
 * what ends the loop.
 */
using System.Collections;
using UnityEngine;
using ObvaLin.Core;

namespace ObvaLin
{

	public class AnimationRightLeftMove : MonoBehaviour
	{
		private Transform _trans;
		public PPSprite sprite;

		public float offset = 100f;
		
		/// <summary>
		/// Units per second. With offset 100 and speed 75, one full sweep of 200 units takes about
		/// 2.7 s.
		/// </summary>
		public float offsetSpeedSec = 75f;
		public float opacityShowInSec = 2f;

		void Start()
		{
			_trans = gameObject.transform;	
		}

		public IEnumerator StartAnimation(float delay)
		{
			yield return new WaitForSeconds(delay);

			// StartCoroutine runs Show up to its first yield at once, so opacity is already above
			// 0 when the loop condition is first checked.
			StartCoroutine(Show());
			while (_trans != null && gameObject != null && sprite.opacity > 0)
			{
				// go left
				while (_trans != null && sprite.opacity > 0 && _trans.localPosition.x > -offset)
				{
					_trans.localPosition = new Vector3(_trans.localPosition.x - offsetSpeedSec * Time.deltaTime, _trans.localPosition.y, _trans.localPosition.z);
					yield return null;
				}
	
				// go right
				while (_trans != null && sprite.opacity > 0 && _trans.localPosition.x < offset)
				{
					_trans.localPosition = new Vector3(_trans.localPosition.x + offsetSpeedSec * Time.deltaTime, _trans.localPosition.y, _trans.localPosition.z);
					yield return null;
				}
				yield return null;
			}
		}
		
		public IEnumerator Show()
		{
			while (sprite.opacity < 1f)
			{
				sprite.opacity += Time.deltaTime * opacityShowInSec;
				yield return null;
			}
		}
		
		public IEnumerator Hide()
		{
			while (sprite.opacity > 0f)
			{
				sprite.opacity -= Time.deltaTime * opacityShowInSec;
				yield return null;
			}

			yield return new WaitForSeconds(3f);
			// This is false once the component has been destroyed during the 3 s wait.
			if (this != null)
				Destroy(gameObject);
		}
	}
}
