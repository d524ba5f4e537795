using System;
using System.IO;
using RalteNex.GooglePlay.Billing;
using UnityEngine;
using Xunit;
using JavaBilling = com.belsafen.tech.googleplay.BillingManager;

namespace ObvaLin.Tests
{
    [Collection("Engine")]
    public class InAppPurchaseTests : IDisposable
    {
        public InAppPurchaseTests()
        {
            EngineHost.Reset();
            EngineHost.DataFolder = Directory.CreateTempSubdirectory("obvalin-billing-").FullName;
        }

        public void Dispose()
        {
            EngineHost.Reset();
        }

        static GooglePlayBillingPurchaseHandler Applying(Action<GooglePlayBillingPurchase> seen)
        {
            return p => { seen(p); p.IsApplied = true; p.IsConsumed = true; return null; };
        }

        [Fact]
        public void AnUnpaidPurchaseGrantsNothing()
        {
            int completed = 0;
            GooglePlayBillingManager.current.PurchaseCompleted = Applying(p => completed++);
            GooglePlayBillingManager.current.Purchase("test.unpaid", null);
            EngineHost.RunFrames(3);
            Assert.Equal(0, completed);
            Assert.False(JavaBilling.IsOwned("test.unpaid"));
        }

        [Fact]
        public void APaidPurchaseReachesTheHandlerAndIsConsumed()
        {
            GooglePlayBillingPurchase seen = null;
            GooglePlayBillingManager.current.PurchaseCompleted = Applying(p => seen = p);
            JavaBilling.MarkNextPurchasePaid("test.paid");
            GooglePlayBillingManager.current.Purchase("test.paid", "payload");
            Assert.True(JavaBilling.IsOwned("test.paid"));
            EngineHost.RunFrame();
            Assert.Equal("test.paid", seen.ProductId);
            Assert.Equal("payload", seen.Payload);
            Assert.False(JavaBilling.IsOwned("test.paid"));
        }

        [Fact]
        public void APurchaseBeforeAnyHandlerIsReplayedWhenOneIsSet()
        {
            JavaBilling.MarkNextPurchasePaid("test.early");
            GooglePlayBillingManager.current.Purchase("test.early", null);
            EngineHost.RunFrame();
            string seen = null;
            GooglePlayBillingManager.current.PurchaseCompleted = Applying(p => seen = p.ProductId);
            EngineHost.RunFrames(2);
            Assert.Equal("test.early", seen);
            Assert.False(JavaBilling.IsOwned("test.early"));
        }

        [Fact]
        public void APurchaseNotAppliedStaysOwnedAndIsRecovered()
        {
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
    }
}
