/*
 * Checks how lots grow from found items into built, levelled and medalled lots, and how the
 * collected-idea popups fill their bars and draw treasure rewards. Most tests work on a GameCore
 * started through GameTestHost and step the engine with RunFrame, so time-based results follow
 * from the seconds passed in. The lot tests rely on GameCore's IncrementLot, BuildLot and FindLot.
 * The popup tests build screen objects through GameTestHost.Build and drive their coroutines frame
 * by frame.
 */
using System.Linq;
using ObvaLin.Core;
using ObvaLin.GameData;
using RalteNex;
using UnityEngine;
using Xunit;

namespace ObvaLin.Tests
{
    [Collection("Engine")]
    public class IdeasTests
    {
        [Fact]
        public void ANewLotWaitsThenFillsItsItemsThenMedalItems()
        {
            var core = GameTestHost.Start();
            core.IncrementLot(1, 3);
            var lot = Assert.Single(core.lotsWaitingToBuild);
            Assert.Empty(core.lots);
            // The first item only finds the lot: it waits to be built with no items and level −1,
            // yet the core's item total already counts it as 1.
            Assert.Equal((1, 3, 0, -1), (lot.zoneIndex, lot.lotIndex, lot.itemCount, lot.level));
            Assert.Equal(LotState.WaitingToBuild, lot.state);
            Assert.Equal(1, core.GetTotalItems());

            for (int i = 0; i < Tables.MaxLotItems; ++i) core.IncrementLot(1, 3);
            Assert.True(lot.isMaxed);
            Assert.Equal(Tables.MaxLevel, lot.availableLevel);
            Assert.Equal(0, lot.medalItemsCount);

            // Once the lot is maxed, itemCount stops at MaxLotItems and further items go to the
            // medal count. One full LotItemsPerMedal gives Bronze, and the total counts every item
            // including the finding one.
            for (int i = 0; i < Tables.LotItemsPerMedal; ++i) core.IncrementLot(1, 3);
            Assert.Equal(Tables.MaxLotItems, lot.itemCount);
            Assert.Equal(Tables.LotItemsPerMedal, lot.medalItemsCount);
            Assert.Equal(Lot.MedalsType.Bronze, lot.medal);
            Assert.Equal(Tables.MaxLotItems + 1 + Tables.LotItemsPerMedal, core.GetTotalItems());
        }

        [Fact]
        public void BuildLotBuildsOnlyAWaitingLot()
        {
            var core = GameTestHost.Start();
            core.IncrementLot(1, 3);
            core.IncrementLot(0, 4);
            var first = core.FindLot(1, 3);
            var second = core.FindLot(0, 4);

            core.BuildLot(first);
            // A second BuildLot on a lot that is already building adds nothing, so the lot list
            // holds that one lot only.
            core.BuildLot(first);
            Assert.Same(first, Assert.Single(core.lots));
            Assert.Equal(LotState.Building, first.state);
            // The first lot builds in the first table lot's time, later ones in their own.
            Assert.Equal(Tables.zones[0].lots[0].buildingTime, first.timeLeft);
            core.BuildLot(second);
            Assert.Equal(Tables.zones[0].lots[4].buildingTime, second.timeLeft);
            Assert.Empty(core.lotsWaitingToBuild);

            var unknown = new Lot();
            unknown.InitializeNew(2, 0);
            // A lot that never waited in the queue is not built, so the count stays at the two
            // lots built above.
            core.BuildLot(unknown);
            Assert.Equal(2, core.lots.Count);
        }

        [Fact]
        public void IncreaseLevelAddsOneVisitorPerUnlockedLevelAndWakesTheLot()
        {
            var core = GameTestHost.Start();
            // BuiltLot increments once more than the item count it is given. That is one increment
            // to find the lot and 2 × LotItemsPerLevel items to unlock two further levels above
            // the first visitor's level.
            var lot = GameTestHost.BuiltLot(core, 0, 1, 2 * Tables.LotItemsPerLevel);
            var levels = Tables.zones[0].lots[1].levels;
            EngineHost.RunFrame(levels[0].awakeSeconds);
            Assert.Equal(LotState.Sleeping, lot.state);

            ManInfo man;
            Assert.True(lot.IncreaseLevel(out man));
            Assert.Equal(LotState.Normal, lot.state);
            Assert.Equal(levels[1].awakeSeconds, lot.timeLeft);
            Assert.True(lot.IncreaseLevel(out man));
            Assert.Equal(levels[2].awakeSeconds, lot.timeLeft);
            Assert.Equal(levels[2].cpm, lot.cpm);

            // Levels 0 to 2 are taken, so a fourth call fails, gives no visitor and leaves the
            // level at 2. The three visitors are each of a different type.
            Assert.False(lot.IncreaseLevel(out man));
            Assert.Null(man);
            Assert.Equal(2, lot.level);
            Assert.Equal(3, lot.mansInfo.Select(m => m.type).Distinct().Count());
        }

