/*
 * Central office variant that puts one "GirlCyan" helper on its man island on wake. When she has a
 * button, a tap opens a visitor popup about her.
 */
using ObvaLin.Core;
using UnityEngine;
using RalteNex;

namespace ObvaLin
{
	public class CentralOfficeLotSubUI : LotUIBase
	{
		public PPOpacityController opacityController;
	
		private void Awake()
		{
			ManIslandBase island = GetComponentInChildren<ManIslandBase>();
			ManBase anna = island.SpawnMan(new SingleManSpawnHelper("GirlCyan").Create, opacityController, null);
			PPButtonBase button = anna.GetComponent<PPButtonBase>();
			if (button)
				button.Tap = OnAnnaTap;
		}

		void OnAnnaTap(PPButtonBase button)
		{
			// Each tap instantiates a new popup at z 20, filled with the localized name,
			// profession and two hobbies. Its rename and hat controls are hidden.
			NewVisitorPopup popup = Instantiate(MainGame.current.newVisitorPopupPrototype, new Vector3(0f, 0f, 20f), Quaternion.identity);
			popup.SetData(new ManInfo(
				Localization.GetMessage("Main.Man.Anna.Name"),
				Localization.GetMessage("Main.Man.Anna.Profession"),
				new string[] { Localization.GetMessage("Main.Man.Anna.Hobby.1"), Localization.GetMessage("Main.Man.Anna.Hobby.2") },
				"GirlCyan"));
			popup.closeButton.Tap = popup.Close;
			popup.yourVisitorLabel.text = Localization.GetMessage("Main.YourEmployee");
			popup.nameChangeButtonContainer.SetActive(false);
			popup.hatButtonContainer.SetActive(false);
		}
	}
}
