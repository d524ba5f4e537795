using UnityEngine;
using Xunit;

namespace ObvaLin.Tests
{
    [Collection("Engine")]
    public class IslandScreenTests
    {
        [Fact]
        public void ALotsBackgroundKeepsTheTexturesProportionsOnEveryScreenHeight()
        {
            GameTestHost.Start();
            var container = new GameObject("Lots").transform;
            var area = GameTestHost.Build<LotAreaUI>();
            // Short, middle, the full texture's height exactly, and taller: each quad unit shows
            // one unit of the 1048-high texture.
            foreach (float total in new[] { 900f, 1200f, 1440f, 1600f, 2000f })
            {
                LotAreaUI.ConfigureDimensions(78f, total, container);
                area.Configure(0, null);
                Assert.Equal(1048.0, area.background.size.y / area.background.uvArea.height, 1);
            }
        }
    }
}
