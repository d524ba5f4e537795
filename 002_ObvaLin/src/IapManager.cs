/*
 * Keeps a cache of store product details, grants game currency for completed Google Play purchases
 * and only marks a purchase applied and consumed after the grant has been saved. On wake it
 * subscribes to the billing purchase events and fills the cache for every id in the InApps table;
 * on resume the cache is cleared and refilled the same way. A completed or recovered purchase is
 * looked up in the InApps table, the currency is added once the game core is loaded, the game is
 * saved, and on a successful save the purchase is logged and flagged as consumed. The coroutines
 * are returned to the billing event handler, and null is returned when nothing is left to wait
 * for.
 */
using UnityEngine;
using RalteNex.GooglePlay.Billing;
using ObvaLin.Core;
using ObvaLin.GameData;
using System;
using System.Collections;
using System.Collections.Generic;

namespace ObvaLin
{
    public class IapManager : GlobalSingletonBehaviour<IapManager>
    {
        /// <summary>
        /// Product details by store id; filled only from RequestProducts results, and read by
        /// Consume for the logged title and price.
        /// </summary>
        private Dictionary<string, IapProduct> _cachedProducts = new Dictionary<string, IapProduct>();

        public bool CanMakePayments { get { return GooglePlayBillingManager.current.CanMakePurchases; } }

        protected override void DoAwake()
        {
            // Recovered purchases go through the same handler as new ones, so they are granted,
            // saved and consumed by the same steps.
            GooglePlayBillingManager.current.PurchaseCompleted += OnGooglePurchaseCompleted;
            GooglePlayBillingManager.current.PurchaseRecovered += OnGooglePurchaseCompleted;

            // The no-op callback means this request exists only to fill _cachedProducts as a side
            // effect.
            var ids = new string[Tables.InApps.Count];
            Tables.InApps.Keys.CopyTo(ids, 0);
            RequestProducts(DummyProductRequestCallback, ids);
        }

        void OnApplicationPause(bool pause)
        {
            // Runs only when the app resumes; clearing first makes the next RequestProducts go to
            // the store for every id instead of answering from the cache.
            if (!pause)
            {
                _cachedProducts.Clear();
                var ids = new string[Tables.InApps.Count];
                Tables.InApps.Keys.CopyTo(ids, 0);
                RequestProducts(DummyProductRequestCallback, ids);
            }
        }

        public bool TryGetCachedProduct(string productId, out IapProduct product)
        {
            return _cachedProducts.TryGetValue(productId, out product);
        }

        public void RequestProducts(Action<IapProduct[]> callback, params string[] ids)
        {
            // A null callback, null ids or an empty list returns without calling back at all.
            if (callback == null || ids == null || ids.Length == 0) return;

            bool hasAll = true;
            for (int i = 0; i < ids.Length; i++)
            {
                if (!_cachedProducts.ContainsKey(ids[i]))
                {
                    hasAll = false;
                    break;
                }
            }

            // The cache answers synchronously, in the same order as ids; if even one id is
            // missing, the whole list is requested from the store again.
            if (hasAll)
            {
                var result = new IapProduct[ids.Length];
                for (int i = 0; i < ids.Length; i++)
                {
                    _cachedProducts.TryGetValue(ids[i], out result[i]);
                }
                callback(result);
            }
            else
                GooglePlayBillingManager.current.RequestProducts(products =>
                {
                    // Store results are copied into IapProduct and overwrite cache entries by id;
                    // the callback gets the store's array in the store's order, not reordered to
                    // match ids.
                    var result = Array.ConvertAll(products, x => new IapProduct
                    {
                        Id = x.Id,
                        Title = x.Title,
                        PriceText = x.PriceText,
                        PriceValue = x.PriceValue,
                        PriceCurrency = x.PriceCurrency
                    });

                    for (int i = 0; i < result.Length; i++)
                    {
                        _cachedProducts[result[i].Id] = result[i];
                    }

                    callback(result);
                }, ids);
        }

        public void Purchase(string productId)
        {
            GooglePlayBillingManager.current.Purchase(productId, string.Empty);
        }

