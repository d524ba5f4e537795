/*
 * VK implementation of the social provider. It authorizes through VKManager, tracks in the game's
 * social data whether the account is attached, and fetches friends and invitable friends through
 * VK execute requests. Initialize subscribes to VKManager token events. A new token marks the
 * account attached and triggers friend, invitee and progress refreshes, while request failures go
 * through CheckResult into Disconnect or Connect. Progress reports are posted as forms to
 * vkApiUrl. They go either through a coroutine on the host MonoBehaviour, which sends only the
 * newest pending report, or, when the app pauses, as a background request.
 */
using LitJson;
using RalteNex;
using RalteNex.VK;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ObvaLin.Core;

namespace ObvaLin
{
	public partial class VKSocialProvider : SocialProvider
	{
		public const int MaxInvitees = 5;
		public const string ProviderId = "vk";
		public const string VKDevelopersFriend = "100000000";
		
		public const string VKApiDefaultUrl = "https://api.game-server.example/";
		
		// Replace with the VK application id.
		private const int VKAppId = 0;
		
		/// <summary>
		/// The PlayerPrefs override is read or written only while the debug UI is allowed.
		/// Otherwise the getter passes null to IfEmpty with VKApiDefaultUrl, and the setter does
		/// nothing.
		/// </summary>
		public static string vkApiUrl
		{
			get
			{
				return (GameCore.allowDebugUI ? PlayerPrefs.GetString("ObvaLin.ApiUrl") : null).IfEmpty(VKApiDefaultUrl);
			}
			set
			{
				if(!GameCore.allowDebugUI)
					return;
				
				value = (value ?? string.Empty).Trim().ToLowerInvariant();
				if(!string.IsNullOrEmpty(value))
				{
					if(!value.Contains("://"))
						value = "http://" + value;
					if(!value.EndsWith("/"))
						value += "/";
					
					if(value == VKApiDefaultUrl)
						value = null;
				}
				
				if(string.IsNullOrEmpty(value))
					PlayerPrefs.DeleteKey("ObvaLin.ApiUrl");
				else
					PlayerPrefs.SetString("ObvaLin.ApiUrl", value);
				
				PlayerPrefs.Save();
			}
		}
		
		private List<VKInvitee> _invitees = new List<VKInvitee>();
		/// <summary>
		/// Holds the latest report waiting to be sent. VKReportCoroutine takes and clears it, and
		/// _vkReportCoroutine stays non-null while that coroutine runs.
		/// </summary>
		private SocialIdeasReport? _vkReport;
		private IEnumerator _vkReportCoroutine;
		/// <summary>
		/// Token recorded at the last connect; when it is null, OnVKTokenHasExpired ignores expiry
		/// events.
		/// </summary>
		private VKToken? _vkLastToken;
		
		public VKSocialProvider(SocialManager manager, MonoBehaviour coroutineHost) : base(manager, coroutineHost)
		{
		}
		
		public override string id
		{
			get
			{
				return ProviderId;
			}
		}
		
		public override void Initialize()
		{
			GlobalSingleton<VKManager>.current.Initialize(VKAppId, "5.37");
			GlobalSingleton<VKManager>.current.receivedNewToken.AddListener(OnVKReceivedNewToken);
			GlobalSingleton<VKManager>.current.tokenHasExpired.AddListener(OnVKTokenHasExpired);
			GlobalSingleton<VKManager>.current.userDeniedAccess.AddListener(OnVKUserDeniedAccess);
			GlobalSingleton<VKManager>.current.WakeUpSession();
			
			// One-time check guarded by a PlayerPrefs flag: if a VK session exists on that first
			// run, the account is marked attached.
			if(PlayerPrefs.GetInt("VK.AttachedChecked", 0) == 0)
			{
				if(GlobalSingleton<VKManager>.current.isLoggedIn)
					GlobalSingleton<GameCore>.current.socialData.GetMediaData(id)["attached"] = true;
				PlayerPrefs.SetInt("VK.AttachedChecked", 1);
				PlayerPrefs.Save();
			}
			
			VKToken token;
			if(GlobalSingleton<VKManager>.current.isLoggedIn)
			{
				if(GlobalSingleton<VKManager>.current.GetCurrentToken(out token))
					_vkLastToken = token;
				
				// Check can itself disconnect when the account is attached but VK has no session,
				// so the refreshes run only after it passes.
				if(Check())
				{
					RequestVKFriends();
					ReportIdeas(SocialManager.MakeIdeasReport(GlobalSingleton<GameCore>.current));
					RequestInvitees();
				}
			}
		}
		
