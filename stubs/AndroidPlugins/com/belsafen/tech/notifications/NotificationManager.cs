// Stand-in for the Java class com.belsafen.tech.notifications.NotificationManager of the maker's Android
// plugins (local notifications through the system alarm service; not rebuilt). The type identifies the
// alarm, so there is one notification per type: scheduling a type again replaces it. It keeps what is
// scheduled until its type is cancelled, logs each scheduling, and shows nothing.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace com.belsafen.tech.notifications {
	public static class NotificationManager {
		public class Notification {
			public DateTime time;
			public int type;
			public string message;
		}

		static readonly List<Notification> _scheduled = new List<Notification>();

		/// <summary>
		/// For tests: the notifications scheduled and not cancelled.
		/// </summary>
		public static IList<Notification> Scheduled {
			get { return _scheduled.AsReadOnly(); }
		}

		public static void scheduleLocalNotification(int delaySeconds, int type, string message) {
			_scheduled.RemoveAll(n => n.type == type);
			var notification = new Notification { time = DateTime.Now.AddSeconds(delaySeconds), type = type, message = message };
			_scheduled.Add(notification);
			Debug.Log("Notification " + type + " scheduled for " + notification.time.ToString("yyyy-MM-dd HH:mm:ss") + ": " + message);
		}

		public static void cancelLocalNotifications(int[] types) {
			_scheduled.RemoveAll(n => Array.IndexOf(types, n.type) >= 0);
		}
	}
}
