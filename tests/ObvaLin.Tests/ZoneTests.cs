/*
 * Tests districts against the game tables: a district's price from its item count, the zone select
 * popup's rows and medals round, the popup's close button against the tutorial stage, and a single
 * paid unlock. Each test starts a fresh game through GameTestHost and compares with Tables.zones
 * rather than with fixed numbers.
 */
using System;
using ObvaLin.Core;
using ObvaLin.GameData;
using UnityEngine;
using Xunit;

namespace ObvaLin.Tests
{
    [Collection("Engine")]
    public class ZoneTests
    {
        [Fact]
        public void ADistrictsPriceGrowsWithItsOwnIdeasUpToItsMaximum()
        {
            var core = GameTestHost.Start();
            var zone = core.GetZone(0);
            var t = Tables.zones[0];
            Assert.Equal(t.basePrice, zone.GetPrice());

            // 7 ideas: a found lot and 6 items. The square term is rounded down to tens.
            for (int i = 0; i < 7; ++i) core.IncrementLot(0, 0);
            core.IncrementLot(1, 0);
            Assert.Equal(7, zone.GetTotalItems());
            // With 7 items, 49 times priceAcceleration is truncated to an int and then cut to
            // tens; for example, an acceleration of 1.5 gives 73.5, then 73, then 70.
            Assert.Equal(t.basePrice + 7 * t.priceIncrement + (int)(7 * 7 * t.priceAcceleration) / 10 * 10, zone.GetPrice());

            // By 300 items the price must read maxPrice exactly, so the growth is clamped there.
            for (int i = 7; i < 300; ++i) core.IncrementLot(0, 1);
            Assert.Equal(t.maxPrice, zone.GetPrice());
        }

        [Fact]
        public void EveryDistrictRowConfiguresAndTheMedalsRoundIsPaidInMedals()
        {
            var core = GameTestHost.Start();
            core.tutorialData.stage = Tutorial.TUTORIAL_NONE;
            new GameObject("Camera").AddComponent<Camera>();
            var popup = GameTestHost.Build<ZoneSelectPopup>();
            EngineHost.RunFrame();
            // A new game offers district 1; the rows after it, the medals district's too, are locked.
            var rows = popup.blockContainer;
            Assert.Equal(6, rows.childCount);
            Assert.Equal(Tables.zones[5].GetTitle(), rows.GetChild(5).GetComponent<ZoneSelectLockedBlock>().zoneLabel.text);

            // Each district opened turns the next row into a buy row; after district 4 it is the medals row.
            for (int i = 1; i < 5; ++i) core.GetZone(i).Unlock();
            EngineHost.RunFrame();
            Assert.Equal(6, rows.childCount);
            var medals = rows.GetComponentInChildren<ZoneSelectMedalsBlock>();
            Assert.Equal(Tables.zones[5].GetTitle(), medals.zoneLabel.text);

            var zone = core.GetZone(5);
            zone.Unlock();
            // One medal more than the price, so exactly one remains after the round is paid, as
            // the last assertion checks.
            core.AddRolledMedals(zone.GetPrice() + 1);
            EngineHost.RunFrames(5);
            // The round's scene loads through the Loader prefab, which is not written here.
            Assert.Throws<ArgumentException>(() => medals.button.Tap(medals.button));
            // The scene load throws, yet by then the zone index is already 5 and the price in
            // medals has already been taken.
            Assert.Equal((5, 1), (MiniGame.ZoneIndex, core.GetMedals()));
        }

        [Fact]
        public void TheCloseButtonAppearsOnceTheTutorialIsPastTheDistrictsStep()
        {
            var core = GameTestHost.Start();
            core.tutorialData.stage = Tutorial.TUTORIAL_SWIPE_AND_BUILD;
            core.tutorialData.subStage = 5;
            new GameObject("Camera").AddComponent<Camera>();
            var popup = GameTestHost.Build<ZoneSelectPopup>(false);
            popup.closeButton.gameObject.SetActive(false);
            popup.gameObject.SetActive(true);
            // Two frames let the popup check the tutorial while it is still at swipe-and-build,
            // sub-stage 5, which keeps the button hidden.
            EngineHost.RunFrames(2);
            Assert.False(popup.closeButton.gameObject.activeSelf);

            // The tutorial ends with its sub-stage back at 0.
            core.tutorialData.stage = Tutorial.TUTORIAL_NONE;
            core.tutorialData.subStage = 0;
            EngineHost.RunFrames(2);
            Assert.True(popup.closeButton.gameObject.activeSelf);
        }

        [Fact]
        public void ADistrictIsUnlockedForItsPriceOnce()
        {
            var core = GameTestHost.Start();
            Assert.True(core.GetZone(0).isUnlocked);
            var zone = core.GetZone(4);
            Assert.False(zone.isUnlocked);
            int fired = 0;
            core.ZoneUnlocked.AddListener(z => { Assert.Same(zone, z); ++fired; });

            var t = Tables.zones[4];
            // With no coins the spend fails and leaves the balance alone; after exactly the price
            // is added it succeeds and the balance ends at 0.
            Assert.False(core.SpendCoins(t.unlockPrice));
            core.AddCoins(t.unlockPrice);
            Assert.True(core.SpendCoins(t.unlockPrice));
            zone.Unlock();
            // A second unlock must not fire ZoneUnlocked again; the listener counts the calls and
            // checks that each one is for this zone.
            zone.Unlock();
            Assert.True(zone.isUnlocked);
            Assert.Equal(1, fired);
            Assert.Equal(0, core.coins);
        }
    }
}