		public void Connect()
		{
			Connect(true);
		}
		
		/// <summary>
		/// The public Connect always passes revoke as true to Authorize, which requests friends and
		/// groups access.
		/// </summary>
		private void Connect(bool revoke)
		{
			GlobalSingleton<VKManager>.current.Authorize(revoke, "friends", "groups");
		}
		
		public void Disconnect()
		{
			Disconnect(false);
		}
		
		/// <summary>
		/// The account counts as attached when the game's social data carries the flag. If
		/// VKManager has lost its login since then, the flag is cleared through a silent Disconnect
		/// and the result is false.
		/// </summary>
		public override bool Check()
		{
			bool attached = GlobalSingleton<GameCore>.current.socialData.GetMediaData(id).Bool("attached");
			if(attached && !GlobalSingleton<VKManager>.current.isLoggedIn)
			{
				Disconnect(false);
				return false;
			}
			return attached;
		}
		
		public override void ShowConnectUI()
		{
			PromptPopup popup = Popup.Spawn(UnityEngine.Resources.Load<PromptPopup>("Social/VKLoginPopup"));
			popup.onResult = (p) => {
				if(p.result == PromptPopupResult.Yes)
					Connect();
			};
		}
		
		public override void ShowFriendSlotUI()
		{
			VKPearlsPopup popup = VKPearlsPopup.Spawn(Localization.GetMessage("Main.GetFreePearlsForFriend"));
			
			popup.groupButton.Tap = (b) => {
				if(!PlatformUtilities.OpenUrl("vk://vk.com/gamecommunity"))
					PlatformUtilities.OpenUrl("http://vk.com/gamecommunity");
			};
			
			// Players who are not connected are sent to authorize. Otherwise the popup of the
			// first cached invitee opens, or an alert says there is no one to invite.
			popup.inviteButton.Tap = (b) => {
				if(!Check())
				{
					Connect();
					return;
				}
				
				if(_invitees.Count > 0)
				{
					popup.Close();
					_invitees[0].OnTap();
				}
				else
				{
					AlertPopup.Create(Localization.GetMessage("Main.NoFriendsToInvite"));
				}
			};
		}
		
		public override bool CreateSettingsLabel(Transform parent, PPOpacityController opacityController)
		{
			GameObject buttonObj = UnityEngine.Object.Instantiate(
				UnityEngine.Resources.Load<GameObject>("Social/VKSettingsButtonLabel"));
			
			Transform t = buttonObj.transform;
			// After reparenting, the local transform is reset so the label sits at the parent's
			// origin with unit scale and no rotation.
			t.parent = parent;
			t.localPosition = Vector3.zero;
			t.localScale = Vector3.one;
			t.localRotation = Quaternion.identity;
			
			buttonObj.GetComponent<PPOpacityController>().opacityController = opacityController;
			
			return true;
		}
		
		public override MenuPopup ShowSettingsUI()
		{
			return UnityEngine.Object.Instantiate(
				UnityEngine.Resources.Load<VKSettingsPopup>("Social/VKSettingsPopup"));
		}
		
		/// <summary>
		/// Calls made while a report is being sent only replace _vkReport, so several quick calls
		/// end in one further request that carries the newest report.
		/// </summary>
		public override void ReportIdeas(SocialIdeasReport report)
		{
			_vkReport = report;
			
			if(_vkReportCoroutine == null)
				coroutineHost.StartCoroutine(_vkReportCoroutine = VKReportCoroutine());
		}
		