        /// <summary>A collected-idea popup over a bar of the given width, opened and appeared.</summary>
        static T OpenPopup<T>(float barWidth) where T : IdeaCreatePopupBase
        {
            var game = new GameObject("MiniGame").AddComponent<MiniGame>();
            // The MiniGame object exists only so the popup can find one; it is disabled so it does
            // not run its own updates.
            game.enabled = false;
            var popup = GameTestHost.Build<T>(false);
            // A one-sprite bundle whose sprite is barWidth pixels wide sets the fill bar's full
            // width, so crop values can be checked in pixels.
            popup.fillBar.spriteBundle = new PPSpriteBundle { atlases = new[] { new PPSpriteAtlas {
                animationNames = new[] { "bar" }, animations = new[] { new PPSpriteAnimationInfo() },
                sprites = new[] { new PPSpriteInfo { spriteArea = new Rect(0f, 0f, barWidth, 10f) } } } } };
            popup.fillBar.sprite = "bar";
            popup.SetItem(new ItemAtField());
            popup.gameObject.SetActive(true);
            // The popup is built inactive and activated only after its item is set. At most 30
            // frames of 1/60 s, half a second, are allowed for it to appear.
            for (int i = 0; i < 30 && !popup.isAppeared; ++i) EngineHost.RunFrame(1f / 60f);
            Assert.True(popup.isAppeared);
            return popup;
        }

        [Fact]
        public void ANarrowFillBarStillFillsAtSixtyFramesASecond()
        {
            GameTestHost.Start();
            // Three of five items on a 50 pixel bar: 10 pixels to fill at 30 pixels a second.
            var idea = OpenPopup<IdeaCreatePopup>(50f);
            // Three of ten medal items on a 100 pixel bar: the same step and speed.
            var medal = OpenPopup<IdeaCreateMaxedPopup>(100f);
            idea.StartCoroutine(idea.UpdateFillBar(3, false, false));
            medal.StartCoroutine(medal.UpdateFillBar(3, false, false));
            Assert.Equal((30, 80), (idea.fillBar.crop.right, medal.fillBar.crop.right));
            for (int i = 0; i < 60; ++i) EngineHost.RunFrame(1f / 60f);
            // Each bar's right crop drops by 10 pixels over 60 frames of 1/60 s, which is one
            // second. The narrow idea bar and the wide medal bar therefore move at the same pixel
            // speed.
            Assert.Equal((20, 70), (idea.fillBar.crop.right, medal.fillBar.crop.right));
        }

        [Fact]
        public void ATreasureRewardShowsTurtlesAsOftenAsTheirChance()
        {
            var core = GameTestHost.Start();
            // A lot at its treasure medal: one item to find it, 25 to max it, 50 medal items.
            for (int i = 0; i < 1 + Tables.MaxLotItems + 5 * Tables.LotItemsPerMedal; ++i) core.IncrementLot(0, 1);
            Assert.Equal(Lot.MedalsType.Treasure, core.FindLot(0, 1).medal);
            var popup = GameTestHost.Build<IdeaCreateMaxedPopup>(false);
            foreach (var wheel in new[] { popup.rouletteGoldPrototype, popup.rouletteGoldTurtlePrototype })
            {
                // Both wheels get two 180-degree gold sectors covering 0 to 359, and a speed of
                // 180, so a spin has a fixed layout to land on.
                wheel.panel.objectsResources = new[] { Roulette.ResourceType.Gold, Roulette.ResourceType.Gold };
                wheel.panel.rotateSpeed = wheel.panel.speedSlowDown = 180f;
                wheel.panel.rouletteBack.sectorsAngles = new[] { new IntVector2(0, 179), new IntVector2(180, 359) };
            }
            var item = new ItemAtField { zoneIndex = 0, lotIndex = 1 };
            // A fixed seed makes the 500 draws repeatable. Each draw must report a just-maxed
            // treasure with a spin, and none of them may carry turtles.
            Random.seed = 7;
            int turtles = 0;
            IdeaCreatePopupData data;
            for (int i = 0; i < 500; ++i)
            {
                popup.MakeData(item, out data);
                Assert.True(data.justMaxed && data.treasure && data.hasSpin);
                if (data.hasTurtles) ++turtles;
            }
            Assert.Equal(0, turtles);
        }

        [Fact]
        public void AGatheredItemFliesToItsSpotEvenWhenItIsThereAlready()
        {
            EngineHost.Reset();
            var item = new GameObject("Item").AddComponent<AnimationTranslateTo>();
            item.transform.position = new Vector3(40f, -20f, 0f);
            // The item already sits at the target's x and y, and only z differs by −1. After two
            // frames the position must match the target exactly rather than stay short of it.
            item.target = new Vector3(40f, -20f, -1f);
            item.speed = 200f;
            item.StartCoroutine(item.Animate());
            EngineHost.RunFrames(2);
            Assert.Equal(item.target, item.transform.position);
        }
    }
}
