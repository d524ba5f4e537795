using System.Collections.Generic;

namespace RalteNex {
	/// <summary>
	/// A string map handed to the Java plugins' calls, such as the parameters of a VK API request. The map is a
	/// <see cref="Dictionary{TKey,TValue}"/> of strings, filled key by key.
	/// </summary>
	public static class NativeDictionary {
		public static object Create(int capacity) {
			return new Dictionary<string, string>(capacity);
		}

		/// <summary>
		/// Sets the value of the key, replacing an earlier one.
		/// </summary>
		public static void AddString(object dictionary, string key, string value) {
			((Dictionary<string, string>)dictionary)[key] = value;
		}

		/// <summary>
		/// Releases the map's contents once the native call has copied them.
		/// </summary>
		public static void Free(object dictionary) {
			((Dictionary<string, string>)dictionary).Clear();
		}
	}
}
