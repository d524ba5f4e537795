using System;

namespace RalteNex.Notifications {
	/// <summary>
	/// Kinds of notifications an application registers for.
	/// </summary>
	[Flags]
	public enum NotificationType {
		System = 1
	}
}
