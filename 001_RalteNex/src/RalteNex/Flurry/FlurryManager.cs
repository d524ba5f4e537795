/*
 * Plain lazily created singleton, not a Unity component. The private constructor leaves current as
 * the only way to get an instance.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RalteNex.Flurry {
	public sealed class FlurryManager {
		static FlurryManager _current;
		bool _started;
		string _appId;
		FlurryManager() {
		}
		public static FlurryManager current {
			get {
				return _current ?? (_current = new FlurryManager());
			}
		}
		public void Initialize(string appId, bool enableCrashAnalytics) {}
		public void StartSession() {}
		/// <summary>
		/// Returns early unless a session is marked started, so a second call changes nothing.
		/// </summary>
		public void StopSession() {
			if (!_started)
				return;
			_started = false;
		}
		public void LogEvent(string eventName, Dictionary<string, string> parameters) {}
		public void LogEvent(string eventName, params string[] parameters) {}
	}
}
