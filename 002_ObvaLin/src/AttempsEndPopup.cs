/*
 * A popup shown when the minigame's attempts run out. It offers three choices: finish, which
 * closes and dispatches AttemptsEndPopupClose; buy buyAttemptsCount attempts with pearls at a
 * price that rises by one after each purchase; or watch a rewarded Heyzap video for
 * freeAttemptsCount attempts. OnOpen wires the buttons and registers the ad listener, and
 * OnDestroy clears the listener and restores the music. HandleAd mutes the music during ads, dims
 * the free button while no ad is available and grants attempts only when a view completes.
 */
using UnityEngine;
using System.Collections;
using ObvaLin.Core;
using RalteNex;

namespace ObvaLin {
	public class AttempsEndPopup : Popup {
		public const int AttemptsEndPopupClose = 0;
		
		public PPSpriteButton finishButton;
		public PPSpriteButton freeAttemptsButton;
		public PPOpacityController freeAttemptsOpacity;
		public PPSpriteButton buyAttemptsButton;

		public PPTextMesh priceText;

		public int freeAttemptsCount = 5;
		public int buyAttemptsCount = 5;

		public EventDispatcher<AttempsEndPopup> events = new EventDispatcher<AttempsEndPopup>();
	
		protected override void OnOpen() {
			finishButton.Tap = FinishGame;
			freeAttemptsButton.Tap = GiveFreeAttempts;
			buyAttemptsButton.Tap = BuyAttempts;
			// The price is shown once when the popup opens.
			priceText.text = MiniGame.current.moreAttemptsPrice.ToString();

			Heyzap.HZIncentivizedAd.SetDisplayListener(HandleAd);
			HandleAdAvailableChanged();
			if (!Heyzap.HZIncentivizedAd.IsAvailable()) {
				Heyzap.HZIncentivizedAd.Fetch();
			}
		}
		
		protected override void OnDestroy() {
			PPSoundManager.current.musicVolumeLocal = 1f;
			// Ad events after this are no longer this popup's.
			Heyzap.HZIncentivizedAd.SetDisplayListener(null);
			
			base.OnDestroy();
		}

		public void FinishGame(PPButtonBase button) {
			// Only this path dispatches the close event; the buy and reward paths call Close
			// directly.
			ClosePopup();
		}
	
		public void BuyAttempts(PPButtonBase button) {
			if (GameCore.current.SpendPearls(MiniGame.current.moreAttemptsPrice, "minigame", "attempts")) {
				MiniGame.current.moreAttemptsPrice++;	
				MiniGame.current.ChangeAttempts(buyAttemptsCount); 
				Close();
			} else {
				// When there are not enough pearls, a pearl purchase offer opens 5 units in front
				// and this popup stays open.
				PearlBuyPopup.Offer(transform.position.z - 5f);
			}
		}

		public void GiveFreeAttempts(PPButtonBase button) {
			if (Heyzap.HZIncentivizedAd.IsAvailable()) {
				StartCoroutine(ShowVideoAd());
			} else {
				AlertPopup.Create(-7f, Localization.GetMessage("Main.AdsNotAvailable"));
			}
		}

		IEnumerator ShowVideoAd() {
			PromptPopup prompt = PromptPopup.Create(transform.position.z - 5f, Localization.GetMessage("Main.DoYouWantToWatchVideo"));
			// The coroutine waits while the prompt exists and has no answer; a prompt destroyed
			// without an answer counts as No.
			while (prompt && prompt.result == PromptPopupResult.None) {
				yield return null;
			}
			
			if (!prompt || prompt.result == PromptPopupResult.No) {
				yield break;
			}
			
			// Music is muted before the ad starts; the ad's "hide" event or OnDestroy sets it back
			// to 1.
			PPSoundManager.current.musicVolumeLocal = 0;

			// Show an ad
			Heyzap.HZIncentivizedAd.Show();
		}
		
		void HandleAd(string adState, string adTag) {
			if (adState == "show") {
				PPSoundManager.current.musicVolumeLocal = 0;
			} else if (adState == "hide") {
				PPSoundManager.current.musicVolumeLocal = 1f;
			} else if (adState == "available") {
				// This event is fired whenever an ad becomes available or unavailable
				HandleAdAvailableChanged();
			} else if (adState == "incentivized_result_complete") {
				HandleAdAvailableChanged();
				// Attempts are granted only on a completed view; an incomplete view just refreshes
				// the button state.
				StartCoroutine(GiveFreeAttempts());
			} else if (adState == "incentivized_result_incomplete") {
				HandleAdAvailableChanged();
			} else if (adState == "failed") {
				AlertPopup.Create(-7f, Localization.GetMessage("Main.AdsNotAvailable"));
			}
		}

		IEnumerator GiveFreeAttempts() {
			MiniGame.current.ChangeAttempts(freeAttemptsCount);
			AlertPopup popup = AlertPopup.Create(transform.position.z - 5f, string.Format(Localization.GetMessage("Main.YouRecievedFreeAttempts"), freeAttemptsCount));
			// The coroutine waits until the alert is gone, then fetches a new ad if needed and
			// closes.
			while (popup) {
				yield return null;
			}
			if (!Heyzap.HZIncentivizedAd.IsAvailable()) {
				Heyzap.HZIncentivizedAd.Fetch();
			}
			Close();
		}
		
		void HandleAdAvailableChanged() {
			bool available = Heyzap.HZIncentivizedAd.IsAvailable();
			// A value of 0.75 only dims the button; a tap with no ad available shows the
			// not-available alert.
			freeAttemptsOpacity.opacity = available ? 1f : 0.75f;
		}

		void ClosePopup() {
			Close();
			events.DispatchEvent(AttemptsEndPopupClose, this);
		}
	}
}
