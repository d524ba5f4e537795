/*
 * Checks car progression: the table's best-car lookup at each ideas threshold, and one upgrade of
 * a new game's car, done directly and through the parking screen's new-car button. Each check
 * reads carLevel afterwards and expects exactly one step to level 2.
 */
using ObvaLin.GameData;
using UnityEngine;
using Xunit;

namespace ObvaLin.Tests
{
    [Collection("Engine")]
    public class CarTests
    {
        [Fact]
        public void TheBestCarIsTheHighestWhoseIdeasAreReached()
        {
            var cars = Tables.cars;
            Assert.Equal(cars[0].name, Tables.GetBestCar(0).name);
            for (int i = 1; i < cars.Length; ++i)
            {
                // Each threshold is probed on both sides, which holds only if the table rises by
                // ideasRequired. For example, at 10 ideas, 9 gives the previous car.
                Assert.Equal(cars[i - 1].name, Tables.GetBestCar(cars[i].ideasRequired - 1).name);
                Assert.Equal(cars[i].name, Tables.GetBestCar(cars[i].ideasRequired).name);
            }
            Assert.Equal(cars[cars.Length - 1].name, Tables.GetBestCar(int.MaxValue).name);
        }

        [Fact]
        public void ANewGamesCarIsUpgradedOneLevelAtATime()
        {
            var core = GameTestHost.Start();
            core.IncrementLot(0, 0);
            int fired = 0;
            // The listener is added after IncrementLot, so fired counts only what LevelUpCar
            // raises.
            core.CarUpgraded.AddListener(c => ++fired);
            core.LevelUpCar();
            Assert.Equal(1, fired);
            Assert.Equal(2, core.carLevel);
            Assert.Equal(2, Tables.GetCarByLevel(core.carLevel).level);
        }

        [Fact]
        public void TheNewCarButtonServesEachUpgradeTheIdeasReach()
        {
            var core = GameTestHost.Start();
            new GameObject("MainGame").AddComponent<MainGame>().worldCamera = new GameObject("Camera").AddComponent<Camera>();
            // Built by hand: the parking screen and its control name each other.
            var control = new GameObject("Control").AddComponent<ParkingLotControl>();
            control.countText = control.gameObject.AddComponent<PPTextMesh>();
            control.levelText = new GameObject("Level").AddComponent<PPTextMesh>();
            control.newCarButton = new GameObject("NewCar").AddComponent<PPSpriteButton>();
            control.horizontalLayoutIdeas = control.gameObject.AddComponent<PPHorizontalLayout>();
            // Passing int.MaxValue as the second argument, the test expects the button to stay
            // active and enabled after its tap.
            control.Configure(core.carLevel, int.MaxValue);

            var button = control.newCarButton;
            button.Tap(button);
            Assert.Equal(2, core.carLevel);
            Assert.True(button.gameObject.activeSelf);
            Assert.True(button.IsEnabled);
        }
    }
}
