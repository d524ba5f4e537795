namespace ObvaLin
{
	/// <summary>
	/// Tutorial stage numbers as compared with TutorialData.stage.
	/// </summary>
	public static class TutorialStage
	{
		public const int HatTutorial = Tutorial.TUTORIAL_HATS;
	}
}
