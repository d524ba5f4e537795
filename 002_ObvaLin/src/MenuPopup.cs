/*
 * Menu popup that wires its optional buttons when its content is configured. The social button
 * appears only when a social provider exists and fills its label; otherwise the button is hidden.
 * Every other button closes this popup and opens a prototype popup registered as the game's
 * current full-screen popup.
 */
using UnityEngine;
using RalteNex;

namespace ObvaLin {
public class MenuPopup : RolloutPopup {
	public PPSpriteButton authorsButton;
	public PPSpriteButton notificationsButton;
	public PPSpriteButton settingsButton;
	public PPSpriteButton socialButton;
	public Transform socialLabel;
	public MenuPopup authorsPopupPrototype;
	public MenuPopup notificPopupPrototype;
	public MenuPopup settingsPopupPrototype;
	public bool isMainMenu = false;

	protected override void OnConfigureContent() {
		SetButtons();
	}

	public virtual void SetButtons() {
		if (socialButton) {
			if (SocialManager.current.provider != null &&
				SocialManager.current.provider.CreateSettingsLabel(socialLabel, opacityController)) {
				// Closes the menu only if the provider actually returned a settings popup.
				socialButton.Tap = b => {
					var popup = SocialManager.current.provider.ShowSettingsUI();
					if (popup) {
						ClosePopup();
						// z of 55 matches the depth used for the other full-screen popups below.
						popup.transform.position = new Vector3(0, 0, 55.0f);
						MainGame.current.currentFullScreenPopup = popup;
					}
				};
			} else {
				socialButton.gameObject.SetActive(false);
			}
		}
		
		if (authorsButton) {
			authorsButton.Tap = OnAuthorsTap;
		}

		if (notificationsButton) {
			notificationsButton.Tap = OnNotificationsTap;
		}

		if (settingsButton) {
			settingsButton.Tap = OnSettingsTap;
		}
	}

	/// <summary>
	/// Tap handlers share one pattern: close first, then instantiate the chosen prototype at the
	/// origin.
	/// </summary>
	public void OnSettingsTap (PPButtonBase b) {
		ClosePopup();
		MainGame.current.currentFullScreenPopup = Instantiate (settingsPopupPrototype, new Vector3 (0.0f, 0.0f, 55.0f), Quaternion.identity);
	}

	public void OnNotificationsTap (PPButtonBase b) {
		ClosePopup();
		MainGame.current.currentFullScreenPopup = Instantiate (notificPopupPrototype, new Vector3 (0.0f, 0.0f, 55.0f), Quaternion.identity);
	}

	public void OnAuthorsTap (PPButtonBase b) {
		ClosePopup();
		MainGame.current.currentFullScreenPopup = Instantiate (authorsPopupPrototype, new Vector3 (0.0f, 0.0f, 55.0f), Quaternion.identity);
	}
}

}
