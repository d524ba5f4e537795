/*
 * Checks that each spend call on the game core succeeds only when the balance covers the amount,
 * leaves the balance unchanged when it fails, and accepts zero. Coins, pearls, the four resources
 * and medals are each tested by spending one more than the balance, then exactly the balance down
 * to zero.
 */
using Xunit;

namespace ObvaLin.Tests
{
    [Collection("Engine")]
    public class SpendingTests
    {
        [Fact]
        public void CoinsAreSpentOnlyWhenEnough()
        {
            var core = GameTestHost.Start();
            core.AddCoins(300);
            // Added and bought coins count alike: 300 + 200 = 500.
            core.BuyCoins(200);
            Assert.True(core.SpendCoins(0));
            Assert.False(core.SpendCoins(501));
            Assert.Equal(500, core.coins);
            Assert.True(core.SpendCoins(500));
            Assert.Equal(0, core.coins);
        }

        [Fact]
        public void PearlsAreSpentOnlyWhenEnough()
        {
            var core = GameTestHost.Start();
            Assert.False(core.tutorialData.pearlsPassed);
            core.GatherPearls(15, "test", "spend");
            core.BuyPearls(5, "test");
            // Gaining pearls is expected to mark the pearls tutorial step as passed; 15 + 5 = 20
            // pearls are held.
            Assert.True(core.tutorialData.pearlsPassed);
            Assert.True(core.SpendPearls(0, "test", "zero"));
            Assert.False(core.SpendPearls(21, "test", "short"));
            Assert.Equal(20, core.pearls);
            Assert.True(core.SpendPearls(20, "test", "enough"));
            Assert.Equal(0, core.pearls);
        }

        [Fact]
        public void ResourcesAreSpentOnlyWhenEachIsEnough()
        {
            var core = GameTestHost.Start();
            core.AddResources(1, 2, 3, 4);
            Assert.True(core.SpendResources(0, 0, 0, 0));
            // Being one short in ambers alone (5 of 4) fails the whole spend, and none of the
            // others are taken.
            Assert.False(core.SpendResources(1, 2, 3, 5));
            Assert.Equal((1, 2, 3, 4), (core.shells, core.stars, core.turtles, core.ambers));
            Assert.True(core.SpendResources(1, 2, 3, 4));
            Assert.Equal((0, 0, 0, 0), (core.shells, core.stars, core.turtles, core.ambers));
        }

        [Fact]
        public void MedalsFromLotsAndRollsAreSpentOnlyWhenEnough()
        {
            var core = GameTestHost.Start();
            // A found lot, its 25 items, then 10 medal items: one bronze medal.
            for (int i = 0; i < 1 + 25 + 10; ++i) core.IncrementLot(0, 0);
            core.AddRolledMedals(2);
            // Two rolled medals plus the lot's one bronze medal make 3.
            Assert.Equal(3, core.GetMedals());
            Assert.True(core.SpendMedals(0));
            // A negative amount is refused.
            Assert.False(core.SpendMedals(-1));
            Assert.False(core.SpendMedals(4));
            Assert.True(core.SpendMedals(3));
            Assert.Equal(0, core.GetMedals());
        }
    }
}
