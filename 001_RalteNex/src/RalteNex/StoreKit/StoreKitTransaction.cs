/*
 * Plain data for one transaction. NotificationId is visible only inside its assembly.
 */
using UnityEngine;

namespace RalteNex.StoreKit {
	public class StoreKitTransaction {
		internal string NotificationId;
		public string Id;
		public byte[] Receipt;
		public string ProductId;
		public int ProductQuantity;
		public bool IsConsumed;
	}
}
