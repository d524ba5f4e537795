namespace RalteNex.GooglePlay.Billing {
	/// <summary>
	/// A product as the store lists it.
	/// </summary>
	public struct GooglePlayBillingProduct {
		public string Id;
		public string Title;
		public string PriceText;
		public double PriceValue;
		public string PriceCurrency;
	}
}
