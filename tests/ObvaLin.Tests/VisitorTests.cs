/*
 * Checks where a visitor's fixed speech bubble sits after the visitor has walked or swum one route
 * between two spots. AfterOneRoute builds an island of the given kind with spots at x 100 and 200.
 * It spawns a configured Man there, activates the island and runs quarter-second frames until the
 * visitor reaches the other spot. NewBubble then reads the new bubble's local offset, which
 * differs between swimming and walking islands.
 */
using UnityEngine;
using Xunit;

namespace ObvaLin.Tests
{
    [Collection("Engine")]
    public class VisitorTests
    {
        /// <summary>A visitor on an island of two spots right of the centre, until it has taken the route once.</summary>
        static Man AfterOneRoute<T>() where T : ManIslandMoveBase
        {
            GameTestHost.Start();
            EngineHost.AddPrefab("Prefabs/ManBubble", GameTestHost.Build<ManBubble>(false));
            var island = new GameObject("Island").AddComponent<T>();
            var spots = new ManSpot[2];
            for (int i = 0; i < 2; ++i)
            {
                spots[i] = new GameObject("Spot").AddComponent<ManSpot>();
                spots[i].transform.parent = island.transform;
                spots[i].transform.position = new Vector3(100f * (i + 1), 0f, 0f);
            }
            island.routes = new[] { new ManRoute { spot1 = spots[0], spot2 = spots[1] } };
            var man = GameTestHost.Build<Man>();
            man.sprite.spriteBundle = Resources.Load<PPSpriteBundle>("SpriteBundles/Man");
            // The spawn callback ignores its opacity and returns the prebuilt man, so the test
            // keeps a handle on the visitor that was placed.
            island.SpawnMan((isl, opacity, lotUi) => { man.Configure(isl, opacity, null); return man; }, null, null);
            island.Activate();

            // Whichever spot the man starts on, the target is the other one: a start at 100 means
            // going to 200, and any other start means going to 100.
            float target = man.transform.position.x == 100f ? 200f : 100f;
            for (int i = 0; i < 200 && man.transform.position.x != target; ++i) EngineHost.RunFrame(0.25f);
            Assert.Equal(target, man.transform.position.x);
            return man;
        }

        static Vector2 NewBubble(Man man)
        {
            return man.CreateBubble(new ManBubbleConfig { message = "Hi", isFixed = true }).transform.localPosition;
        }

        [Fact]
        public void ASwimmerBackAfloatGetsItsBubbleAtTheFloatingPlace()
        {
            Assert.Equal(new Vector2(-17f, 17f), NewBubble(AfterOneRoute<ManIslandSwim>()));
        }

        [Fact]
        public void AWalkerStandingAgainGetsItsBubbleAtTheStandingPlace()
        {
            Assert.Equal(new Vector2(-13f, 39f), NewBubble(AfterOneRoute<ManIslandWalk>()));
        }
    }
}
