/*
 * A button that asks for confirmation before leaving the minigame. A yes saves and opens the main
 * game, and a no turns the controls back on. Controls stay disabled while the prompt is open, so
 * repeated taps are ignored.
 */
using UnityEngine;
using ObvaLin.Core;
using RalteNex;

namespace ObvaLin {
	public class FinishButton : MonoBehaviour {
		
		PPSpriteButton _button;
		
		private void Awake() {
			_button = GetComponent<PPSpriteButton>();
			_button.Tap = RestartGame;
		}
		
		public void RestartGame(PPButtonBase baseButton) {
			if (!MiniGame.current.controlsIsEnabled) {
				return;
			}
			
			MiniGame.current.DisableControls();
			PromptPopup.CreateTitle(-6f, Localization.GetMessage("Main.Attention"), Localization.GetMessage("Main.RlyWantToExit")).onResult = delegate (PromptPopup p) {
				if (p.result == PromptPopupResult.Yes) { 
					GameCore.current.Save(); 
					MainGame.Open();
				} else {
					MiniGame.current.EnableControls();
				}
			};
		}
	}
}
