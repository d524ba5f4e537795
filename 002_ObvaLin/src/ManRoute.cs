using System;

namespace ObvaLin
{
	/// <summary>
	/// An undirected path between two spots of an island; either end may be the start.
	/// </summary>
	[Serializable]
	public struct ManRoute
	{
		public ManSpot spot1;
		public ManSpot spot2;
	}
}
