// Stand-in for the Java class com.belsafen.tech.googleplay.ObbDownloader of the maker's Android plugins
// (download of Google Play expansion files; not rebuilt). Plain: nothing ships as an expansion file here,
// so the files count as present and a download reports completed at once, by UnitySendMessage to
// "PPGooglePlayObbDownloader" with the state number.
using com.unity3d.player;

namespace com.belsafen.tech.googleplay {
	public class ObbDownloader {
		/// <summary>The downloader library's STATE_COMPLETED.</summary>
		const int StateCompleted = 5;

		public bool check() {
			return true;
		}

		public void download() {
			UnityPlayer.UnitySendMessage("PPGooglePlayObbDownloader", "_PPGooglePlay_Callback_DownloadStateChanged", StateCompleted.ToString());
		}

		public void restart() {
			download();
		}

		/// <summary>
		/// There is no download service to bind to.
		/// </summary>
		public void connect() {
		}

		public void disconnect() {
		}
	}
}
