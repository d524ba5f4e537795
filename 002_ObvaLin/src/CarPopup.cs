/*
 * Alert popup showing a car title and social counts, either for a friend from that friend's report
 * or for the player's own car from the current game.
 */
using ObvaLin.Core;
using RalteNex;

namespace ObvaLin
{
	public class CarPopup : AlertPopup
	{
		public PPTextMesh titleLabel;
		public CarPopupSocial social;
		
		public void SetLabels(ref SocialFriend friend)
		{
			string name;
			// In the Russian locale the nameGen form is used, with friend.name passed to
			// IfWhiteSpace.
			if (Localization.currentLocale == UnityEngine.SystemLanguage.Russian)
				name = friend.nameGen.IfWhiteSpace(friend.name);
			else
				name = friend.name;
			titleLabel.text = Localization.GetMessageFormat("Main.CarPopup.Title", name);
			social.Set(ref friend.report);
		}

		public void SetLabels()
		{
			titleLabel.text = Localization.GetMessage("Main.YourCar");
			SocialIdeasReport report = SocialManager.MakeIdeasReport(GameCore.current);
			social.Set(ref report);
		}
	}
}
