using System.Linq;
using ObvaLin.Core;
using ObvaLin.GameData;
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
            Assert.Equal((1, 3, 0, -1), (lot.zoneIndex, lot.lotIndex, lot.itemCount, lot.level));
            Assert.Equal(LotState.WaitingToBuild, lot.state);
            Assert.Equal(1, core.GetTotalItems());

            for (int i = 0; i < Tables.MaxLotItems; ++i) core.IncrementLot(1, 3);
            Assert.True(lot.isMaxed);
            Assert.Equal(Tables.MaxLevel, lot.availableLevel);
            Assert.Equal(0, lot.medalItemsCount);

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
            core.BuildLot(unknown);
            Assert.Equal(2, core.lots.Count);
        }

        [Fact]
        public void IncreaseLevelAddsOneVisitorPerUnlockedLevelAndWakesTheLot()
        {
            var core = GameTestHost.Start();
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

            Assert.False(lot.IncreaseLevel(out man));
            Assert.Null(man);
            Assert.Equal(2, lot.level);
            Assert.Equal(3, lot.mansInfo.Select(m => m.type).Distinct().Count());
        }
    }
}
