namespace RalteNex {
	public static class StringExtensions {
		/// <summary>
		/// The string, or the fallback when it is null or empty.
		/// </summary>
		public static string IfEmpty(this string s, string fallback) {
			return string.IsNullOrEmpty(s) ? fallback : s;
		}

		/// <summary>
		/// The string, or the fallback when it is null, empty or only white space.
		/// </summary>
		public static string IfWhiteSpace(this string s, string fallback) {
			return PPText.IsNullOrWhiteSpace(s) ? fallback : s;
		}

		/// <summary>
		/// Breaks the text into lines of at most the given number of characters, see <see cref="PPText.Wrap"/>.
		/// </summary>
		public static string Wrap(this string s, int width) {
			return PPText.Wrap(s, width);
		}

		/// <summary>
		/// Picks the Russian form of a noun for the count: <paramref name="nom"/> for 1, 21, 31…,
		/// <paramref name="sing"/> for 2-4, 22-24…, <paramref name="plur"/> for 0, 5-20, 25-30…
		/// </summary>
		public static string Decline(this int n, string nom, string sing, string plur) {
			n = n < 0 ? -n : n;
			if (n % 100 >= 11 && n % 100 <= 14)
				return plur;
			switch (n % 10) {
			case 1:
				return nom;
			case 2:
			case 3:
			case 4:
				return sing;
			default:
				return plur;
			}
		}
	}
}
