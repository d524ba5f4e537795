namespace ObvaLin.Core
{
    /// <summary>
    /// State of a lot. A new Lot() starts as Normal (0); the save file keeps only isBuilding and
    /// waitingToBuild, and Sleeping is inferred on load. Active and Cleaning are the names the UI
    /// uses for an awake lot whose timer runs, so they are Normal.
    /// </summary>
    public enum LotState
    {
        Normal          = 0,
        Sleeping        = 1,
        Building        = 2,
        WaitingToBuild  = 3,

        Active          = Normal,
        Cleaning        = Normal,
    }
}
