/*
 * Scales the camera viewport width by the screen aspect relative to baseHeightWidhtRatio, rounding
 * each step to two decimals.
 */
using UnityEngine;

public class CameraWidthSetter : MonoBehaviour
{
	public float baseCameraWidth = 0.84f;
	public float baseHeightWidhtRatio = 1.5f;

	public void Awake() {
		// E.g. height 1920, width 1080: ratio 1.78, coefficient 1.19, width 1.00.
		float screenRatio = 	Mathf.Round((float)Screen.height / (float)Screen.width * 100f) / 100f;
		float ratioCoef = Mathf.Round (screenRatio/baseHeightWidhtRatio * 100f) / 100f;
		
		float width = Mathf.Round(baseCameraWidth * ratioCoef * 100f) / 100f;
		camera.rect = new Rect(camera.rect.x, camera.rect.y, width , camera.rect.height);
	}
}
