/*
 * Exercises the VK manager against a user file in a fresh temp folder. Signing in reads that file,
 * raises the new-token event and marks the manager logged in. Requests then answer from that user,
 * or fail authorization when no one has signed in, and signing in with no file raises the denied
 * event with Canceled. The constructor points the engine host and the user file path at the test's
 * own folder, and Dispose resets the host and clears the path.
 */
using System;
using System.IO;
using LitJson;
using RalteNex.VK;
using UnityEngine;
using Xunit;
using JavaVK = com.belsafen.tech.vk.VKManager;

namespace ObvaLin.Tests
{
    [Collection("Engine")]
    public class VKRequestTests : IDisposable
    {
        readonly string _folder;

        public VKRequestTests()
        {
            EngineHost.Reset();
            // xUnit builds a new instance for each test, so each test gets its own temp folder and
            // user file path.
            _folder = Directory.CreateTempSubdirectory("obvalin-vk-").FullName;
            EngineHost.DataFolder = _folder;
            JavaVK.UserFile = Path.Combine(_folder, "vk-user.json");
        }

        public void Dispose()
        {
            EngineHost.Reset();
            // Clears the static path so later tests do not inherit this folder's user file.
            JavaVK.UserFile = null;
        }

        VKRequestResult Request(string method, params string[] parameters)
        {
            VKRequestResult result = null;
            // The manager answers through the callback. One RunFrame is given for the answer to
            // arrive, and NotNull fails the test if nothing came within that frame.
            GlobalSingleton<VKManager>.current.Request(r => result = r, method, parameters);
            EngineHost.RunFrame();
            Assert.NotNull(result);
            return result;
        }

        [Fact]
        public void ASignedInUsersRequestGetsTheResponse()
        {
            File.WriteAllText(JavaVK.UserFile, "{\"user\": {\"id\": \"7\", \"first_name\": \"Anna\", \"last_name\": \"Ivanova\", \"photo_100\": \"p100\", \"photo_200\": \"p200\"}}");
            VKToken token = default(VKToken);
            GlobalSingleton<VKManager>.current.receivedNewToken.AddListener(t => token = t);
            GlobalSingleton<VKManager>.current.Authorize("friends");
            EngineHost.RunFrame();
            Assert.Equal("7", token.UserId);
            Assert.True(GlobalSingleton<VKManager>.current.isLoggedIn);

            var result = Request("users.get", "fields", "photo_100");
            Assert.Equal(VKErrorCode.None, result.ErrorCode);
            JObject user = result.Response.Object(0);
            Assert.Equal("Anna", user.String("first_name"));
            Assert.Equal("p100", user.String("photo_100"));
            // photo_200 is in the user file but was not asked for in fields, so the response
            // leaves it out.
            Assert.Null(user.String("photo_200"));
        }

        [Fact]
        public void ARequestWithoutSignInFailsAuthorization()
        {
            var result = Request("users.get");
            Assert.Equal(VKErrorCode.UserAuthorizationFailed, result.ErrorCode);
            Assert.Null(result.Response);
        }

        [Fact]
        public void SigningInWithoutAUserFileIsDenied()
        {
            VKError? denied = null;
            GlobalSingleton<VKManager>.current.userDeniedAccess.AddListener(e => denied = e);
            GlobalSingleton<VKManager>.current.Authorize("friends");
            EngineHost.RunFrame();
            Assert.Equal(VKErrorCode.Canceled, denied.Value.Code);
            Assert.False(GlobalSingleton<VKManager>.current.isLoggedIn);
        }
    }
}
