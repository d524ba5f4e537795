/*
 * Checks hats end to end on a freshly started GameCore: stock and equip rules, the income and
 * awake-time bonus on a lot, the hats tutorial's gift, and that a worn hat survives a save and
 * reload. It also checks three screen pieces tied to hats: a sprite slot event, the tutorial
 * arrow's coroutine, and the layout of the missing-resources popup. Each test starts the engine
 * through GameTestHost, so tests share static engine state.
 */
using ObvaLin.Core;
using ObvaLin.GameData;
using UnityEngine;
using Xunit;

namespace ObvaLin.Tests
{
    /// <summary>
    /// xUnit never runs tests of one collection in parallel, which keeps these tests from resetting
    /// the shared engine under each other.
    /// </summary>
    [Collection("Engine")]
    public class HatTests
    {
        [Fact]
        public void AWornHatRaisesIncomeAndAwakeTimeUntilTakenOff()
        {
            var core = GameTestHost.Start();
            var lot = GameTestHost.BuiltLot(core, 0, 0);
            var man = lot.mansInfo[0];
            var level = Tables.zones[0].lots[0].levels[0];
            var hat = Tables.GetHatByName("e_beretroyal");
            core.AddHat("e_feather");
            core.AddHat(hat.name);

            // Equipping takes the hat from stock; a second hat sends the first one back.
            man.EquipHat("e_feather");
            man.EquipHat(hat.name);
            // Both hats were added to stock, and both were equipped in turn. Only the feather is
            // back in stock, yet the total still counts 2 because it includes the worn hat.
            Assert.Equal(new[] { "e_feather" }, core.hats);
            Assert.Equal(2, core.GetTotalHats());
            // cpm is coins per minute: the level's rate plus the hat's bonus income. The hat's
            // bonus is in minutes, so it is turned into seconds before being added to
            // awakeSeconds.
            Assert.Equal(level.cpm + hat.bonusIncome, lot.cpm);
            float awake = level.awakeSeconds + hat.bonusMins * 60f;
            Assert.Equal(awake, lot.timeLeft);

            EngineHost.RunFrame(awake);
            Assert.Equal(LotState.Sleeping, lot.state);
            // Over the whole awake time both rates are paid per second, rate / 60. For example, a
            // cpm of 6 with a bonus of 3 over 100 seconds gives floor(100 × 0.15) = 15 coins.
            Assert.Equal(Mathf.FloorToInt(awake * (level.cpm / 60f + hat.bonusIncome / 60f)), core.coins);

            man.UnequipHat();
            Assert.Null(man.hat);
            // Taking the hat off returns it to the end of the stock list and drops the lot back to
            // the level's plain rate and awake time.
            Assert.Equal(new[] { "e_feather", hat.name }, core.hats);
            Assert.Equal(level.cpm, lot.cpm);
            lot.WakeUpAndResetTimer();
            Assert.Equal(level.awakeSeconds, lot.timeLeft);
        }

        [Fact]
        public void TheHatsTutorialsGiftCoversAPanamaHat()
        {
            var core = GameTestHost.Start();
            core.tutorialData.stage = Tutorial.TUTORIAL_HATS;
            core.tutorialData.subStage = 3;
            var hat = Tables.GetHatByName("PanamaWoman");
            Assert.Equal("PanamaWoman", hat.name);
            // The panama hat is not affordable before the step. Moving the tutorial from sub-stage
            // 3 to 4 must grant enough resources that SpendResources then succeeds.
            Assert.False(core.IsEnoughResources(hat.shellsCost, hat.starsCost, hat.turtleCost, hat.amberCost));

            new GameObject("Tutorial").AddComponent<Tutorial>().NextStep();
            Assert.Equal(4, core.tutorialData.subStage);
            Assert.True(core.SpendResources(hat.shellsCost, hat.starsCost, hat.turtleCost, hat.amberCost));
        }

        [Fact]
        public void AWornHatsAwakeTimeIsCountedOnceAfterAReload()
        {
            var folder = GameTestHost.NewFolder();
            var core = GameTestHost.Start(folder);
            var lot = GameTestHost.BuiltLot(core, 0, 0);
            core.AddHat("e_beretroyal");
            lot.mansInfo[0].EquipHat("e_beretroyal");
            float timeLeft = lot.timeLeft;
            GameTestHost.SaveOnPause();

            var loaded = GameTestHost.Start(folder).FindLot(0, 0);
            Assert.Equal("e_beretroyal", loaded.mansInfo[0].hat);
            // After the reload, time left may only have counted down a little from the saved
            // value. The hat's bonus minutes being added again would push it above the range.
            Assert.InRange(loaded.timeLeft, timeLeft - 5f, timeLeft);
        }

        [Fact]
        public void ASwimHatSlotEndingBeforeItBeganIsOnlyWarnedOf()
        {
            var data = new PPSpriteSlotEventData { type = PPSpriteSlotEventType.Deactivate };
            // A Deactivate with no slot ever activated must not throw. The test passes simply by
            // returning, with null given for both builder arguments.
            new HatRendererBuilder(null, null).OnSpriteSlotHandle("hat", new GameObject("Swimmer").AddComponent<PPSprite>(), ref data);
        }

        [Fact]
        public void TheHatTutorialsArrowIsNotMadeOnceTheTutorialHasEnded()
        {
            var core = GameTestHost.Start();
            core.tutorialData.stage = Tutorial.TUTORIAL_HATS;
            core.tutorialData.subStage = 3;
            // Only the parts the tutorial arrow needs: the block and its popup refer to each other.
            var block = new GameObject("HatPopupBlock").AddComponent<HatPopupBlock>();
            block.arrowPrototype = GameTestHost.Build<AnimationRightLeftMove>();
            block.tutorialArrowSpot = new GameObject("Spot").transform;
            block.hatButton = new GameObject("Hat", typeof(PPSprite)).AddComponent<PPSpriteButton>();
            // One frame lets the coroutine start waiting. The tutorial then ends before sub-stage
            // five is reached, and three more frames must leave the arrow spot without a child
            // arrow.
            block.StartCoroutine(block.WaitForSubStageFive());
            EngineHost.RunFrame();
            core.tutorialData.stage = Tutorial.TUTORIAL_NONE;
            EngineHost.RunFrames(3);
            Assert.Equal(0, block.tutorialArrowSpot.childCount);
        }

        [Fact]
        public void ThreeMissingResourcesAreShownInTwoBlocksCentredOnThePopup()
        {
            GameTestHost.Start();
            var popup = new GameObject("NeedResourcesPopup").AddComponent<NeedResourcesPopup>();
            popup.centerObject = new GameObject("Center").transform;
            popup.marginBetweenRes = 100;
            foreach (var name in new[] { "Resource0", "Resource1" })
            {
                var block = new GameObject(name);
                block.SetActive(false);
                block.transform.parent = popup.transform;
                new GameObject("Icon").AddComponent<PPSprite>().transform.parent = block.transform;
                new GameObject("Text").AddComponent<PPTextMesh>().transform.parent = block.transform;
            }

            // Three resources are missing but only two blocks exist. The blocks are spaced by
            // marginBetweenRes around the centre, so a margin of 100 puts them at −50 and +50.
            popup.SetToAdd(5, 3, 2, 0);
            Assert.Equal(-50f, popup.transform.FindChild("Resource0").localPosition.x);
            Assert.Equal(50f, popup.transform.FindChild("Resource1").localPosition.x);
        }
    }
}
