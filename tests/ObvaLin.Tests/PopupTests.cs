/*
 * Tests the fade behind popups. Removing the top popup's fade must leave the fader on the layer of
 * the popup below (8 here, not 9). A popup closed before it appeared must leave no fader behind
 * after 30 frames.
 */
using ObvaLin.Core;
using UnityEngine;
using Xunit;

namespace ObvaLin.Tests
{
    [Collection("Engine")]
    public class PopupTests
    {
        [Fact]
        public void ClosingTheTopPopupLeavesTheFadeOnTheLayerOfThePopupBelow()
        {
            GameTestHost.Start();
            var below = new GameObject("Below") { layer = 8 };
            var top = new GameObject("Top") { layer = 9 };
            Popup.AddFade(below.transform);
            Popup.AddFade(top.transform);

            Popup.RemoveFade(top.transform);
            var fade = (AnimatedFader)Object.FindObjectOfType(typeof(AnimatedFader));
            Assert.Equal(8, fade.gameObject.layer);
        }

        [Fact]
        public void APopupClosedBeforeItAppearedLeavesNoFadeBehind()
        {
            GameTestHost.Start();
            var popup = GameTestHost.Build<YouHaveEarnedPopup>();
            // Close is called on the same frame as Build, before the popup has had a frame to
            // appear.
            popup.Close();
            EngineHost.RunFrames(30);

            Assert.False(popup);
            Assert.Empty(Object.FindObjectsOfType<AnimatedFader>());
        }
    }
}