		public override void RequestFriends()
		{
			if(Check())
				RequestVKFriends();
		}
		
		public override void OnApplicationPause(bool pause)
		{
			if(!pause)
			{
				// On resume, the refreshes run only if WakeUpSession returns true and the account
				// still passes Check.
				if(GlobalSingleton<VKManager>.current.WakeUpSession() && Check())
				{
					RequestVKFriends();
					ReportIdeas(SocialManager.MakeIdeasReport(GlobalSingleton<GameCore>.current));
					RequestInvitees();
				}
			}
			else
			{
				ReportIdeasOnPause(SocialManager.MakeIdeasReport(GlobalSingleton<GameCore>.current));
			}
		}
		
		public override void FillInvitees(List<SocialInvitee> target)
		{
			for(int i = 0; i < _invitees.Count; i++)
				target.Add(_invitees[i]);
		}
		
		public void Disconnect(bool notify)
		{
			// Notify is taken from the login state before Deauthorize, so the recovery popup is
			// offered only when a live session was dropped.
			notify &= GlobalSingleton<VKManager>.current.isLoggedIn;
			
			_vkLastToken = null;
			GlobalSingleton<VKManager>.current.Deauthorize();
			
			JObject mediaData = GlobalSingleton<GameCore>.current.socialData.GetMediaData(id);
			mediaData.Remove("attached");
			GlobalSingleton<GameCore>.current.Save();
			
			// socialChanged fires before the invitee list is cleared and inviteesChanged fires.
			manager.socialChanged.Fire(manager);
			
			_invitees.Clear();
			inviteesChanged.Fire(this);
			
			if(notify && !Check())
			{
				VKRecoverPopup popup = VKRecoverPopup.TrySpawn();
				if(popup)
				{
					popup.onResult = (p) => {
						if(p.result == PromptPopupResult.Yes)
							ShowConnectUI();
					};
				}
			}
		}
		
		/// <summary>
		/// Returns true when the join request was sent and false when authorization was started
		/// instead; a response of 1 shows the joined alert.
		/// </summary>
		public bool JoinGameGroup()
		{
			if(Check())
			{
				GlobalSingleton<VKManager>.current.Request((r) => {
					if(!CheckResult(ref r))
						return;
					if(r.Response.Int() == 1)
						AlertPopup.Create(Localization.GetMessage("Main.VkGameGroupJoined"));
				}, "groups.join", new string[] {
					"group_id", "107862048"
				});
				return true;
			}
			else
			{
				((VKSocialProvider)GlobalSingleton<SocialManager>.current.provider).Connect();
				return false;
			}
		}
		
		public void JoinPlatformGroup()
		{
			if(Check())
			{
				GlobalSingleton<VKManager>.current.Request((r) => {
					if(!CheckResult(ref r))
						return;
					if(r.Response.Int() == 1)
						AlertPopup.Create(Localization.GetMessage("Main.VkPlatformGroupJoined"));
				}, "groups.join", new string[] {
					"group_id", "78616012"
				});
			}
			else
			{
				((VKSocialProvider)GlobalSingleton<SocialManager>.current.provider).Connect();
			}
		}
		
		public void Invite(VKInvitee invitee, Action<VKErrorCode> callback)
		{
			GlobalSingleton<VKManager>.current.Request((result) => {
				VKErrorCode code = result.ErrorCode;
				
				if(code != VKErrorCode.None)
				{
					UnityEngine.Debug.LogWarning(string.Format("VK [{0}, {1}]: {2}",
						(int)result.ErrorCode,
						result.ErrorCode,
						result.Error));
					
					if(result.ErrorCode == VKErrorCode.UserAuthorizationFailed)
						Disconnect(true);
				}
				
				// A reply with no error but with a response of zero or less reaches the callback
				// as UnknownError; the callback may be null.
				if(code == VKErrorCode.None && result.Response.Int() <= 0)
					code = VKErrorCode.UnknownError;
				
				if(callback != null)
					callback(code);
			}, "apps.sendRequest", new string[] {
				"user_id", invitee.id,
				"text", Localization.GetMessage("Main.InviteMessage"),
				"type", "invite",
				"name", "invite_friend"
			});
		}
		
