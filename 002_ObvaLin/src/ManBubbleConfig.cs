namespace ObvaLin
{
	/// <summary>
	/// What an island's character says: the message (empty for none) and whether the bubble stays
	/// fixed where it was created.
	/// </summary>
	public struct ManBubbleConfig
	{
		public string message;
		public bool isFixed;
	}
}
