/*
 * Popup that shows the coin count with digit grouping and, unless customTap is set, closes on the
 * close button.
 */
namespace ObvaLin
{
	using System;
	using GameData;
	using UnityEngine;

	public class YouHaveEarnedPopup : Popup
	{
		public PPSpriteButton closeButton;
		public PPTextMesh coinsCollectedText;
		public PPSprite coinsIcon;

		/// <summary>
		/// Both fields must be set before configuration; customTap leaves the close button's
		/// existing handler alone.
		/// </summary>
		[NonSerialized]
		public int coins;
		[NonSerialized]
		public bool customTap = false;

		protected override void OnConfigure()
		{
			base.OnConfigure();
			coinsCollectedText.text = this.coins.ToString("N0", Tables.numberFormat);
			if(!this.customTap)
				closeButton.Tap = OnCloseTap;
		
		}

		public void OnCloseTap(PPButtonBase button)
		{
			Close();
		}
	}
}