		void OnInviteCompleted(VKRequestResult result)
		{
		}
		
		/// <summary>
		/// Logs any error and returns false for every error. An authorization failure also
		/// disconnects with notify set, and AccessDenied restarts authorization through Connect.
		/// </summary>
		private bool CheckResult(ref VKRequestResult result)
		{
			if(result.ErrorCode == VKErrorCode.None)
				return true;
			
			UnityEngine.Debug.LogWarning(string.Format("VK [{0}, {1}]: {2}",
				(int)result.ErrorCode,
				result.ErrorCode,
				result.Error));
			
			if(result.ErrorCode == VKErrorCode.UserAuthorizationFailed)
			{
				Disconnect(true);
				return false;
			}
			if(result.ErrorCode == VKErrorCode.AccessDenied)
			{
				Connect();
				return false;
			}
			return false;
		}
		
		private void VKCheckMainReward()
		{
			if(Check() && !GlobalSingleton<GameCore>.current.socialData.mainRewardCollected)
			{
				VKRewardPopup popup = VKRewardPopup.TrySpawn();
				if(popup)
				{
					// The reward is granted when the popup closes, and the flag is checked again
					// there so the 10 pearls are granted only once.
					popup.onClose = (p) => {
						if(!GlobalSingleton<GameCore>.current.socialData.mainRewardCollected)
						{
							GlobalSingleton<GameCore>.current.socialData.mainRewardCollected = true;
							GlobalSingleton<GameCore>.current.GatherPearls(10, "social", "login");
						}
					};
				}
			}
		}
		
		private void OnVKUserDeniedAccess(VKError err)
		{
			if(err.Code == VKErrorCode.UserAuthorizationFailed)
				Disconnect(true);
		}
		
		/// <summary>
		/// Deauthorizes only if a token was recorded, and clears it so later expiry events are
		/// ignored.
		/// </summary>
		private void OnVKTokenHasExpired(VKToken t)
		{
			if(_vkLastToken != null)
			{
				_vkLastToken = null;
				GlobalSingleton<VKManager>.current.Deauthorize();
			}
		}
		
		private void OnVKReceivedNewToken(VKToken t)
		{
			VKToken token;
			// A notification without a readable current token is handled as an expiry.
			if(!GlobalSingleton<VKManager>.current.GetCurrentToken(out token))
			{
				OnVKTokenHasExpired(token);
				return;
			}
			if(token.UserId == VKDevelopersFriend)
				GameCore.allowDebugUI = true;
			
			// The attached flag is saved and socialChanged fired before the reward check and the
			// refreshes, since Check relies on that flag.
			GlobalSingleton<GameCore>.current.socialData.GetMediaData(id)["attached"] = true;
			GlobalSingleton<GameCore>.current.Save();
			
			_vkLastToken = token;
			manager.socialChanged.Fire(manager);
			
			StatisticsManager.current.LogEvent("vk_connected");
			
			VKCheckMainReward();
			
			RequestVKFriends();
			RequestInvitees();
			ReportIdeas(SocialManager.MakeIdeasReport(GlobalSingleton<GameCore>.current));
		}
		
		private void RequestInvitees()
		{
			// The random parameter is Random.value passed through easeInQuart from 0 to 1. It is
			// written with the invariant culture, so the decimal separator is a dot on any device
			// locale.
			GlobalSingleton<VKManager>.current.Request(OnRequestInviteesCompleted, "execute.getInvitees", new string[] {
				"count", MaxInvitees.ToString(), "random", Easings.easeInQuart(0f, 1f, UnityEngine.Random.value).ToString(System.Globalization.CultureInfo.InvariantCulture)
			});
		}
		