        public void RestorePurchases()
        {
            GooglePlayBillingManager.current.RecoverPurchases();
        }

        private static void DummyProductRequestCallback(IapProduct[] products)
        {
        }

        /// <summary>
        /// Expects the product to be in the cache already. Logs the purchase with its token, data
        /// and signature, then sets IsApplied, and sets IsConsumed from the flag, which every
        /// caller here passes as true.
        /// </summary>
        private void Consume(object purchase, Tables.InAppType type, bool consumable)
        {
            var googlePurchase = (GooglePlayBillingPurchase)purchase;
            var product = _cachedProducts[googlePurchase.ProductId];
            GlobalSingletonBehaviour<StatisticsManager>.current.LogPurchase(
                type.ToString(),
                googlePurchase.PurchaseToken,
                googlePurchase.ProductId,
                product.Title,
                product.PriceValue,
                product.PriceCurrency,
                null,
                googlePurchase.PurchaseData,
                googlePurchase.PurchaseSignature);
            googlePurchase.IsApplied = true;
            googlePurchase.IsConsumed = consumable;
        }

        /// <summary>
        /// Types other than Pearls and Coins grant nothing. For Pearls the text after the last '.'
        /// of the id is passed along: "shop.pearls.pack5" gives "pack5", and an id with no dot
        /// gives the whole id, because LastIndexOf returns -1 and adding 1 gives 0.
        /// </summary>
        private void GiveConsumables(Tables.InAppType type, string productId, int totalValue)
        {
            switch (type)
            {
                case Tables.InAppType.Pearls:
                    GlobalSingleton<GameCore>.current.BuyPearls(totalValue, productId.Substring(productId.LastIndexOf('.') + 1));
                    break;
                case Tables.InAppType.Coins:
                    GlobalSingleton<GameCore>.current.BuyCoins(totalValue);
                    break;
            }
        }

        /// <summary>
        /// With a value of 0 nothing is granted and the purchase is consumed at once. Otherwise, if
        /// the core is not loaded or the save is still running, a waiting coroutine is returned. A
        /// save that has already failed returns null without consuming, so the purchase stays
        /// unapplied.
        /// </summary>
        private IEnumerator AddConsumables(Tables.InAppType type, string productId, int totalValue, object purchase)
        {
            if (totalValue > 0)
            {
                if (!GlobalSingleton<GameCore>.current.isLoaded)
                    return WaitForCoreAndConsume(type, productId, totalValue, purchase);
                GiveConsumables(type, productId, totalValue);
                var save = GlobalSingleton<GameCore>.current.Save();
                if (!save.IsCompleted)
                    return WaitForSaveAndConsume(save, type, purchase);
                else if (!save.IsSuccessful)
                    return null;
            }

            Consume(purchase, type, true);
            return null;
        }

        /// <summary>
        /// Consumes only after the save has finished and succeeded.
        /// </summary>
        private IEnumerator WaitForSaveAndConsume(SaveOperationResult save, Tables.InAppType type, object purchase)
        {
            while (!save.IsCompleted) yield return null;
            if (save.IsSuccessful)
                Consume(purchase, type, true);
        }

        /// <summary>
        /// Waits for the core to load, then grants and saves the same way AddConsumables does,
        /// consuming only on a successful save.
        /// </summary>
        private IEnumerator WaitForCoreAndConsume(Tables.InAppType type, string productId, int totalValue, object purchase)
        {
            while (!GlobalSingleton<GameCore>.current.isLoaded) yield return null;

            GiveConsumables(type, productId, totalValue);
            var r = GlobalSingleton<GameCore>.current.Save();
            while (!r.IsCompleted) yield return null;
            if (r.IsSuccessful)
                Consume(purchase, type, true);
        }

        private IEnumerator OnGooglePurchaseCompleted(GooglePlayBillingPurchase purchase)
        {
            Tables.InApp data;
            // A product id missing from the InApps table returns null, so the purchase is neither
            // granted nor consumed.
            if (Tables.InApps.TryGetValue(purchase.ProductId, out data))
            {
                return AddConsumables(data.type, purchase.ProductId, data.value, purchase);
            }
            else return null;
        }
    }
}
