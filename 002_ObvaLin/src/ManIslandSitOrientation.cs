namespace ObvaLin
{
	/// <summary>
	/// Facing of a seated figure. The order indexes ManIslandSit.Orientations: east, north,
	/// flipped east (west), south.
	/// </summary>
	public enum ManIslandSitOrientation
	{
		East = 0,
		North = 1,
		West = 2,
		South = 3,
	}
}
