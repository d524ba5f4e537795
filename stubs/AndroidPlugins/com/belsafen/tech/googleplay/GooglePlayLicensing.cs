// Stand-in for the Java class com.belsafen.tech.googleplay.GooglePlayLicensing of the maker's Android
// plugins (Google Play licence verification; not rebuilt). No licence server is reachable from here, so
// every check answers not licensed. It answers Unity by UnitySendMessage to
// "PPGooglePlayLicensingManager" with a notification id whose result getCheckLicenseResult hands out.
using com.unity3d.player;

namespace com.belsafen.tech.googleplay {
	public static class GooglePlayLicensing {
		/// <summary>Status of a check: above zero licensed, below zero not licensed, zero undecided.</summary>
		const int NotLicensed = -1;

		public static string BASE64_PUBLIC_KEY;
		public static byte[] SALT;

		public class CheckLicenseResult {
			public int status;
		}

		public static string checkLicense() {
			var notificationId = UnityPluginManager.storeData(new CheckLicenseResult { status = NotLicensed });
			UnityPlayer.UnitySendMessage("PPGooglePlayLicensingManager", "_PPGooglePlay_Callback_LicensingCheck", notificationId);
			return notificationId;
		}

		public static object getCheckLicenseResult(string notificationId) {
			return UnityPluginManager.recoverData(notificationId);
		}
	}
}
