/*
 * Pulses the object's x and y scale from scaleMin up to scaleMax and back at speedInSec units per
 * second, waiting pauseSeconds before each cycle; z stays 1.
 */
using UnityEngine;
using System.Collections;

public class AnimateionScaleWithPause : MonoBehaviour
{	
	public float scaleMin;
	public float scaleMax;
	public float speedInSec;
	public float pauseSeconds;
	public bool shouldStop;
	public bool shouldBreak;
	
	private Transform _t;
	
	private void Start()
	{
		_t = transform;
		StartCoroutine(AnimateScale(true));
	}
	
	public IEnumerator AnimateScale(bool shouldRepeat)
	{
		if (shouldRepeat) {
			yield return new WaitForSeconds(pauseSeconds);
		}
		
		// shouldStop is checked only here, so it ends the loop after the current cycle, while
		// shouldBreak exits mid-cycle.
		while (gameObject && !shouldStop)
		{
			_t.localScale = new Vector3(scaleMin, scaleMin, 1);
			while (_t.localScale.x < scaleMax)
			{
				if (shouldBreak) {
					yield break;	
				}
				
				float newScale = _t.localScale.x + speedInSec * Time.deltaTime;
				_t.localScale = new Vector3(newScale, newScale, 1);
				yield return null;
			}
			while (_t.localScale.x > scaleMin)
			{
				if (shouldBreak) {
					yield break;	
				}
				
				float newScale = _t.localScale.x - speedInSec * Time.deltaTime;
				_t.localScale = new Vector3(newScale, newScale, 1);
				yield return null;
			}
			if (shouldBreak) {
				yield break;	
			}
			
			// Each pass can overshoot by one frame's step, so the scale is snapped back to
			// scaleMin.
			_t.localScale = new Vector3(scaleMin, scaleMin, 1);
			if (shouldRepeat) {
				yield return new WaitForSeconds(pauseSeconds);
			} else {
				yield break;	
			}
		}
	}
}
