/*
 * Checks idle income over simulated time: a lot builds, earns its level's coins per minute while
 * awake, then sleeps and earns nothing. General cleaning wakes every lot and pays the cleaning
 * factor while its own timer runs, keeping each lot's awake time for afterwards. Time is advanced
 * by whole seconds through RunFrame, so the coin totals are traced from the table values used.
 */
using ObvaLin.Core;
using ObvaLin.GameData;
using UnityEngine;
using Xunit;

namespace ObvaLin.Tests
{
    [Collection("Engine")]
    public class IdleIncomeTests
    {
        [Fact]
        public void ALotIsBuiltThenEarnsItsLevelsCoinsPerMinuteUntilItFallsAsleep()
        {
            var core = GameTestHost.Start();
            core.IncrementLot(0, 2);
            var lot = core.FindLot(0, 2);
            core.BuildLot(lot);
            // The only lot builds in the first lot's time.
            var build = Tables.zones[0].lots[0].buildingTime;
            EngineHost.RunFrame(build / 2);
            Assert.Equal(LotState.Building, lot.state);
            EngineHost.RunFrame(build / 2);
            Assert.Equal(LotState.Normal, lot.state);
            // A finished build has no visitor yet, so no coins have been paid.
            Assert.Equal(0, core.coins);

            ManInfo man;
            lot.IncreaseLevel(out man);
            var level = Tables.zones[0].lots[2].levels[0];
            Assert.Equal(level.awakeSeconds, lot.timeLeft);
            EngineHost.RunFrame(level.awakeSeconds / 2);
            Assert.Equal(LotState.Normal, lot.state);
            EngineHost.RunFrame(level.awakeSeconds / 2);
            // The awake time was split across two frames, and the whole awake period must pay
            // exactly one level's worth of coins.
            Assert.Equal((int)(level.cpm * level.awake), core.coins);
            Assert.Equal(LotState.Sleeping, lot.state);
            // The first closure queues the cleaning tutorial (stage 8) once.
            Assert.Contains(8, core.tutorialData.queue);
            Assert.True(core.tutorialData.cleaningPassed);

            // A further full awake period while sleeping leaves the coins unchanged.
            EngineHost.RunFrame(level.awakeSeconds);
            Assert.Equal((int)(level.cpm * level.awake), core.coins);
        }

        [Fact]
        public void GeneralCleaningWakesEveryLotAndPaysDoubleWhileItRuns()
        {
            var core = GameTestHost.Start();
            var lots = new[] { GameTestHost.BuiltLot(core, 0, 0), GameTestHost.BuiltLot(core, 0, 1) };
            var awake = Tables.zones[0].lots[0].levels[0].awakeSeconds;
            EngineHost.RunFrame(awake);
            Assert.All(lots, l => Assert.Equal(LotState.Sleeping, l.state));
            int before = core.coins;

            var clean = Tables.generalCleanValues[0].time;
            core.StartGeneralClean(clean);
            Assert.All(lots, l => Assert.Equal(LotState.Normal, l.state));
            EngineHost.RunFrame(60f);
            float cpm = Tables.zones[0].lots[0].levels[0].cpm + Tables.zones[0].lots[1].levels[0].cpm;
            // One minute of cleaning pays the two lots' summed cpm times the cleaning factor, as
            // an integer.
            Assert.Equal((int)(cpm * Tables.GeneralCleaningCpmFactor), core.coins - before);
            // Cleaning time is spent first; the lots' own awake time is kept for afterwards.
            Assert.All(lots, l => Assert.Equal(awake, l.timeLeft));
            Assert.Equal(clean - 60f, core.generalCleaningTime);
            // The lot's reported cpm during cleaning is its level rate doubled, so the cleaning
            // factor is expected to be 2.
            Assert.Equal(Tables.zones[0].lots[0].levels[0].cpm * 2, lots[0].cpm);

            EngineHost.RunFrame(clean - 60f + awake);
            Assert.Equal(0f, core.generalCleaningTime);
            Assert.All(lots, l => Assert.Equal(LotState.Sleeping, l.state));
            // The total is the cleaning minutes at the factor plus the lots' own awake minutes at
            // the plain rate. For example, summed cpm 10, factor 2, 300 s of cleaning and 60 s
            // awake give 100 + 10 = 110 coins.
            Assert.Equal((int)(cpm * Tables.GeneralCleaningCpmFactor * clean / 60 + cpm * awake / 60), core.coins - before);
        }

        [Fact]
        public void CleaningTimeLeftAfterABuildFinishesStillPaysDouble()
        {
            var core = GameTestHost.Start();
            core.IncrementLot(0, 2);
            var lot = core.FindLot(0, 2);
            core.BuildLot(lot);
            ManInfo man;
            lot.IncreaseLevel(out man);
            var build = Tables.zones[0].lots[0].buildingTime;
            var clean = Tables.generalCleanValues[0].time;
            core.StartGeneralClean(clean);
            // One step covers the build and the whole cleaning: the cleaning seconds after the build pay double.
            EngineHost.RunFrame(clean + build);
            int expected = (int)(Tables.zones[0].lots[2].levels[0].cpm / 60f * 2 * (clean - build));
            // One coin either way is allowed for the rounding of the per-second rate over the
            // single long step.
            Assert.InRange(core.coins, expected - 1, expected + 1);
        }
    }
}
