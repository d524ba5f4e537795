// Stand-in for the Java class com.belsafen.tech.googleplay.BillingManager of the maker's Android plugins
// (Google Play in-app billing; not rebuilt). No store is reachable from here: it lists each product asked
// for with its id as title and no price, and a purchase is not paid, so it ends without completing. Only a test's own MarkNextPurchasePaid call lets the
// next purchase of a product be paid. Paid purchases stay owned until consumed and are reported again by
// recoverPurchases. It answers Unity by UnitySendMessage to "PPGoogleBillingManager" with a notification id
// whose result getResult hands out.
using System;
using System.Collections.Generic;
using System.Text.Json;
using com.unity3d.player;
using org.json;
using UnityEngine;

namespace com.belsafen.tech.googleplay {
	public class BillingManager {
		const string UnityObject = "PPGoogleBillingManager";

		static BillingManager _instance;
		static readonly HashSet<string> _paidProducts = new HashSet<string>();
		static readonly List<Dictionary<string, object>> _owned = new List<Dictionary<string, object>>();
		static int _lastOrder;

		bool _initialized;

		public class Purchase {
			public string data;
			public string signature;
			public JSONObject detail;
		}

		public class Product {
			public string productId;
			public string title;
			public string priceText = string.Empty;
			public double priceValue;
			public string priceCurrency = string.Empty;
		}

		public class RecoverResult {
			public Purchase[] data;
			public bool hasCallback;
			public bool hasContinuation;
		}

		public static BillingManager getInstance() {
			return _instance ?? (_instance = new BillingManager());
		}

		/// <summary>
		/// For tests: the next purchase of the product is paid.
		/// </summary>
		public static void MarkNextPurchasePaid(string productId) {
			_paidProducts.Add(productId);
		}

		/// <summary>
		/// For tests: whether a paid purchase of the product is owned and not consumed yet.
		/// </summary>
		public static bool IsOwned(string productId) {
			return _owned.Exists(p => (string)p["productId"] == productId);
		}

		public void initialize() {
			_initialized = true;
		}

		public void uninitialize() {
			_initialized = false;
		}

		public bool canMakePurchases() {
			return _initialized;
		}

		/// <summary>
		/// No store holds the prices, so each product is listed without one.
		/// </summary>
		public string requestProducts(string[] productIds) {
			return Answer("_PPGoogleBilling_Callback_RequestProducts", Array.ConvertAll(productIds, id => new Product { productId = id, title = id }));
		}

		public void purchaseProduct(string productId, string payload) {
			if (!_paidProducts.Remove(productId)) {
				Debug.Log("Billing: the purchase of " + productId + " was not paid and is not completed");
				return;
			}
			var values = new Dictionary<string, object> {
				{ "orderId", "GPA.0000-" + (++_lastOrder) },
				{ "productId", productId },
				{ "purchaseTime", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() },
				{ "purchaseState", 0 },
				{ "developerPayload", payload },
				{ "purchaseToken", Guid.NewGuid().ToString("N") }
			};
			_owned.Add(values);
			Answer("_PPGoogleBilling_Callback_PurchaseProduct", MakePurchase(values, values));
		}

		public void consumePurchase(string purchaseToken) {
			_owned.RemoveAll(p => (string)p["purchaseToken"] == purchaseToken);
		}

		public void recoverPurchases() {
			Answer("_PPGoogleBilling_Callback_RecoverPurchases", Recover(false));
		}

		public string recoverPurchasesWithCallback() {
			return Answer("_PPGoogleBilling_Callback_RecoverPurchases", Recover(true));
		}

		public object getResult(string notificationId) {
			return UnityPluginManager.recoverData(notificationId);
		}

		/// <summary>
		/// The owned purchases, marked as recovered in their details.
		/// </summary>
		static RecoverResult Recover(bool hasCallback) {
			var data = new Purchase[_owned.Count];
			for (int i = 0; i < data.Length; i++) {
				var detail = new Dictionary<string, object>(_owned[i]);
				detail["isRecoveredPurchase"] = true;
				data[i] = MakePurchase(_owned[i], detail);
			}
			return new RecoverResult { data = data, hasCallback = hasCallback, hasContinuation = false };
		}

		/// <summary>
		/// No store key signs anything here, so the signature is empty.
		/// </summary>
		static Purchase MakePurchase(Dictionary<string, object> values, Dictionary<string, object> detail) {
			return new Purchase { data = JsonSerializer.Serialize(values), signature = string.Empty, detail = new JSONObject(detail) };
		}

		static string Answer(string method, object result) {
			var notificationId = UnityPluginManager.storeData(result);
			UnityPlayer.UnitySendMessage(UnityObject, method, notificationId);
			return notificationId;
		}
	}
}