		private void OnRequestInviteesCompleted(VKRequestResult result)
		{
			if(!CheckResult(ref result))
				return;
			
			// The list is cleared only after a successful reply; a reply without "items" leaves it
			// empty, and listeners are told either way.
			_invitees.Clear();
			
			JArray list = result.Response.Array("items");
			for(int i = 0; list != null && i < list.Count; i++)
			{
				JObject item = list[i].Object();
				if(item != null)
					_invitees.Add(new VKInvitee(item));
			}
			
			inviteesChanged.Fire(this);
		}
		
		private void RequestVKFriends()
		{
			GlobalSingleton<VKManager>.current.Request(OnRequestVKFriendsCompleted, "execute.getFriends", new string[0]);
		}
		
		private void OnRequestVKFriendsCompleted(VKRequestResult result)
		{
			if(!CheckResult(ref result))
				return;
			
			JArray friendsJson = result.Response.Array();
			if(friendsJson == null)
				return;
			
			List<SocialFriend> friends = new List<SocialFriend>(friendsJson.Count);
			for(int i = 0; i < friendsJson.Count; i++)
			{
				JObject user = friendsJson[i].Object();
				if(user == null)
					continue;
				
				string id = user.String("id");
				if(string.IsNullOrEmpty(id))
					continue;
				
				friends.Add(new SocialFriend {
					id = id,
					name = (user.String("first_name") + " " + user.String("last_name")).Trim(),
					nameGen = (user.String("first_name_gen") + " " + user.String("last_name_gen")).Trim().IfWhiteSpace(null)
				});
			}
			
			GlobalSingleton<GameCore>.current.socialData.LoadCurrentIdeas(this.id, friends);
			
			// With no friends, the empty list is stored at once and the reward check runs here;
			// otherwise GetVKFriendIdeas takes over the list.
			if(friends.Count == 0)
			{
				GlobalSingleton<GameCore>.current.socialData.SetFriends(this.id, friends);
				VKCheckMainReward();
				return;
			}
			
			coroutineHost.StartCoroutine(GetVKFriendIdeas(friends));
		}
		
		private WWWForm MakeReportIdeasForm(SocialIdeasReport report)
		{
			VKToken token;
			// Without a current token no form is built, and both callers skip the report.
			if(!GlobalSingleton<VKManager>.current.GetCurrentToken(out token))
				return null;
			
			WWWForm form = new WWWForm();
			form.AddField("userId", token.UserId);
			form.AddField("accessToken", token.AccessToken);
			
			form.AddField("ideas", report.ideas);
			form.AddField("medals", report.medals);
			form.AddField("hats", report.hats);
			// A car level of zero or below leaves the car field out of the form.
			if(report.carLevel > 0)
				form.AddField("car", report.carLevel);
			
			return form;
		}
		
		private void ReportIdeasOnPause(SocialIdeasReport report)
		{
			WWWForm form = MakeReportIdeasForm(report);
			if(form == null)
				return;
			
			PlatformUtilities.SendBackgroundPostRequest(vkApiUrl + "reportIdeas", form);
		}
		
		private IEnumerator VKReportCoroutine()
		{
			while(_vkReport != null)
			{
				// Takes the newest report and clears the slot, so a report stored during the
				// request below is picked up on the next pass of the loop. If no form can be
				// built, that report is dropped.
				SocialIdeasReport report = (_vkReport ?? default(SocialIdeasReport));
				_vkReport = null;
				
				WWWForm form = MakeReportIdeasForm(report);
				if(form == null)
					continue;
				
				using(UnityEngine.WWW www = new UnityEngine.WWW(vkApiUrl + "reportIdeas", form))
				{
					yield return www;
				}
			}
			_vkReportCoroutine = null;
		}
	}
}
