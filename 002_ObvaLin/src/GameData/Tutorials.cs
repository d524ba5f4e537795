namespace ObvaLin.GameData {
    /// <summary>
    /// Tutorial stage numbers as compared with TutorialData.stage. CloseIdeaPopup is the stage
    /// in which only the tutorial may close the mini game's idea popup; it is stage 3, the one
    /// number no running stage uses (Tutorial.TUTORIAL_* has none for it).
    /// </summary>
    public enum Tutorials
    {
        CloseIdeaPopup = 3,
    }
}
