using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

namespace RalteNex {
	/// <summary>
	/// Looks keys up in the strings table that ships with the game, the text asset
	/// Resources/Localization: { "locale": a SystemLanguage name, "messages": { key: text } }.
	/// A key the table lacks is given back as it is.
	/// </summary>
	public static class Localization {
		public const string TablePath = "Localization";

		static Dictionary<string, string> _messages;
		static SystemLanguage _locale;

		/// <summary>
		/// The language of the table's texts.
		/// </summary>
		public static SystemLanguage currentLocale {
			get {
				Load();
				return _locale;
			}
		}

		public static string GetMessage(string key) {
			Load();
			string message;
			if (key != null && _messages.TryGetValue(key, out message))
				return message;
			return key;
		}

		public static string GetMessageFormat(string key, params object[] args) {
			return string.Format(GetMessage(key), args);
		}

		/// <summary>
		/// Reads the table once, on first use; a missing table leaves every key unresolved.
		/// </summary>
		static void Load() {
			if (_messages != null)
				return;
			_messages = new Dictionary<string, string>();

			TextAsset asset = Resources.Load<TextAsset>(TablePath);
			if (asset == null)
				return;
			JObject table = JValue.FromJson(asset.text).Object();

			Enum.TryParse(table.String("locale"), out _locale);

			JObject messages = table.Object("messages");
			if (messages == null)
				return;
			foreach (KeyValuePair<string, JValue> kv in messages) {
				string text = kv.Value.String();
				if (text != null)
					_messages[kv.Key] = text;
			}
		}
	}
}
