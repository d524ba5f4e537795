/*
 * Bridges a Java billing manager to Unity. DoAwake fetches the manager and initializes it, public
 * methods forward requests, and native replies arrive as callback methods given a notification id,
 * whose result is read with getResult. Completed and recovered purchases go to the matching
 * handler, whose returned enumerator runs before CompletePurchase. While no handler is set,
 * purchases wait in a queue that is drained once a handler is assigned. Product and recovery
 * requests keep their callbacks in UnityPluginManager under the id the native call returns.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using RalteNex;
using System;

namespace RalteNex.GooglePlay.Billing {
	public class GooglePlayBillingManager : GlobalSingletonBehaviour<GooglePlayBillingManager> {
		AndroidJavaObject billingManager;
		/// <summary>
		/// Purchases that arrived while PurchaseCompleted was null. The queue is created on first
		/// need and drained by ProcessCompletedPurchases.
		/// </summary>
		Queue<GooglePlayBillingPurchase> completedPurchases;
		GooglePlayBillingPurchaseHandler purchaseCompleted;
		Queue<GooglePlayBillingPurchase> recoveredPurchases;
		GooglePlayBillingPurchaseHandler purchaseRecovered;

		public bool CanMakePurchases {
			get { return billingManager.Call<bool>("canMakePurchases"); }
		}

		public GooglePlayBillingPurchaseHandler PurchaseCompleted {
			get { return purchaseCompleted; }
			set {
				// A drain starts only when a handler replaces no handler and the queue has items.
				// Swapping one handler for another starts nothing.
				var noPurchases = purchaseCompleted == null;
				if (billingManager != null && value != null && noPurchases && completedPurchases != null && completedPurchases.Count > 0)
					StartCoroutine(ProcessCompletedPurchases());
				// The drain coroutine waits one frame before reading purchaseCompleted, so this
				// assignment, made after StartCoroutine, is in place when it looks.
				purchaseCompleted = value;
			}
		}

		public GooglePlayBillingPurchaseHandler PurchaseRecovered {
			get { return purchaseRecovered; }
			set {
				// Same rule as PurchaseCompleted, applied to recovered purchases.
				var noPurchases = purchaseRecovered == null;
				if (billingManager != null && value != null && noPurchases && recoveredPurchases != null && recoveredPurchases.Count > 0)
					StartCoroutine(ProcessRecoveredPurchases());
				purchaseRecovered = value;
			}
		}

		public void RequestProducts(GooglePlayBillingProductsRequestCallback callback, params string[] productIds) {
			// A null or empty id list is answered at once with an empty product array and makes no
			// native call. A null callback is skipped.
			if (productIds == null || productIds.Length == 0) {
				if (callback != null)
					callback(new GooglePlayBillingProduct[0]);
				return;
			}
			// The ids reach Java as one array argument. The returned id is the key under which the
			// callback waits for _PPGoogleBilling_Callback_RequestProducts.
			UnityPluginManager.StoreCallback(billingManager.Call<string>("requestProducts", new object[] { productIds }), callback);
		}

		public void Purchase(string productId, string payload) {
			// A null payload is sent as an empty string.
			billingManager.Call("purchaseProduct", productId, payload ?? string.Empty);
		}

		public void RecoverPurchases() {
			billingManager.Call("recoverPurchases");
		}

        public void RecoverPurchases(GooglePlayBillingRecoverPurchasesCallback callback) {
			// Unlike the overload above, this stores a callback, which RecoverPurchasesCoroutine
			// calls once the native result has a callback and no continuation.
			UnityPluginManager.StoreCallback(billingManager.Call<string>("recoverPurchasesWithCallback"), callback);
		}

		protected override void DoAwake() {
			base.DoAwake();
			// The Java class handle is disposed right after getInstance. The returned instance is
			// kept until DoDestroy disposes it.
			using (var cls = new AndroidJavaClass("com.belsafen.tech.googleplay.BillingManager")) {
				billingManager = cls.CallStatic<AndroidJavaObject>("getInstance");
			}
			billingManager.Call("initialize");
		}

		protected override void DoDestroy() {
			// The null check lets destruction proceed when no instance was obtained.
			if (billingManager != null) {
				billingManager.Call("uninitialize");
				billingManager.Dispose();
				billingManager = null;
			}
			base.DoDestroy();
		}

		protected override string ResolveGameObjectName() {
			return "PPGoogleBillingManager";
		}

		/// <summary>
		/// Runs the handler's enumerator to its end inside this coroutine, passing on each yielded
		/// value, and then hands the purchase to CompletePurchase.
		/// </summary>
		IEnumerator WaitForPurchase(IEnumerator e, GooglePlayBillingPurchase purchase) {
			while (e.MoveNext())
				yield return e.Current;
			CompletePurchase(purchase);
		}

		void CompletePurchase(GooglePlayBillingPurchase purchase) {
			// The handler must set both flags for the purchase to be consumed. If either flag is
			// false, no consume call is made.
			if (purchase.IsApplied && purchase.IsConsumed)
				billingManager.Call("consumePurchase", purchase.PurchaseToken);
		}

		IEnumerator ProcessCompletedPurchases() {
			// Waits one frame so the setter's assignment has taken effect. If the handler was
			// cleared in the meantime, the queue is left untouched.
			yield return null;
			if (completedPurchases == null || purchaseCompleted == null)
				yield break;
			// Purchases are handled one at a time: the next is dequeued only after the previous
			// handler's enumerator has finished.
			while (completedPurchases.Count > 0) {
				GooglePlayBillingPurchase purchase = completedPurchases.Dequeue();
				IEnumerator e = purchaseCompleted(purchase);
				if (e != null) {
					while (e.MoveNext())
						yield return e.Current;
				}
				CompletePurchase(purchase);
			}
		}

		IEnumerator ProcessRecoveredPurchases() {
			// Same one-frame wait and one-at-a-time drain as ProcessCompletedPurchases.
			yield return null;
			if (recoveredPurchases == null || purchaseRecovered == null)
				yield break;
			while (recoveredPurchases.Count > 0) {
				GooglePlayBillingPurchase purchase = recoveredPurchases.Dequeue();
				IEnumerator e = purchaseRecovered(purchase);
				if (e != null) {
					while (e.MoveNext())
						yield return e.Current;
				}
				CompletePurchase(purchase);
			}
		}

		/// <summary>
		/// Copies the raw data and signature, then reads the remaining fields from the nested
		/// detail object. Only detail is disposed here, and purchaseData stays with the caller.
		/// </summary>
		GooglePlayBillingPurchase MakePurchase(AndroidJavaObject purchaseData) {
			GooglePlayBillingPurchase purchase = new GooglePlayBillingPurchase();
			purchase.PurchaseData = purchaseData.Get<string>("data");
			purchase.PurchaseSignature = purchaseData.Get<string>("signature");
			
			using (var detail = purchaseData.Get<AndroidJavaObject>("detail")) {
				purchase.ProductId = detail.Call<string>("optString", "productId");
				purchase.OrderId = detail.Call<string>("optString", "orderId");
				purchase.PurchaseToken = detail.Call<string>("optString", "purchaseToken");
				purchase.Payload = detail.Call<string>("optString", "developerPayload");
				purchase.IsRecovered = detail.Call<bool>("optBoolean", "isRecoveredPurchase");
			}
			return purchase;
		}

		IEnumerator RecoverPurchasesCoroutine(string notificationId) {
			// Each Java element is disposed right after it is converted, and result is disposed
			// when the using block ends.
			using (AndroidJavaObject result = billingManager.Call<AndroidJavaObject>("getResult", notificationId)) {
				AndroidJavaObject[] dataArray = result.Get<AndroidJavaObject[]>("data");
				if (dataArray != null) {
					foreach (AndroidJavaObject data in dataArray) {
						GooglePlayBillingPurchase purchase = MakePurchase(data);
						data.Dispose();

						// With no handler set, recovered purchases are queued for the
						// PurchaseRecovered setter to drain.
						if (purchaseRecovered == null) {
							if (recoveredPurchases == null)
								recoveredPurchases = new Queue<GooglePlayBillingPurchase>();
							recoveredPurchases.Enqueue(purchase);
							continue;
						}
						IEnumerator handler;
						// Only an exception thrown while creating the handler's enumerator is
						// caught. That purchase is then skipped without CompletePurchase, so it is
						// not consumed here.
						try {
							handler = purchaseRecovered(purchase);
						} catch (Exception e) {
							Debug.LogError(e);
							continue;
						}
						if (handler != null) {
							while (handler.MoveNext())
								yield return handler.Current;
						}
						CompletePurchase(purchase);
					}
				}
				// The stored callback fires only when the result has a callback and
				// hasContinuation is false. It receives true when a data array was present and
				// false otherwise.
				if (result.Get<bool>("hasCallback") && !result.Get<bool>("hasContinuation")) {
					var callback = UnityPluginManager.ExtractCallback<GooglePlayBillingRecoverPurchasesCallback>(notificationId);
					if (callback != null)
						callback(dataArray != null);
				}
			}
		}

		/// <summary>
		/// Each native product is copied into the array in the order Java returned it and is
		/// disposed right after.
		/// </summary>
		void _PPGoogleBilling_Callback_RequestProducts(string notificationId) {
			var callback = UnityPluginManager.ExtractCallback<GooglePlayBillingProductsRequestCallback>(notificationId);
			AndroidJavaObject[] resultArray = billingManager.Call<AndroidJavaObject[]>("getResult", notificationId);
			var resultLength = resultArray.Length;
			GooglePlayBillingProduct[] skus = new GooglePlayBillingProduct[resultLength];
			for (int i = 0; i < resultLength; ++i) {
				AndroidJavaObject result = resultArray[i];
				skus[i].Id = result.Get<string>("productId");
				skus[i].Title = result.Get<string>("title");
				skus[i].PriceText = result.Get<string>("priceText");
				skus[i].PriceValue = result.Get<double>("priceValue");
				skus[i].PriceCurrency = result.Get<string>("priceCurrency");
				result.Dispose();
			}
			if (callback != null)
				callback(skus);
		}

		void _PPGoogleBilling_Callback_PurchaseProduct(string notificationId) {
			GooglePlayBillingPurchase purchase;
			using (AndroidJavaObject purchaseData = billingManager.Call<AndroidJavaObject>("getResult", notificationId)) {
				purchase = MakePurchase(purchaseData);
			}

			// No handler yet, so the purchase is queued for the PurchaseCompleted setter.
			if (purchaseCompleted == null) {
				if (completedPurchases == null)
					completedPurchases = new Queue<GooglePlayBillingPurchase>();
				completedPurchases.Enqueue(purchase);
				return;
			}
			// A handler that returns an enumerator runs as a coroutine and completion waits for
			// it. A null return completes immediately.
			var handler = purchaseCompleted(purchase);
			if (handler != null)
				StartCoroutine(WaitForPurchase(handler, purchase));
			else
				CompletePurchase(purchase);
		}

		void _PPGoogleBilling_Callback_RecoverPurchases(string notificationId) {
			StartCoroutine(RecoverPurchasesCoroutine(notificationId));
		}
	}

	/// <summary>
	/// Plain data for one purchase. The handler sets IsApplied and IsConsumed to ask
	/// CompletePurchase to consume it.
	/// </summary>
	public class GooglePlayBillingPurchase {
		public string PurchaseData;
		public string PurchaseSignature;
		public string PurchaseToken;
		public string ProductId;
		public string OrderId;
		public string Payload;
		public bool IsRecovered;
		public bool IsApplied;
		public bool IsConsumed;
	}
}
