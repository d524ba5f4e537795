/*
 * Utility screen for save slots and the social API server. Numbered slot buttons, Load and Save
 * all work through the "change_slot" scene or the "s" sub-slot of the current slot. The server
 * field can override the provider's API URL, and the Update label gains an asterisk when the field
 * differs from the URL in use.
 */
using ObvaLin.Core;
using ObvaLin.GameData;
using UnityEngine;
using UnityEngine.UI;
using LitJson;
using RalteNex;

namespace ObvaLin
{
	public class UtilitiesLotUI : LotUIBase
	{
		public Color selectedColor;
		public InputField serverInput;
		public Button updateServerButton;
		public Button heyzapButton;

		/// <summary>
		/// The button's name must be a plain integer, or int.Parse throws; a null subSlot opens the
		/// slot itself.
		/// </summary>
		public void OnSlotClick(Button button)
		{
			var index = int.Parse(button.name);
			ChangeSlotScreen.newSlotIndex = index;
		    ChangeSlotScreen.subSlot = null;
			Loader.LoadLevel("change_slot");
		}

	    public void OnSaveClick()
		{
			// Saves the game JSON under an id made from the current slot and "s".
			ObvaLin.GameData.DataManager.current.Save(
				GameCore.MakeId(GameData.DataManager.currentSlot, "s"),
				w => GameCore.current.WriteJson(w)
				);
		}

		public void OnLoadClick()
		{
			// Reloads the "s" save by opening "change_slot" on the current slot.
			ChangeSlotScreen.newSlotIndex = GameData.DataManager.currentSlot;
			ChangeSlotScreen.subSlot = "s";
			Loader.LoadLevel("change_slot");
		}

		public void OnUpdateServerClick()
		{
			// The field is refilled from the provider so it shows whatever value was stored. Ideas
			// are then reported and friends requested from the new server.
			VKSocialProvider.vkApiUrl = serverInput.text;
			serverInput.text = VKSocialProvider.vkApiUrl;
			SetServerColor();
		    SocialManager.current.ReportIdeas(SocialManager.MakeIdeasReport(GameCore.current));
			SocialManager.current.RequestFriends();
		}

		public void OnResetServerClick()
		{
			serverInput.text = string.Empty;
			VKSocialProvider.vkApiUrl = string.Empty;
			SetServerColor();
			SocialManager.current.RequestFriends();
		}

		public void OnHeyzapClick()
		{
			Heyzap.HeyzapAds.ShowMediationTestSuite();
		}

		public void OnServerValueChange()
		{
			SetServerColor();
		}

		private void Start()
		{
			var indexText = GameData.DataManager.currentSlot.ToString();
			var buttons = GetComponentsInChildren<Button>();

			// Highlights the button whose name equals the current slot number.
			for (var i = 0; i < buttons.Length; ++i)
			{
				if (buttons[i].name == indexText)
					buttons[i].image.color = selectedColor;
			}

			serverInput.placeholder.GetComponent<Text>().text = "https://game-api.example/";
			var url = VKSocialProvider.vkApiUrl;
			// When the URL is still the default, the field is left empty so the placeholder shows
			// it.
			serverInput.text = url != "https://game-api.example/"
				? url
				: string.Empty;
			SetServerColor();
		}

		private void SetServerColor()
		{
			// An empty field counts as the default address.
			var isDefault = VKSocialProvider.vkApiUrl == serverInput.text.IfEmpty("https://game-api.example/");
			updateServerButton.GetComponentInChildren<Text>().text = isDefault ? "Update" : "Update*";
		}

	}
}
