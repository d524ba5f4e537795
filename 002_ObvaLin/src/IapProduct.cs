namespace ObvaLin
{
    /// <summary>
    /// A store product with its localized title and price, as IapManager caches it.
    /// </summary>
    public struct IapProduct
    {
        public string Id;
        public string Title;
        public string PriceText;
        public double PriceValue;
        public string PriceCurrency;
    }
}
