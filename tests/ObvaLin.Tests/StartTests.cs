/*
 * Runs the game through Player with a new temp data folder per test and the engine host reset
 * before and after. The first test checks that a new game is saved to Data.json and read back by
 * the next run. Another checks that a social sign-in gets its friends' reports from a local game
 * server and pays its reward once. The last checks the notifications scheduled on pause for a
 * building lot and a closing one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using ObvaLin.Core;
using ObvaLin.GameData;
using RalteNex;
using UnityEngine;
using UnityPlayer;
using Xunit;
using JavaNotifications = com.belsafen.tech.notifications.NotificationManager;
using JavaVK = com.belsafen.tech.vk.VKManager;

namespace ObvaLin.Tests
{
    /// <summary>The start, through the entry point the console program calls.</summary>
    [Collection("Engine")]
    public class StartTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder.
        /// </summary>
        readonly string _folder = Directory.CreateTempSubdirectory("obvalin-start-").FullName;

        public StartTests()
        {
            EngineHost.Reset();
            EngineHost.DataFolder = _folder;
        }

        public void Dispose()
        {
            EngineHost.Reset();
            // The Java-side user file is static, so it is cleared for the tests that follow.
            JavaVK.UserFile = null;
        }

        [Fact]
        public void TheStartMakesANewGameSavesItOnQuitAndTheNextStartReadsItBack()
        {
            Player.Run(30, false);
            Assert.True(GameCore.current.GetZone(0).isUnlocked);
            Assert.True(File.Exists(Path.Combine(PlatformUtilities.saveDataDirectory, "Data.json")));
            GameCore.current.AddCoins(500);
            Player.Quit();

            EngineHost.Reset();
            Player.Run(30, false);
            Assert.Equal(500, GameCore.current.coins);
        }

        [Fact]
        public void WithAVKUserFileTheFriendsReportsReachSocialDataAndTheMainRewardPaysOnce()
        {
            // Binding port 0 lets the system pick a free port; the listener is stopped so the game
            // server can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var server = GameServer.Server.Start(port);
            try
            {
                string url = "http://127.0.0.1:" + port + "/";
                // The friend's own game has reported its ideas.
                using (var client = new HttpClient())
                    client.Send(new HttpRequestMessage(HttpMethod.Post, url + "reportIdeas") { Content = new FormUrlEncodedContent(new Dictionary<string, string> {
                        { "userId", "2" }, { "accessToken", "t" }, { "ideas", "12" }, { "medals", "3" }, { "hats", "4" } }) }).EnsureSuccessStatusCode();
                // The user file names the signed-in user and one friend marked as an app user,
                // whose id 2 matches the report posted above.
                var userFile = Path.Combine(_folder, "vk.json");
                File.WriteAllText(userFile, "{\"user\":{\"id\":1,\"first_name\":\"Anna\",\"last_name\":\"Lee\"}," +
                    "\"friends\":[{\"id\":2,\"first_name\":\"Ivan\",\"last_name\":\"Orlov\",\"first_name_gen\":\"Ivana\",\"last_name_gen\":\"Orlova\",\"app_user\":true}]}");
                JavaVK.UserFile = userFile;
                // A new process reads Debug.UIAllowed afresh; other tests have cached it already.
                typeof(GameCore).GetField("_allowDebugUI", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
                Player.SetApiUrl(url);
                EngineHost.AddPrefab("Social/VKRewardPopup", GameTestHost.Build<VKRewardPopup>(false));

                Player.Run(60, true);
                var friends = new List<SocialFriend>();
                GameCore.current.socialData.FillFriends(friends, 10);
                var friend = Assert.Single(friends);
                Assert.Equal("2", friend.id);
                Assert.Equal(new[] { 12, 3, 4 }, new[] { friend.report.ideas, friend.report.medals, friend.report.hats });

                // The sign-in's reward is paid when its popup closes, and a new sign-in offers none.
                int pearls = GameCore.current.pearls;
                // Exactly one reward popup is open after the sign-in.
                var popup = Assert.Single(UnityEngine.Object.FindObjectsOfType<VKRewardPopup>());
                popup.okButton.Tap(popup.okButton);
                ((VKSocialProvider)SocialManager.current.provider).Connect();
                // After the second connect and 30 frames, pearls must have risen by
                // SocialLoginPearls exactly once, and no popup may be open.
                EngineHost.RunFrames(30);
                Assert.Equal(pearls + Tables.SocialLoginPearls, GameCore.current.pearls);
                Assert.Empty(UnityEngine.Object.FindObjectsOfType<VKRewardPopup>());
            }
            finally
            {
                // Stopped in finally, so a failed assert does not leave the port held.
                server.Stop();
            }
        }

        [Fact]
        public void OnPauseTheBuildingAndTheClosingLotAreScheduledWithTheirTimes()
        {
            Player.Run(5, false);
            var core = GameCore.current;
            // Lot 0 of zone 0 is built and closing; one increment finds lot 1, which BuildLot then
            // starts building.
            var closing = GameTestHost.BuiltLot(core, 0, 0);
            core.IncrementLot(0, 1);
            var building = core.FindLot(0, 1);
            core.BuildLot(building);

            // The pause message is sent to every object, as on an application pause.
            EngineHost.SendToAll("OnApplicationPause", true);
            AssertScheduled(GameCore.NotifyBuilding, building.timeLeft);
            // One closing lot: the notice that all are closed stands for the single one.
            AssertScheduled(GameCore.NotifyClosedAll, closing.timeLeft);
            Assert.DoesNotContain(JavaNotifications.Scheduled, n => n.type == GameCore.NotifyClosedOne);
        }

        static void AssertScheduled(int type, float seconds)
        {
            var notification = Assert.Single(JavaNotifications.Scheduled, n => n.type == type);
            // The window allows for the short time between scheduling and this check.
            Assert.InRange((notification.time - DateTime.Now).TotalSeconds, seconds - 2, seconds + 1);
        }
    }
}
