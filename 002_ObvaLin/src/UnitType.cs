namespace ObvaLin
{
    /// <summary>
    /// How a Unit's value is read: Pixel is a fixed width (the default), Factor a share of the
    /// width that remains.
    /// </summary>
    public enum UnitType
    {
        Pixel = 0,
        Factor = 1,
    }
}
