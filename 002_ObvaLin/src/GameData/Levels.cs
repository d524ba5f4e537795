namespace ObvaLin.GameData {
    /// <summary>
    /// Lot levels as compared with Lot.availableLevel.
    /// </summary>
    public enum Levels
    {
        Max = Tables.MaxLevel,
    }
}
