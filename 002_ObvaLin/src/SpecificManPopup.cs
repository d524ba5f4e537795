/*
 * Tap handler that opens the new-visitor popup with a ManInfo built from the inspector fields. The
 * popup is shown read-only: rename and hat controls are hidden, and the label is replaced with the
 * localized "Main.YourEmployee".
 */
namespace ObvaLin
{
	using UnityEngine;

	public class SpecificManPopup : MonoBehaviour 
	{
		public string manName;
		public string profession;
		public string[] hobbies;
		public PPSpriteBundle spritebundle;
		public PPSpriteButton button;
		
		private void Start()
		{
			this.button.Tap = ShowPopup;
		}

		public void ShowPopup(PPButtonBase button)
		{
			// The sprite bundle's asset name is passed as the fourth ManInfo argument.
			var info = new Core.ManInfo(manName, profession, hobbies,spritebundle.name);
			var newVisitorPopup = Instantiate(
				MainGame.current.newVisitorPopupPrototype
				, new Vector3(0, 0, 20f)
				, Quaternion.identity);
			
			newVisitorPopup.SetData(info);
			newVisitorPopup.closeButton.Tap = newVisitorPopup.Close;
			newVisitorPopup.yourVisitorLabel.text = RalteNex.Localization.GetMessage("Main.YourEmployee");
			newVisitorPopup.nameChangeButtonContainer.SetActive(false);
			newVisitorPopup.hatButtonContainer.SetActive(false);
			
		}
	}

}
