/*
 * Star meter that fills from the bottom as items are collected, by cropping its top. It switches
 * to the full "visitor_on" sprite when maxed, or when all items are collected and the upgrade flag
 * is set.
 */
using UnityEngine;

public class Star : MonoBehaviour
{
	public PPCroppedSprite croppedSprite;
	public PPSprite normalSprite;
	
	private float _croppedHeight;

	public void Awake()
	{
		// The cropped sprite is started here so its full height is available to record.
		croppedSprite.Start();
		_croppedHeight = croppedSprite.height;
	}
	
	public void DoCrop(bool isMaxed,bool upgardedEnough, int itemsCount, int maxItems)
	{
		if (isMaxed)
		{
			croppedSprite.opacity = 0f;
			normalSprite.Play("visitor_on");
			return;
		}

		var heightMultipler = ((float) itemsCount /  (float) maxItems);
		if (heightMultipler == 1.0f && upgardedEnough)
		{
			croppedSprite.opacity = 0f;
			normalSprite.Play("visitor_on");
			return;
		}
		// The crop covers the missing share from the top: height 40 with 3 of 4 items crops 10.
		// When all items are collected but upgardedEnough is false, the crop is 0 with no sprite
		// switch.
		var height = Mathf.RoundToInt(_croppedHeight - (_croppedHeight * heightMultipler));
		croppedSprite.crop = new RectOffset(0, 0, height, 0);
		croppedSprite.UpdateCrop();
	}

}
