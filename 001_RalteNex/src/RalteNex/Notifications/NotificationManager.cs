/*
 * Schedules and cancels local notifications through a static Java class, but only for type ids
 * registered first. RegisterNotifications adds ids to a set and scheduling checks that set.
 * Cancelling sends all registered ids as an array that is cached until a new id appears.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using RalteNex;

namespace RalteNex.Notifications {
	public sealed class NotificationManager : GlobalSingletonBehaviour<NotificationManager> {
		
		#region Variables
		
		int[] _notificationTypesCache;
		HashSet<int> _notificationTypes = new HashSet<int>();
		[NonSerialized]
		AndroidJavaClass _plugin;

		#endregion
		
		#region Properties

		AndroidJavaClass plugin {
			// Created on first use, and created again if accessed after DoDestroy disposed it.
			get { return _plugin ?? (_plugin = new AndroidJavaClass("com.belsafen.tech.notifications.NotificationManager")); }
		}

		#endregion

		protected override void DoDestroy() {
			if (_plugin != null) {
				_plugin.Dispose();
				_plugin = null;
			}
			base.DoDestroy();
		}

		protected override string ResolveGameObjectName() {
			return "PPNotificationManager";
		}
		
		#region Public methods
		
		public void RegisterNotifications(params int[] types) {
			if (types == null)
				return;
			for (int i = 0; i < types.Length; i++)
				if (_notificationTypes.Add(types[i]))
					_notificationTypesCache = null;
		}
		
		public void Register(NotificationType types, bool remote) {}
		
		public void ScheduleLocalNotification(DateTime dateTime, int type, string message) {
			if (!_notificationTypes.Contains(type))
				return;
			// Delay in whole seconds from now, both sides in UTC, with the fraction truncated.
			// E.g. 90.7 s ahead sends 90, and a past time gives a negative value.
			plugin.CallStatic("scheduleLocalNotification", (int)(dateTime.ToUniversalTime() - DateTime.UtcNow).TotalSeconds, type, message);
		}
		
		public void CancelAllLocalNotifications() {
			// The array is built on the first cancel and built again after a new type is registered.
			if (_notificationTypesCache == null) {
				_notificationTypesCache = new int[_notificationTypes.Count];
				_notificationTypes.CopyTo(_notificationTypesCache);
			}
			plugin.CallStatic("cancelLocalNotifications", (object)_notificationTypesCache);
		}
		#endregion
	}
}
