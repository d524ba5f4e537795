/*
 * One zone tile in the zone select popup. Configure shows the zone's title and icon. It then shows
 * either the play price (unlocked) or the unlock price (locked), and listens for ZoneUnlocked to
 * switch from one to the other. Tapping a locked tile opens the unlock popup, and a coroutine
 * closes the selection once that popup reports an unlock. Tapping an unlocked tile spends coins
 * and starts the zone's mini game, and it locks the shared popup so no other tile acts. During
 * parts of the tutorial the button blinks.
 */
namespace ObvaLin
{
	using Core;
	using GameData;
	using UnityEngine;
	using System.Collections;

	public class ZoneSelectBlock : MonoBehaviour
	{
		public PPSprite icon;
		public PPTextMesh zoneLabel;
		public PPTextMesh costLabel;
		public PPSpriteButton button;

		public PPTextMesh lockedLabel;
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

			var gameData = GameCore.current;
		
			if(zone.isUnlocked)
				ConfigureImagine();
			else
				ConfigureUnlock();
		
			gameData.ZoneUnlocked.AddListener(OnUnlockedChanged);

			// Only the first zone blinks, and only before the intro mini-game tutorial stage.
			if(GameCore.current.tutorialData.stage < Tutorial.TUTORIAL_INTRO_MINI && zone.index == 0)
				StartCoroutine(StartBlinking());
		}

		/// <summary>
		/// Waits one second, then waits for the tutorial character to go. It then alternates the
		/// hover and normal frames every 0.2 s while the tutorial is before the intro mini stage or
		/// at the new category stage. It stops if the button is destroyed.
		/// </summary>
		public IEnumerator StartBlinking(){
			yield return new WaitForSeconds(1f);
			while(MainGame.current.tutorial.anna != null)
				yield return null;

			while(GameCore.current.tutorialData.stage < Tutorial.TUTORIAL_INTRO_MINI || GameCore.current.tutorialData.stage == Tutorial.TUTORIAL_NEW_CATEGORY){
				if(button == null)
					yield break;
				button.GetComponent<PPSprite>().Play(button.HoverState);
				yield return new WaitForSeconds(0.2f);
				if(button == null)
					yield break;
				button.GetComponent<PPSprite>().Play(button.NormalState);
				yield return new WaitForSeconds(0.2f);
				yield return null;
			}
		}

		private void OnDestroy()
		{
			var gameData = GameCore.current;
			gameData.ZoneUnlocked.RemoveListener(OnUnlockedChanged);
		}

		private void OnTap(PPButtonBase obj)
		{
			// The popup's isLocked flag is shared by all tiles, so a tile that already started a
			// game blocks taps on the others.
			if(this._popup.isLocked)
				return;

			var gameData = GameCore.current;

			if (!this._zone.isUnlocked) 
			{
				this.openUnlockSound.Play();
				StartCoroutine(UnlockCoroutine());
				return;
			}

			var price = this._zone.GetPrice ();

			// If the player can't pay, a gold purchase offer opens instead, and nothing is locked.
			if (!gameData.SpendCoins(price))
			{
				GoldBuyPopup.Offer(20);
				return;
			}
				
			this._popup.isLocked = true;
			if(GameCore.current.tutorialData.stage < Tutorial.TUTORIAL_INTRO_MINI)
				MainGame.current.tutorial.NextStep ();
			this.spendSound.Play();
			MiniGame.StartMiniGame(this._zone.index);
		
		}

		private IEnumerator UnlockCoroutine()
		{
			var popup = Instantiate(this._popup.unlockPopupPrototype
				, new Vector3(0, 0, 20f), Quaternion.identity);
			popup.zone = this._zone;

			// Polls each frame; the loop ends when the unlock popup is destroyed or reports an
			// unlock, and only the unlock closes the zone popup.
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
			// ZoneUnlocked fires for every zone; after this tile's zone matches once, the listener
			// removes itself.
			if(zone != this._zone)
				return;
		
			ConfigureImagine();
			GameCore.current.ZoneUnlocked.RemoveListener(OnUnlockedChanged);
		}

		private void ConfigureImagine()
		{
			this._cost = this._zone.GetPrice();
			this.costLabel.text = this._cost.ToString(Tables.numberFormat);
			this.unlockedOpacity.opacity = 1.0f;
			this.lockedLabel.opacity = 0f;
		}

		private void ConfigureUnlock()
		{
			this._cost = Tables.zones[this._zone.index].unlockPrice;
			this.costLabel.text = this._cost.ToString(Tables.numberFormat);
			this.unlockedOpacity.opacity = 0f;
			this.lockedLabel.opacity = 1.0f;
			// Blinks only at the new category stage, and only when the player has enough coins to
			// unlock.
			if(GameCore.current.tutorialData.stage == Tutorial.TUTORIAL_NEW_CATEGORY)
			if(GameCore.current.coins >= this._cost)
				StartCoroutine(StartBlinking());
		}
	}
}
