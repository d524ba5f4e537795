using System;
using System.Diagnostics;
using System.IO;
using UnityEngine;

namespace RalteNex {
	/// <summary>
	/// Platform services: storage folders, URLs and requests that must outlive the frame loop.
	/// </summary>
	public static class PlatformUtilities {
		/// <summary>
		/// Folder the game's save files go to, inside the persistent data path; created on first use.
		/// </summary>
		public static string saveDataDirectory {
			get {
				var path = Path.Combine(Application.persistentDataPath, "SaveData");
				Directory.CreateDirectory(path);
				return path;
			}
		}

		/// <summary>
		/// Unity hands a Java null from a plugin call back as a null AndroidJavaObject, so the object is returned
		/// as it is.
		/// </summary>
		public static AndroidJavaObject OrNull(AndroidJavaObject obj) {
			return obj;
		}

		/// <summary>
		/// Hands the URL to the system's handler for it. Returns false when nothing can open it, such as an app
		/// scheme with no app installed.
		/// </summary>
		public static bool OpenUrl(string url) {
			try {
				using (Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }))
					return true;
			} catch (Exception e) {
				UnityEngine.Debug.Log("Cannot open " + url + ": " + e.Message);
				return false;
			}
		}

		/// <summary>
		/// Posts the form without a coroutine, so the request goes on while the application is paused.
		/// </summary>
		public static void SendBackgroundPostRequest(string url, WWWForm form) {
			new WWW(url, form);
		}
	}
}
