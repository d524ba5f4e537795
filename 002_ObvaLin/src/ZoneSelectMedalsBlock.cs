/*
 * Zone tile that works like the coin tile but charges medals. Configure shows the title, icon and
 * the player's medal total, then the play price or unlock price, and listens for this zone's
 * unlock. Tapping a locked tile opens the unlock popup and closes the selection once it reports an
 * unlock. Tapping an unlocked tile spends medals and starts the mini game, locking the shared
 * popup. There is no tutorial blinking.
 */
namespace ObvaLin
{
	using Core;
	using GameData;
	using UnityEngine;
	using System.Collections;
	using RalteNex;

	public class ZoneSelectMedalsBlock : MonoBehaviour
	{
		public PPSprite icon;
		public PPTextMesh zoneLabel;
		public PPTextMesh costLabel;
		public PPTextMesh medalsTotalLabel;
		public PPTextMesh lockedLabel;
		public PPSpriteButton button;

		public PPOpacityController unlockedOpacity;

		public PPAudioClipAlias spendSound;
		public PPAudioClipAlias openUnlockSound;

		private int _cost;
		private Zone _zone;
		private ZoneSelectPopup _popup;

		public void Configure(ZoneSelectPopup popup, Zone zone)
		{
			this._popup = popup;
			this._zone = zone;
		
			this.zoneLabel.text = Tables.zones[zone.index].GetTitle();
			this.icon.Play(Tables.zones[zone.index].icon);
			this.button.Tap = OnTap;

			// The medal total is read once, here, and is not refreshed later.
			medalsTotalLabel.text = GameCore.current.GetMedals().ToString();

			var gameData = GameCore.current;

			if(zone.isUnlocked)
				ConfigureImagine();
			else
				ConfigureUnlock();
		
			gameData.ZoneUnlocked.AddListener(OnUnlockedChanged);
		}

		private IEnumerator UnlockCoroutine()
		{
			var popup = Instantiate(this._popup.unlockPopupPrototype
				, new Vector3(0, 0, 20f), Quaternion.identity);
			popup.zone = this._zone;

			// Polls the unlock popup each frame until it is destroyed or reports an unlock.
			while (popup)
			{
				if (popup.unlocked) 
				{
					this._popup.ClosePopup();
					break;
				}
				yield return null;
			}
		}

		private void OnUnlockedChanged(Zone zone)
		{
			// Ignores other zones, and unsubscribes after its own zone unlocks.
			if(zone != this._zone)
				return;
		
			ConfigureImagine();
			GameCore.current.ZoneUnlocked.RemoveListener(OnUnlockedChanged);
		}

		private void ConfigureUnlock()
		{
			this._cost = Tables.zones[this._zone.index].unlockPrice;
			this.costLabel.text = this._cost.ToString(Tables.numberFormat);
			this.unlockedOpacity.opacity = 0f;
			this.lockedLabel.opacity = 1.0f;
		
		}

		private void OnDestroy()
		{
			var gameData = GameCore.current;
			gameData.ZoneUnlocked.RemoveListener(OnUnlockedChanged);
		}

		private void OnTap(PPButtonBase obj)
		{
			if(this._popup.isLocked)
				return;
		
			var gameData = GameCore.current;
		
			if (!this._zone.isUnlocked) 
			{
				this.openUnlockSound.Play();
				StartCoroutine(UnlockCoroutine());
				return;
			}
		
			var price = this._zone.GetPrice();
		
			// On failure it only shows a "not enough medals" alert, and the popup stays unlocked.
			if (!gameData.SpendMedals(price))
			{
				AlertPopup.Create(20, Localization.GetMessage("Main.NotEnoughMedals"));
				return;
			}

			
			// Locks the shared popup so other tiles ignore taps while the mini game starts.
			this._popup.isLocked = true;
			this.spendSound.Play();
			MiniGame.StartMiniGame(this._zone.index);
		
		}
	
		private void ConfigureImagine()
		{
			this._cost = this._zone.GetPrice();
			this.costLabel.text = this._cost.ToString(Tables.numberFormat);
			this.unlockedOpacity.opacity = 1.0f;
			this.lockedLabel.opacity = 0f;
		}
	}
}
