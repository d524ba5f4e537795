using System.Text;

namespace RalteNex {
	/// <summary>
	/// Text helpers for PP labels, which do not wrap by themselves.
	/// </summary>
	public static class PPText {
		/// <summary>
		/// Word-wraps text to lines of at most width characters, keeping its own line breaks; a
		/// word longer than width gets a line of its own. Null or empty text is returned as it is.
		/// </summary>
		public static string Wrap(string text, int width) {
			if (string.IsNullOrEmpty(text))
				return text;

			StringBuilder sb = new StringBuilder(text.Length + 8);
			string[] lines = text.Split('\n');
			for (int l = 0; l < lines.Length; l++) {
				if (l > 0)
					sb.Append('\n');

				int lineLength = 0;
				string[] words = lines[l].Split(' ');
				for (int w = 0; w < words.Length; w++) {
					string word = words[w];
					if (word.Length == 0)
						continue;
					if (lineLength > 0 && lineLength + 1 + word.Length > width) {
						sb.Append('\n');
						lineLength = 0;
					}
					if (lineLength > 0) {
						sb.Append(' ');
						lineLength++;
					}
					sb.Append(word);
					lineLength += word.Length;
				}
			}
			return sb.ToString();
		}

		public static bool IsNullOrWhiteSpace(string text) {
			if (text == null)
				return true;
			for (int i = 0; i < text.Length; i++) {
				if (!char.IsWhiteSpace(text[i]))
					return false;
			}
			return true;
		}
	}
}
