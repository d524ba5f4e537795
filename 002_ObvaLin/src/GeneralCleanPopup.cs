/*
 * Popup offering two general cleanings, priced and timed by the first two entries of
 * Tables.generalCleanValues. Each button spends that entry's pearl cost, starts a clean of its
 * duration and closes the popup, or offers a pearl purchase if the pearls can't be spent.
 * OnConfigure fills the labels and formats durations through MakeTime.
 */
using RalteNex;
using ObvaLin.Core;
using ObvaLin.GameData;

namespace ObvaLin
{
	/// <summary>
	/// Диалоговое окошко генеральной уборки
	/// </summary>
	public class GeneralCleanPopup : Popup
	{
		public PPSpriteButton okButton;
		public PPSpriteButton button1;
		public PPSpriteButton button2;

		public PPTextMesh descriptionText;
		public PPTextMesh time1Text;
		public PPTextMesh time2Text;
		public PPTextMesh cost1Text;
		public PPTextMesh cost2Text;
		
		public static GeneralCleanPopup Create( float z )
		{
			// Loads the prefab from Resources and places it at (0, 0, z).
			return (GeneralCleanPopup)UnityEngine.Object.Instantiate( UnityEngine.Resources.Load( "Prefabs/GeneralCleanPopup", typeof( GeneralCleanPopup ) ), new UnityEngine.Vector3( 0f, 0f, z ), UnityEngine.Quaternion.identity );
		}
		
		protected override void OnConfigure()
		{
			okButton.Tap = CloseHandler;
			// The unit suffixes are cached before the MakeTime calls below, which append them.
			_daysString = Localization.GetMessage( "Main.Days" );
			_hoursString = Localization.GetMessage( "Main.Hours" );
			_minutesString = Localization.GetMessage( "Main.Minutes" );
			_secondsString = Localization.GetMessage( "Main.Seconds" );
			cost1Text.text = Tables.generalCleanValues[0].cost.ToString();
			cost2Text.text = Tables.generalCleanValues[1].cost.ToString();
			time1Text.text = MakeTime(Tables.generalCleanValues[0].time);
			time2Text.text = MakeTime(Tables.generalCleanValues[1].time);
			button1.Tap = OnButton1Tap;
			button2.Tap = OnButton2Tap;
		}

		public void OnButton1Tap(PPButtonBase b)
		{
			if (!GameCore.current.SpendPearls (Tables.generalCleanValues [0].cost, "clean", "small")) {
				PearlBuyPopup.Offer(transform.position.z - 5f);
				return;
			}

			GameCore.current.StartGeneralClean (Tables.generalCleanValues [0].time);
			Close ();

		}
		public void OnButton2Tap(PPButtonBase b)
		{
			if (!GameCore.current.SpendPearls (Tables.generalCleanValues [1].cost, "clean", "large")) {
				PearlBuyPopup.Offer(transform.position.z - 5f);
				return;
			}
			GameCore.current.StartGeneralClean (Tables.generalCleanValues [1].time);
			Close ();
		}

		/// <summary>
		/// Reused by MakeTime, which resets its length on each call.
		/// </summary>
		System.Text.StringBuilder _text = new System.Text.StringBuilder(17);
		string _daysString;
		string _hoursString;
		string _minutesString;
		string _secondsString;
		/// <summary>
		/// Formats a duration with at most two units: days and hours, hours and minutes, or minutes
		/// and seconds. state holds the largest unit found: 0 for days, 1 for hours, MaxValue for
		/// neither. Minutes appear only without days, and seconds only without days or hours. Each
		/// suffix follows its number directly, and units are joined by spaces. For example, 3725
		/// gives 1 hour 2 minutes, 125 gives 2 minutes 5 seconds, 86400 gives 1 day alone, and 0
		/// gives an empty string.
		/// </summary>
		private string MakeTime(int seconds)
		{
			_text.Length = 0;
			int state = int.MaxValue;
			int t;
			t = seconds / 24 / 60 / 60;
			if (t > 0)
			{
				_text.Append(t);
				_text.Append(_daysString);
				if (state == int.MaxValue)
					state = 0;
			}
			seconds %= 24 * 60 * 60;
			t = seconds / 60 / 60;
			if (t > 0)
			{
				if (_text.Length > 0)
					_text.Append(" ");
				_text.Append(t);
				_text.Append(_hoursString);
				if (state == int.MaxValue)
					state = 1;
			}
			if (state > 0)
			{
				seconds %= 60 * 60;
				t = seconds / 60;
				if (t > 0)
				{
					if (_text.Length > 0)
						_text.Append(" ");
					_text.Append(t);
					_text.Append(_minutesString);
				}
			}
			if (state > 1)
			{
				seconds %= 60;
				if (seconds == 0)
					return _text.ToString();
				t = seconds;
				if (_text.Length > 0)
					_text.Append(" ");
				_text.Append(t);
				_text.Append(_secondsString);
			}
			return _text.ToString();
		}
	}
}
