namespace ObvaLin
{
	/// <summary>
	/// How often a lot's pattern is dealt in the mini game, ordered from common to rare.
	/// </summary>
	public enum PatternRarity
	{
		Common = 0,
		Uncommon = 1,
		Rare = 2,
	}
}
