/*
 * One choice in the build-selection popup for a lot waiting to be built, showing the lot's title,
 * icon and building cost from the zone tables. A tap pays the cost in coins and builds the lot, or
 * offers a gold purchase when the coins can't be spent.
 */
using RalteNex;
using ObvaLin.Core;
using UnityEngine;

namespace ObvaLin
{
	public class BuildSelectBlock : MonoBehaviour
	{
		public PPSprite icon;
		public PPTextMesh zoneLabel;
		public PPTextMesh costLabel;
		public PPSpriteButton button;

		private int _cost;
		private Lot _lot;
		private BuildSelectPopup _popup;

		public void Configure(BuildSelectPopup popup, Lot lot)
		{
			_lot = lot;
			_popup = popup;
			zoneLabel.text = GameData.Tables.zones[lot.zoneIndex].lots[lot.lotIndex].GetTitle();
			icon.Play("icons_" + GameData.Tables.zones[lot.zoneIndex].lots[lot.lotIndex].patternName);
			button.Tap = OnTap;
			ConfigureImagine();
		}

		void OnTap(PPButtonBase obj)
		{
			if (_popup.isLocked)
				return;
			
			GameCore game = GameCore.current;
			int cost = GameData.Tables.zones [_lot.zoneIndex].lots [_lot.lotIndex].buildingCost;
			if (!game.SpendCoins(cost))
			{
				GoldBuyPopup.Offer(transform.position.z - 5f);
				return;
			}

			// Locking first makes later taps on any block of this popup return at once, before the
			// scene reloads.
			_popup.isLocked = true;
			game.BuildLot(_lot);
			MainGame.returnlotIndex = MainGame.current.scroller.currentLotIndex;
			game.Save();
			Loader.LoadLevel(Application.loadedLevelName);
		}

		void ConfigureImagine()
		{
			_cost = GameData.Tables.zones[_lot.zoneIndex].lots[_lot.lotIndex].buildingCost;
			costLabel.text = _cost.ToString(GameData.Tables.numberFormat);
		}
	}
}
