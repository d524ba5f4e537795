/*
 * Tests saving the game core and reading it back through temp folders from GameTestHost. The main
 * case changes coins, pearls, resources, lots, hats, zones, car level, tutorial and social data,
 * saves on pause, and checks each value in a core started from the same folder. Other cases check
 * that time away is stepped at the next start with its coins handed out once, and that a failing
 * save write leaves the previous file unchanged. The last checks that loading or starting new
 * drops rolled medals.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ObvaLin.Core;
using ObvaLin.GameData;
using UnityEngine;
using Xunit;

namespace ObvaLin.Tests
{
    [Collection("Engine")]
    public class SaveLoadTests
    {
        [Fact]
        public void ProgressSavedOnPauseIsReadBackByTheNextStart()
        {
            var folder = GameTestHost.NewFolder();
            var core = GameTestHost.Start(folder);
            core.AddCoins(1500);
            core.BuyCoins(40);
            // 1500 added plus 40 bought minus 300 spent gives the 1240 read back.
            core.SpendCoins(300);
            core.GatherPearls(12, "test", "save");
            // 12 gathered minus 5 spent leaves 7 pearls.
            core.SpendPearls(5, "test", "save");
            core.AddResources(1, 2, 3, 4);
            var built = GameTestHost.BuiltLot(core, 0, 0, 6);
            core.AddHat("e_feather");
            core.AddHat("e_diva");
            // Only e_feather is expected back in the hat list; the equipped hat is compared on the
            // man instead.
            built.mansInfo[0].EquipHat("e_diva");
            core.IncrementLot(1, 2);
            // The two increments are expected to load as one waiting lot with an item count of 1.
            core.IncrementLot(1, 2);
            core.GetZone(1).Unlock();
            // One level-up is read back as car level 2.
            core.LevelUpCar();
            // Stage 7 is saved as finished (99) with its flag.
            core.tutorialData.stage = 7;
            core.tutorialData.SetStage(8);
            core.socialData.SetFriends("vk", new List<SocialFriend> { new SocialFriend { id = "7", name = "Ivan", report = new SocialIdeasReport { ideas = 30 } } });
            core.socialData.CollectFriend("vk", "7");
            core.socialData.mainRewardCollected = true;
            var man = built.mansInfo[0];

            GameTestHost.SaveOnPause();
            var loaded = GameTestHost.Start(folder);

            Assert.NotSame(core, loaded);
            Assert.Equal((1240, 7, 2), (loaded.coins, loaded.pearls, loaded.carLevel));
            Assert.Equal((1, 2, 3, 4), (loaded.shells, loaded.stars, loaded.turtles, loaded.ambers));
            Assert.Equal(new[] { "e_feather" }, loaded.hats);
            var lot = Assert.Single(loaded.lots);
            Assert.Equal(("ArthyCoinBasket", 6, 0, LotState.Normal), (lot.name, lot.itemCount, lot.level, lot.state));
            var loadedMan = Assert.Single(lot.mansInfo);
            Assert.Equal((man.name, man.type, man.hat), (loadedMan.name, loadedMan.type, loadedMan.hat));
            var waiting = Assert.Single(loaded.lotsWaitingToBuild);
            Assert.Equal(("VautToyPlane", 1, LotState.WaitingToBuild), (waiting.name, waiting.itemCount, waiting.state));
            // Zone 0, unlocked in a new game, and zone 1, unlocked here, load unlocked, while zone
            // 2 stays locked.
            Assert.Equal(new[] { true, true, false }, new[] { 0, 1, 2 }.Select(i => loaded.GetZone(i).isUnlocked));

            var tutorial = loaded.tutorialData;
            Assert.Equal((99, true, true), (tutorial.stage, tutorial.upgradesPassed, tutorial.pearlsPassed));
            Assert.Equal(new[] { 8 }, tutorial.queue);
            var friends = new List<SocialFriend>();
            loaded.socialData.FillFriends(friends, 5);
            var friend = Assert.Single(friends);
            Assert.Equal(("vk", "7", "Ivan", 30), (friend.media, friend.id, friend.name, friend.report.ideas));
            Assert.True(loaded.socialData.IsFriendCollected("vk", "7"));
            Assert.True(loaded.socialData.mainRewardCollected);
        }

        [Fact]
        public void TimeAwayIsEarnedAtTheNextStartAndHandedOutOnce()
        {
            var folder = GameTestHost.NewFolder();
            var core = GameTestHost.Start(folder);
            // The lot is filled with a level's worth of items, and IncreaseLevel takes it to level
            // index 1, whose table entry is read next.
            var lot = GameTestHost.BuiltLot(core, 1, 0, Tables.LotItemsPerLevel);
            ManInfo man;
            lot.IncreaseLevel(out man);
            var level = Tables.zones[1].lots[0].levels[1];
            // The saved file is set as twice the awake seconds away, so the gap is longer than the
            // lot stays awake.
            GameTestHost.SetAway(GameTestHost.SaveOnPause(), 2 * level.awakeSeconds);

            var loaded = GameTestHost.Start(folder);
            // Stepped by the whole gap: the lot earns its awake time's coins, then sleeps.
            int earned = Mathf.FloorToInt(level.awakeSeconds * (level.cpm / 60f));
            Assert.Equal(LotState.Sleeping, loaded.FindLot(1, 0).state);
            Assert.Equal(earned, loaded.coins);
            // The first call returns the coins earned while away; the second returns 0.
            Assert.Equal(earned, loaded.GetCoinsFromLastSession());
            Assert.Equal(0, loaded.GetCoinsFromLastSession());
        }

        [Fact]
        public void ASaveWhoseWriteFailsKeepsThePreviousSave()
        {
            var core = GameTestHost.Start();
            var file = GameTestHost.SaveOnPause();
            var saved = File.ReadAllText(file);
            // The writer throws after starting an object. One frame later the save has completed
            // unsuccessfully and the file still holds the earlier text.
            var result = DataManager.current.Save(core.dataId, w => { w.WriteObjectStart(); throw new IOException("disk full"); });
            EngineHost.RunFrame(0f);
            Assert.Equal((true, false), (result.IsCompleted, result.IsSuccessful));
            Assert.Equal(saved, File.ReadAllText(file));
        }

        [Fact]
        public void ALoadedSaveOrANewGameKeepsNoRolledMedalsFromBefore()
        {
            var core = GameTestHost.Start();
            GameTestHost.SaveOnPause();
            core.AddRolledMedals(3);
            // The save was taken before any medals were rolled, so loading it drops the 3 rolled
            // medals.
            Assert.True(DataManager.current.Load(core).IsSuccessful);
            Assert.Equal(0, core.GetTotalMedals());
            core.AddRolledMedals(3);
            core.StartNew();
            Assert.Equal(0, core.GetTotalMedals());
        }
    }
}
