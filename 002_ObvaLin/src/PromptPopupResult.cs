namespace ObvaLin
{
	/// <summary>
	/// A prompt's answer. Unknown (also None) means no answer yet; closing without one gives No.
	/// </summary>
	public enum PromptPopupResult
	{
		Unknown = 0,
		None = Unknown,
		Yes = 1,
		No = 2,
	}
}
