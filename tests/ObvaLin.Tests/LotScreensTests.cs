/*
 * Two engine tests for lot screens. The first builds a notification bubbles manager inactive and
 * gives it the spots, prototype components and child text its setup needs before activating it. It
 * then drives a general clean through the core and checks the countdown text and that the bubble
 * goes away when cleaning ends. The second adds the parking lot's fade twice and checks where the
 * fader sits.
 */
using ObvaLin.Core;
using UnityEngine;
using Xunit;

namespace ObvaLin.Tests
{
    [Collection("Engine")]
    public class LotScreensTests
    {
        [Fact]
        public void TheCleaningCountdownEndsWithItsBubble()
        {
            var core = GameTestHost.Start();
            var bubbles = GameTestHost.Build<NotificationBubblesManager>(false);
            bubbles.spotsTransforms = new Transform[4];
            for (int i = 0; i < 4; ++i) bubbles.spotsTransforms[i] = new GameObject("Spot").transform;
            bubbles.buildBubblePrototype.gameObject.AddComponent<AnimateionScaleWithPause>();
            // The clean bubble prototype gets a child text mesh named Time; the countdown is read
            // from this text in the spot's copy.
            new GameObject("Time", typeof(PPTextMesh)).transform.parent = bubbles.generalCleanBubblePrototype.transform;
            bubbles.gameObject.SetActive(true);
            EngineHost.RunFrame(0f);

            core.StartGeneralClean(100);
            EngineHost.RunFrame(0f);
            var text = bubbles.generalCleanSpot.GetComponentInChildren<PPTextMesh>();
            Assert.Equal(Utilities.MakeTime(100), text.text);
            core.Step(100);
            EngineHost.RunFrame(0f);
            // Stepping the core by the full 100 s ends the cleaning, and the destroyed text then
            // compares false.
            Assert.False(text);

            // The next cleaning counts on its own bubble; the old text is left as it ended.
            core.StartGeneralClean(200);
            EngineHost.RunFrame(0f);
            Assert.Equal(Utilities.MakeTime(200), bubbles.generalCleanSpot.GetComponentInChildren<PPTextMesh>().text);
            Assert.Equal(Utilities.MakeTime(0), text.text);
        }

        [Fact]
        public void TheParkingFaderKeepsItsDepthWhenAddedAgain()
        {
            GameTestHost.Start();
            var game = new GameObject("MainGame").AddComponent<MainGame>();
            game.tutorial = new GameObject("Tutorial").AddComponent<Tutorial>();
            var holder = new GameObject("Parking");
            // The holder starts inactive, so the ParkingLotUI added to it gets no Awake before the
            // test calls AddFade.
            holder.SetActive(false);
            var parking = holder.AddComponent<ParkingLotUI>();
            var host = new GameObject("Host").transform;

            parking.AddFade(host);
            // The second call must not move the fader: it must still sit at x and y zero with z
            // equal to the tutorial's faderZ.
            parking.AddFade(host);
            Assert.Equal(new Vector3(0, 0, game.tutorial.faderZ), ((AnimatedFader)Object.FindObjectOfType(typeof(AnimatedFader))).transform.position);
        }
    }
}
