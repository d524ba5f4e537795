// Stand-in for the Android class org.json.JSONObject (part of the Android platform, not rebuilt): a JSON
// object whose values the C# side reads with optString and optBoolean.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace org.json {
	public class JSONObject {
		readonly Dictionary<string, object> _values;

		public JSONObject(Dictionary<string, object> values) {
			_values = values;
		}

		/// <summary>
		/// The value as text, or an empty string when the key is missing or null.
		/// </summary>
		public string optString(string name) {
			object value;
			if (!_values.TryGetValue(name, out value) || value == null)
				return string.Empty;
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The value if it is a boolean, otherwise false.
		/// </summary>
		public bool optBoolean(string name) {
			object value;
			return _values.TryGetValue(name, out value) && value is bool && (bool)value;
		}
	}
}
