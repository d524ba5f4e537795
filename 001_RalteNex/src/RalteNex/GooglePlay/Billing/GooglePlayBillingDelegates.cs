using System.Collections;

namespace RalteNex.GooglePlay.Billing {
	/// <summary>
	/// Handles a completed or recovered purchase. A returned enumerator runs as a coroutine before the
	/// purchase is completed; <c>null</c> means the handler is already done.
	/// </summary>
	public delegate IEnumerator GooglePlayBillingPurchaseHandler(GooglePlayBillingPurchase purchase);

	public delegate void GooglePlayBillingProductsRequestCallback(GooglePlayBillingProduct[] products);

	public delegate void GooglePlayBillingRecoverPurchasesCallback(bool success);
}
