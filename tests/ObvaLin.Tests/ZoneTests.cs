using ObvaLin.Core;
using ObvaLin.GameData;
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
            Assert.Equal(t.basePrice + 7 * t.priceIncrement + (int)(7 * 7 * t.priceAcceleration) / 10 * 10, zone.GetPrice());

            for (int i = 7; i < 300; ++i) core.IncrementLot(0, 1);
            Assert.True(t.basePrice + 300 * t.priceIncrement + 300 * 300 * t.priceAcceleration - 10 > t.maxPrice);
            Assert.Equal(t.maxPrice, zone.GetPrice());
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
            Assert.True(t.ideasRequired <= core.GetTotalItems());
            Assert.False(core.SpendCoins(t.unlockPrice));
            core.AddCoins(t.unlockPrice);
            Assert.True(core.SpendCoins(t.unlockPrice));
            zone.Unlock();
            zone.Unlock();
            Assert.True(zone.isUnlocked);
            Assert.Equal(1, fired);
            Assert.Equal(0, core.coins);
        }
    }
}
