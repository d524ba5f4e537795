namespace ObvaLin
{
	/// <summary>
	/// Creates the character an island hosts; lotUi is the lot the island belongs to, or null.
	/// </summary>
	public delegate ManBase ManSpawnDelegate( ManIslandBase island, PPOpacityController opacityController, LotUI lotUi );
}
