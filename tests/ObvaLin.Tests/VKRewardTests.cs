/*
 * Drives VK friend rewards through the scene. A parking pearl for a VK friend, tapped and flown to
 * the counter, pays three pearls the first time and nothing the second time for the same friend.
 * Confirming the dummy connect prompt opens exactly one alert, and its OK button pays ten pearls.
 * Both tests run frames until the moving objects have finished before they read the core's pearl
 * count.
 */
using UnityEngine;
using Xunit;

namespace ObvaLin.Tests
{
    [Collection("Engine")]
    public class VKRewardTests
    {
        /// <summary>A parking spot's pearl for friend 2, tapped, flown to the pearls counter until it is gone.</summary>
        static void TapFriendsPearl()
        {
            var pearl = new GameObject("ParkingPearl").AddComponent<ParkingPearl>();
            pearl.button = pearl.gameObject.AddComponent<PPSpriteButton>();
            pearl.gatherParticle = new GameObject("GatherParticle");
            pearl.targetTranslateTo = new GameObject("PearlsCounter").transform;
            pearl.targetTranslateTo.position = new Vector3(100f, -100f, 0f);
            // Speed and target are set so the flight ends inside the 100-frame loop below; the
            // loop stops early once Unity reports the pearl destroyed.
            pearl.flySpeed = new Vector2(100f, -1000f);
            pearl.friendMedia = VKSocialProvider.ProviderId;
            pearl.friendId = "2";
            // One frame first lets Unity run the component's startup before the button is tapped.
            EngineHost.RunFrame();
            pearl.button.Tap(pearl.button);
            for (int i = 0; i < 100 && pearl; ++i) EngineHost.RunFrame();
            Assert.False(pearl);
        }

        [Fact]
        public void AFriendsParkingPearlPaysThreePearlsOnce()
        {
            var core = GameTestHost.Start();
            int pearls = core.pearls;
            TapFriendsPearl();
            Assert.Equal(pearls + 3, core.pearls);
            // Same friend id again: the count must stay at +3, so the reward is paid only once per
            // friend.
            TapFriendsPearl();
            Assert.Equal(pearls + 3, core.pearls);
        }

        [Fact]
        public void ConfirmingTheDummyConnectOpensOneRewardPopup()
        {
            var core = GameTestHost.Start();
            EngineHost.AddPrefab("Social/DummyLoginPopup", GameTestHost.Build<PromptPopup>(false));
            EngineHost.AddPrefab("Social/DummyRewardPopup", GameTestHost.Build<AlertPopup>(false));
            new DummySocialProvider(SocialManager.current, new GameObject("Host").AddComponent<TouchLayerArea>()).ShowConnectUI();
            EngineHost.RunFrame();
            // The stand-in's buttons never fire, so the answer is given as the Yes button gives it.
            var prompt = Assert.Single(Object.FindObjectsOfType<PromptPopup>());
            typeof(PromptPopup).GetProperty("result").SetValue(prompt, PromptPopupResult.Yes);
            prompt.onResult(prompt);
            // Half a second of game time for the prompt to give way to the reward popup, before
            // exactly one alert is expected.
            for (int i = 0; i < 5; ++i) EngineHost.RunFrame(0.1f);

            // The count is read only once the alert is open, so the +10 comes from the OK tap
            // alone.
            int pearls = core.pearls;
            var popup = Assert.Single(Object.FindObjectsOfType<AlertPopup>());
            popup.okButton.Tap(popup.okButton);
            EngineHost.RunFrames(3);
            Assert.Equal(pearls + 10, core.pearls);
        }
    }
}
