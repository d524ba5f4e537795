// Stand-in for the Java class com.belsafen.tech.googleplay.GooglePlayAds of the maker's Android plugins
// (Google Play ads; not rebuilt). Plain: no ad network is reachable from here, so no ad is ever loaded
// or shown and the calls that would load or show one do nothing.
namespace com.belsafen.tech.googleplay {
	public static class GooglePlayAds {
		public static string AD_UNIT_ID;

		public static bool isInterstitialLoaded() {
			return false;
		}

		public static void addTestDevice(string deviceId) {
		}

		public static void preloadInterstitial() {
		}

		public static void showInterstitial(bool onlyOnce) {
		}

		public static void createAd(string adUnitId, bool bottom) {
		}

		public static void showAd() {
		}

		public static void hideAd() {
		}

		public static void destroyAd() {
		}
	}
}
