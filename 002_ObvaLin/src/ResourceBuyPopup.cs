/*
 * Popup that offers four resources for pearls. On configure, each button gets its price from
 * Tables and a fixed resource name, and the matching label shows that price. Closing it opens the
 * hat popup again for the character saved in manInfoFromLastPopup.
 */
namespace ObvaLin
{
	using Core;
	using GameData;
	using UnityEngine;
	using RalteNex;

	public class ResourceBuyPopup : RolloutPopup 
	{
		private Transform[] _slots;

		public ManInfo manInfoFromLastPopup;

		public PPTextMesh shellButtonText;
		public PPTextMesh starButtonText;
		public PPTextMesh turtleButtonText;
		public PPTextMesh amberButtonText;

		public BuyResourceButton shellButton;
		public BuyResourceButton starButton;
		public BuyResourceButton turtleButton;
		public BuyResourceButton amberButton;

		protected override void OnConfigureContent()
		{
			SetButtonsTextAndPrices();
		}

		/// <summary>
		/// Each label and button read the same Tables field, so the price shown is the price the
		/// button carries.
		/// </summary>
		public void SetButtonsTextAndPrices()
		{
			shellButtonText.text = Tables.shellPrice.ToString();
			starButtonText.text = Tables.starPrice.ToString();
			turtleButtonText.text = Tables.turtlePrice.ToString();
			amberButtonText.text = Tables.amberPrice.ToString();

			shellButton.pearlPrice = Tables.shellPrice;
			starButton.pearlPrice = Tables.starPrice;
			turtleButton.pearlPrice = Tables.turtlePrice;
			amberButton.pearlPrice = Tables.amberPrice;

			shellButton.resourceName = "shell";
			starButton.resourceName = "star";
			turtleButton.resourceName = "turtle";
			amberButton.resourceName = "amber";
		}

		protected override void OnClose()
		{
			base.OnClose();
			// The hat popup is created at z 55 and gets manInfoFromLastPopup, so the opener must
			// set that field before the popup closes.
			MainGame.current.currentFullScreenPopup = Instantiate(MainGame.current.hatPopupPrototype, new Vector3(0, 0, 55f), Quaternion.identity);
			(MainGame.current.currentFullScreenPopup as HatPopup).manInfo = manInfoFromLastPopup;
		}
	}
}
