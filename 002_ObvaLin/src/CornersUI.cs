/*
 * Plays the "corners" animation on every PPSprite under this object, itself included.
 */
using UnityEngine;

namespace ObvaLin
{
	public class CornersUI: MonoBehaviour
	{
		public void SetCornersSprites()
		{
			var	sprites=GetComponentsInChildren<PPSprite>();
			for(int i=0;i<sprites.Length;i++)
			{
				sprites[i].Play("corners");
			}

		}
	}
}
