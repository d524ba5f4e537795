/*
 * Button that buys gold through IapManager using the product id in inApp, and does nothing when
 * payments can't be made.
 */
using RalteNex;
using ObvaLin.Core;
using UnityEngine;

namespace ObvaLin
{
	public class BuyGoldButton : MonoBehaviour
	{
		public PPSpriteButton button;
		public PPTextMesh amountText;
		public PPTextMesh priceText;
		public string inApp;

		public string fullInApp 
		{
			get
			{
				// Built on first read and cached, so later changes to inApp are not picked up.
				return _fullInapp ?? (_fullInapp = string.Empty 
				                      + inApp);
			}		
		}

		private string _fullInapp;

		
		void Start()
		{
			button.Tap = AddGold;
		}

		public void AddGold(PPButtonBase b)
		{
			if (GlobalSingletonBehaviour<IapManager>.current.CanMakePayments)
			{
				GlobalSingletonBehaviour<IapManager>.current.Purchase(fullInApp);
			}
		}
	}
}
