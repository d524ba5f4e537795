using System;
using System.Collections.Generic;
using UnityEngine;

namespace RalteNex {
	/// <summary>
	/// Bridge to native plugins. A native call returns a notification id; the C# callback waits under that id
	/// until the plugin's message with the same id arrives.
	/// </summary>
	public static class UnityPluginManager {
		static readonly Dictionary<string, Delegate> _callbacks = new Dictionary<string, Delegate>();

		public static void StoreCallback(string notificationId, Delegate callback) {
			if (callback == null)
				return;
			_callbacks[notificationId] = callback;
		}

		/// <summary>
		/// Removes and returns the callback stored under the id, or <c>null</c> if there is none of that type.
		/// </summary>
		public static T ExtractCallback<T>(string notificationId) where T : class {
			Delegate callback;
			if (!_callbacks.TryGetValue(notificationId, out callback))
				return null;
			_callbacks.Remove(notificationId);
			return callback as T;
		}

		public static class Android {
			/// <summary>
			/// Takes the data a Java plugin parked under the id for its message; the caller disposes it.
			/// </summary>
			public static AndroidJavaObject RecoverData(string notificationId) {
				using (var cls = new AndroidJavaClass("com.belsafen.tech.UnityPluginManager"))
					return cls.CallStatic<AndroidJavaObject>("recoverData", notificationId);
			}
		}
	}
}
