using System.Linq;
using ObvaLin.GameData;
using UnityEngine;
using Xunit;

namespace ObvaLin.Tests
{
    [Collection("Engine")]
    public class MiniGameTests
    {
        [Fact]
        public void AFoundPatternCreditsItsOwnLotAndCoinCellsAreCountedApart()
        {
            var core = GameTestHost.Start();
            MiniGame.ZoneIndex = Tables.GetZoneIndex("Zigot");
            var game = new GameObject("MiniGame").AddComponent<MiniGame>();
            game.bundlesToPreload = new PPSpriteBundle[0];
            EngineHost.RunFrames(2);

            var cells = game.fieldCells.Cast<FieldCell>().ToList();
            Assert.Equal(game.coinsGonnaDrop.Count, cells.Count(c => c.type == Tables.CoinPatternName));
            Assert.DoesNotContain(game.itemsAtField, i => i.type == Tables.CoinPatternName);

            foreach (var cell in cells) cell.Open();
            var found = game.itemsAtField.Where(i => i.type != Tables.PearlPatternName).ToList();
            Assert.True(found.Count >= 2);
            Assert.Equal(found.Select(i => i.type).OrderBy(t => t), game.lotsCollectedLastGame.OrderBy(t => t));
            foreach (var item in found)
            {
                Assert.Equal((MiniGame.ZoneIndex, item.type), (item.zoneIndex, Tables.zones[item.zoneIndex].lots[item.lotIndex].patternName));
                Assert.NotNull(core.FindLot(MiniGame.ZoneIndex, item.lotIndex));
            }
            Assert.Equal(found.Count, core.lotsWaitingToBuild.Count);
        }
    }
}
