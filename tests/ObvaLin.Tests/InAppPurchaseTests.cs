/*
 * Checks in-app purchases through the Google Play billing layer: paid and unpaid purchases, a
 * purchase that arrives before any handler is set, recovery of a purchase left unapplied, and the
 * reported revenue. JavaBilling decides whether the next purchase is paid and reports what is
 * still owned.
 */
using System;
using System.IO;
using ObvaLin.GameData;
using RalteNex.GooglePlay.Billing;
using UnityEngine;
using Xunit;
using JavaBilling = com.belsafen.tech.googleplay.BillingManager;

namespace ObvaLin.Tests
{
    [Collection("Engine")]
    public class InAppPurchaseTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts from a reset engine with
        /// its own data folder.
        /// </summary>
        public InAppPurchaseTests()
        {
            EngineHost.Reset();
            EngineHost.DataFolder = Directory.CreateTempSubdirectory("obvalin-billing-").FullName;
        }

        public void Dispose()
        {
            // Resetting again after each test keeps singletons made here out of later tests in the
            // collection.
            EngineHost.Reset();
        }

        static GooglePlayBillingPurchaseHandler Applying(Action<GooglePlayBillingPurchase> seen)
        {
            // The handler records the purchase, then marks it applied and consumed. The tests
            // below treat that as the signal for billing to stop owning the product.
            return p => { seen(p); p.IsApplied = true; p.IsConsumed = true; return null; };
        }

        [Fact]
        public void APaidPurchaseGrantsItsPearlsIsSavedAndConsumedAnUnpaidOneNothing()
        {
            var folder = GameTestHost.NewFolder();
            var core = GameTestHost.Start(folder);
            var product = Tables.InAppPrefix + "pearls";
            IapManager.current.Purchase(product);
            EngineHost.RunFrames(3);
            Assert.Equal(0, core.pearls);

            // The first purchase was not marked paid and granted nothing. Only after
            // MarkNextPurchasePaid are pearls granted, the product consumed, and the total read
            // back from a restart on the same folder.
            JavaBilling.MarkNextPurchasePaid(product);
            IapManager.current.Purchase(product);
            EngineHost.RunFrames(3);
            Assert.Equal(Tables.InApps[product].value, core.pearls);
            Assert.False(JavaBilling.IsOwned(product));
            Assert.Equal(Tables.InApps[product].value, GameTestHost.Start(folder).pearls);
        }

        [Fact]
        public void APurchaseBeforeAnyHandlerIsReplayedWhenOneIsSet()
        {
            JavaBilling.MarkNextPurchasePaid("test.early");
            GooglePlayBillingManager.current.Purchase("test.early", null);
            EngineHost.RunFrame();
            string seen = null;
            // The purchase completed one frame before any handler was set. Setting the handler
            // must replay it and then consume it.
            GooglePlayBillingManager.current.PurchaseCompleted = Applying(p => seen = p.ProductId);
            EngineHost.RunFrames(2);
            Assert.Equal("test.early", seen);
            Assert.False(JavaBilling.IsOwned("test.early"));
        }

        [Fact]
        public void APurchaseNotAppliedStaysOwnedAndIsRecovered()
        {
            // This handler returns without marking the purchase applied, so the product stays
            // owned until the recovery handler below applies it.
            GooglePlayBillingManager.current.PurchaseCompleted = p => null;
            JavaBilling.MarkNextPurchasePaid("test.kept");
            GooglePlayBillingManager.current.Purchase("test.kept", null);
            EngineHost.RunFrame();
            Assert.True(JavaBilling.IsOwned("test.kept"));

            bool recovered = false;
            bool? success = null;
            GooglePlayBillingManager.current.PurchaseRecovered = Applying(p => recovered |= p.ProductId == "test.kept" && p.IsRecovered);
            GooglePlayBillingManager.current.RecoverPurchases(s => success = s);
            EngineHost.RunFrames(2);
            Assert.True(recovered);
            Assert.True(success);
            Assert.False(JavaBilling.IsOwned("test.kept"));
        }

        [Fact]
        public void APurchaseIsReportedAtItsPriceInHundredths()
        {
            var log = new StringWriter();
            var console = Console.Out;
            // Console output is captured to read the business event, and the finally restores the
            // real console even if logging throws.
            Console.SetOut(log);
            try { StatisticsManager.current.LogPurchase("Pearls", "token", "pearls", "Pearls", 0.29, "USD", null, "data", "signature"); }
            finally { Console.SetOut(console); }
            // A price of 0.29 must be reported as 29 hundredths of USD.
            Assert.Contains("business event: 29 USD", log.ToString());
        }
    }
}
