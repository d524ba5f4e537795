/*
 * Simulates a social network connection through game state alone. Connecting via a prompt popup
 * sets the "attached" flag in this provider's media data and fires change events; Check reports
 * that flag, and the invitees are a fixed list of three. A main reward popup appears when the
 * provider is attached and the reward is uncollected, and closing it grants SocialLoginPearls
 * once.
 */
using LitJson;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ObvaLin.Core;

namespace ObvaLin {
	public class DummySocialProvider: SocialProvider {

		public const string ProviderId = "dummy";
		
		private AlertPopup _rewardPopup;
		
		public DummySocialProvider(SocialManager manager, MonoBehaviour coroutineHost): base(manager, coroutineHost) {
		}
		
		public override string id {
			get { return ProviderId; }
		}
		
		public override void Initialize() {
			// Shows the reward popup at initialization if the provider is already attached.
			DummyCheckMainReward();
		}
		
		public override bool Check() {
			return GlobalSingleton<GameCore>.current.socialData.GetMediaData(id).Bool("attached");
		}
		
		public override void ShowConnectUI() {
			var popup = Popup.Spawn<PromptPopup>(Resources.Load<PromptPopup>("Social/DummyLoginPopup"));
			// The delayed attach runs as a coroutine on coroutineHost; any other result does
			// nothing.
			popup.onResult = delegate(PromptPopup p)
			{
				if (p.result == PromptPopupResult.Yes)
				{
					manager.socialChanged.Fire(manager);
					coroutineHost.StartCoroutine(DummyFriendsCoroutine());
				}
			};
		}

		public override void ReportIdeas(SocialIdeasReport report) {
			//do nothing
		}

		public override void RequestFriends() {
			//do nothing
		}

		public override void FillInvitees(List<SocialInvitee> target) {
			target.Add(new Invitee("Гарри Поттер", false));
			target.Add(new Invitee("Гермиона Грейнджер", true));
			target.Add(new Invitee("Рон Уизли", false));
		}
		
		/// <summary>
		/// Sets attached and notifies twice; the second check opens no reward popup while the first
		/// is still open.
		/// </summary>
		private IEnumerator DummyFriendsCoroutine()
		{
			yield return new WaitForSeconds(0.1f);
			var social = GlobalSingleton<GameCore>.current.socialData;
			social.GetMediaData(id)["attached"] = true;
			social.FriendsChanged.Fire(social);
			DummyCheckMainReward();
		
			yield return new WaitForSeconds(0.1f);
			social.GetMediaData(DummySocialProvider.ProviderId)["attached"] = true;
			social = GlobalSingleton<GameCore>.current.socialData;
			social.FriendsChanged.Fire(social);
			DummyCheckMainReward();
		}
		
		private void DummyCheckMainReward() {

			// _rewardPopup blocks a second popup while it is alive; Unity's object test treats a
			// destroyed popup as absent.
			if (GlobalSingleton<GameCore>.current.socialData.GetMediaData(DummySocialProvider.ProviderId).Bool("attached")
			    && !GlobalSingleton<GameCore>.current.socialData.mainRewardCollected && !_rewardPopup) {
				var popup = _rewardPopup = Popup.Spawn<AlertPopup>(Resources.Load<AlertPopup>("Social/DummyRewardPopup"));
				popup.onClose = delegate(AlertPopup p) {
					// Re-checked on close so the pearls are granted only once, even if more than
					// one reward popup was opened.
					if (!GlobalSingleton<GameCore>.current.socialData.mainRewardCollected) {
						GlobalSingleton<GameCore>.current.socialData.mainRewardCollected = true;
						GlobalSingleton<GameCore>.current.GatherPearls(GameData.Tables.SocialLoginPearls, "social", "login");
					}
				};
			}
		}
		
		class Invitee : SocialInvitee {
			
			public Invitee(string shortName, bool isFemale) {
				this.shortName = shortName;
				this.isFemale = isFemale;
			}
			
			/// <summary>
			/// Tapping an invitee just shows its name in an alert.
			/// </summary>
			public override void OnTap() {
				AlertPopup.Create(this.shortName);
			}
		}
	}
}
