namespace ObvaLin
{
	/// <summary>
	/// The outcome of a collected item, made before its popup opens: whether a medal was just
	/// reached, the treasure case with its gold and turtles, and the roulette spin if any.
	/// </summary>
	public struct IdeaCreatePopupData
	{
		public bool justMaxed;
		public bool treasure;
		public bool hasSpin;
		public bool hasTurtles;
		public RouletteSpin spin;
		public int gold;
	}
}
