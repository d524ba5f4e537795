/*
 * Tests the roulette prize flow on a two-sector wheel. A spin grants the prize to the core at once
 * but leaves the displayed counts unchanged, and a paid respin swaps it for the other prize.
 * Collecting disables respins while the prize flies, then updates the displayed counts and
 * destroys the wheel. A gold prize pays goldToGive in coins.
 */
using System.Linq;
using RalteNex;
using UnityEngine;
using Xunit;

namespace ObvaLin.Tests
{
    [Collection("Engine")]
    public class RouletteTests
    {
        /// <summary>A wheel of two halves; each spin turns the arrow half a circle.</summary>
        static Roulette Wheel(params Roulette.ResourceType[] prizes)
        {
            var wheel = GameTestHost.Build<Roulette>();
            var panel = wheel.panel;
            panel.objects = prizes.Select(p => new GameObject(p.ToString()).AddComponent<PPSprite>()).ToArray();
            panel.objectsResources = prizes;
            // 0.5 s at 180 degrees per second turns 90 degrees, then slowing from 180 to 0 turns
            // another 90.
            panel.rotateSpeed = panel.speedSlowDown = 180f;
            panel.rotateSecBeforeSlowdown = 0.5f;
            panel.rouletteBack.sectorsAngles = new[] { new IntVector2(0, 179), new IntVector2(180, 359) };
            wheel.againButton.gameObject.AddComponent<PPSprite>();
            wheel.okButton.gameObject.AddComponent<PPSprite>();
            return wheel;
        }

        static void Turn()
        {
            // Ten 0.5 s frames, 5 s in all, give a spin time to finish.
            for (int i = 0; i < 10; ++i) EngineHost.RunFrame(0.5f);
        }

        [Fact]
        public void APrizeIsAddedHiddenSwappedForPearlsShownWhenCollectedAndGoldIsPaid()
        {
            var core = GameTestHost.Start();
            new GameObject("Camera").AddComponent<Camera>();
            var wheel = Wheel(Roulette.ResourceType.Seashell, Roulette.ResourceType.Seastar);
            // As a new visitor's reward: the prize is granted hidden when the spin is made.
            RouletteSpin spin;
            wheel.MakeSpin(out spin);
            Roulette.AddResource(spin.resultReward);
            wheel.SetSpin(ref spin);
            // One sector is Seashell and one Seastar; whichever was drawn counts 1 in shells or
            // stars.
            var first = spin.resultReward == Roulette.ResourceType.Seashell ? (1, 0) : (0, 1);
            Assert.Equal(first, (core.shells, core.stars));
            Assert.Equal((0, 0), (core.displayShells, core.displayStars));
            Turn();

            // Five pearls pay for the respin, and none remain afterwards.
            core.GatherPearls(5, "test", "reroll");
            wheel.SpinAgain(wheel.againButton);
            Assert.Equal(0, core.pearls);
            // On two sectors a respin lands on the other prize, so (1, 0) becomes (0, 1).
            var second = (first.Item2, first.Item1);
            Assert.Equal(second, (core.shells, core.stars));
            Turn();
            wheel.Collect(wheel.okButton);
            // While the prize flies to the top bar, no respin can swap it.
            Assert.False(wheel.againButton.IsEnabled);
            Turn();
            Assert.Equal(second, (core.displayShells, core.displayStars));
            Assert.True(wheel == null);

            var gold = Wheel(Roulette.ResourceType.Gold, Roulette.ResourceType.Gold);
            gold.goldToGive = 300;
            Turn();
            gold.Collect(gold.okButton);
            Assert.Equal(300, core.coins);
        }
    }
}
