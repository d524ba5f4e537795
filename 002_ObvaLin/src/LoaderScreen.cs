/*
 * Sets up services on wake and moves on once the game has loaded. Awake brings up statistics,
 * local notifications, the Heyzap ads SDK, Google Play licensing and in-app purchases, and hooks
 * GameCore's notification events to the notification manager. Start then waits each frame until
 * GameCore reports it is loaded and opens the scene that follows this one in build order.
 */
using ObvaLin.Core;
using RalteNex;
using RalteNex.GooglePlay;
using RalteNex.VK;
using UnityEngine;
using PlayscapeNotification = RalteNex.Notifications.NotificationManager;
using PlayscapeNotificationType = RalteNex.Notifications.NotificationType;
using System.Collections;
using RalteNex.Notifications;
using Heyzap;

namespace ObvaLin
{
	public class LoaderScreen : MonoBehaviour
	{
		public const int VKAppId = 0;

		// Код издателя для Heyzap
		public const string HeyzapPublisherId = "YOUR_HEYZAP_PUBLISHER_ID";

		public const string GooglePlayLicensingKey = "YOUR_GOOGLE_PLAY_LICENSING_KEY";

		private void Awake()
		{
			GlobalSingletonBehaviour<StatisticsManager>.Initialize();
			PlayscapeNotification.current.Register(PlayscapeNotificationType.System, true);
			PlayscapeNotification.current.RegisterNotifications(GameCore.AllNotifications);
			// When GameCore clears its notifications, every scheduled local notification is
			// cancelled. Each notification GameCore registers is scheduled for its time, type and
			// message.
			GameCore.current.ClearAllNotifications += delegate
			{
				PlayscapeNotification.current.CancelAllLocalNotifications();
			};
			GameCore.current.RegisterNotification += delegate(System.DateTime dateTime, int type, string message)
			{
				RalteNex.Notifications.NotificationManager.current.ScheduleLocalNotification(dateTime, type, message);
			};
			HeyzapAds.Start(HeyzapPublisherId, HeyzapAds.FLAG_NO_OPTIONS);
			HZIncentivizedAd.Fetch ();
			GlobalSingletonBehaviour<GooglePlayLicensingManager>.current.Configure(GooglePlayLicensingKey,
				new byte[] {  });
			GlobalSingletonBehaviour<IapManager>.Initialize();

			Screen.fullScreen = true;
		}
	
		private IEnumerator Start()
		{
			Loader.FinishLoading();

			while (!GameCore.current.isLoaded)
				yield return null;

			Application.LoadLevel(Application.loadedLevel + 1);
		}
	}
}
