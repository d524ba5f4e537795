// Stand-in for the Java class com.belsafen.tech.UnityPluginManager of the maker's Android plugins (not
// rebuilt): the plugins park the data of a message to Unity under a notification id, and the C# side
// (RalteNex.UnityPluginManager.Android.RecoverData) takes it back by that id.
using System.Collections.Generic;

namespace com.belsafen.tech {
	public static class UnityPluginManager {
		static readonly Dictionary<string, object> _data = new Dictionary<string, object>();
		static int _lastId;

		/// <summary>
		/// Keeps the data and returns the new notification id it is kept under.
		/// </summary>
		public static string storeData(object data) {
			var notificationId = (++_lastId).ToString();
			_data[notificationId] = data;
			return notificationId;
		}

		/// <summary>
		/// Removes and returns the data kept under the id, or null.
		/// </summary>
		public static object recoverData(string notificationId) {
			object data;
			if (notificationId == null || !_data.TryGetValue(notificationId, out data))
				return null;
			_data.Remove(notificationId);
			return data;
		}
	}
}
