/*
 * Bobs a sprite on its local y axis between offsetMin and offsetMax while it is visible, leaving x
 * and z unchanged. StartAnimation fades the sprite in through Show, then alternates a descent to
 * offsetMin and a climb to offsetMax until opacity reaches 0. Hide performs that fade-out and
 * destroys the object 3 s later.
 */
using System.Collections;
using UnityEngine;
using ObvaLin.Core;

namespace ObvaLin
{

	public class AnimationUpDownMove : MonoBehaviour
	{
		private Transform _trans;
		public PPSprite sprite;

		public float offsetMax = 100f;
		public float offsetMin = 50f;
		
		/// <summary>
		/// With offsetMin 50, offsetMax 100 and 75 units per second, each leg takes about 0.67 s.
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

			// It is started before the loop so that the first Show step lifts opacity above 0
			// before the condition is checked.
			StartCoroutine(Show());
			while (_trans != null && gameObject != null && sprite.opacity > 0)
			{
				// go down
				while (_trans != null && sprite.opacity > 0 && _trans.localPosition.y > offsetMin)
				{
					_trans.localPosition = new Vector3(_trans.localPosition.x, _trans.localPosition.y - offsetSpeedSec * Time.deltaTime, _trans.localPosition.z);
					yield return null;
				}
	
				// go up
				while (_trans != null && sprite.opacity > 0 && _trans.localPosition.y < offsetMax)
				{
					_trans.localPosition = new Vector3(_trans.localPosition.x, _trans.localPosition.y + offsetSpeedSec * Time.deltaTime, _trans.localPosition.z);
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
			if (this != null)
				Destroy(gameObject);
		}
	}
}
