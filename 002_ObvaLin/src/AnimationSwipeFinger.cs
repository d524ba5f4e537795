/*
 * Loops a swipe gesture on a sprite for as long as it is visible: the sprite snaps to xFrom,
 * pauses, slides right to xTo and pauses again. StartAnimation fades it in through Show first.
 * Hide fades it to opacity 0, which ends the loop, and then destroys the object after 3 s.
 */
using System.Collections;
using UnityEngine;
using ObvaLin.Core;

public class AnimationSwipeFinger : MonoBehaviour
{
	private Transform _trans;
	public PPSprite sprite;

	public float xFrom = -100f;
	public float xTo = 100f;

	public float offsetSpeedSec = 75f;
	public float opacityShowInSec = 2f;

	public float waitTime = 0.2f;

	void Start()
	{
		_trans = gameObject.transform;
	}

	public IEnumerator StartAnimation(float delay)
	{
		yield return new WaitForSeconds(delay);

		StartCoroutine(Show());
		// Each pass snaps to (xFrom, 0, 0), so y and z are reset as well.
		while (gameObject != null && sprite.opacity > 0)
		{
			// go from left to right
			_trans.localPosition = new Vector3(xFrom, 0, 0);
			yield return new WaitForSeconds(waitTime);
			yield return null;
			// From -100 to 100 at 75 units per second, a slide takes about 2.7 s, with a waitTime
			// pause on each side.
			while (_trans != null && sprite.opacity > 0 && _trans.localPosition.x < xTo)
			{
				_trans.localPosition = new Vector3(_trans.localPosition.x + offsetSpeedSec * Time.deltaTime, _trans.localPosition.y, _trans.localPosition.z);
				yield return null;
			}
			yield return new WaitForSeconds(waitTime);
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
		if (this && gameObject)
			Destroy(gameObject);
	}
}
