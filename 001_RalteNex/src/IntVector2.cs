using System;

namespace RalteNex {
	/// <summary>
	/// A pair of ints; public fields so the inspector can store them (e.g. a sector's degree range).
	/// </summary>
	[Serializable]
	public struct IntVector2 {
		public int x;
		public int y;

		public IntVector2(int x, int y) {
			this.x = x;
			this.y = y;
		}
	}
}
