/*
 * Abstract base for a social network back end used by the social manager. It keeps the manager and
 * a MonoBehaviour that hosts coroutines, since the provider itself is not a component. Subclasses
 * must supply the id, setup, connection check, connect UI, reporting and friend requests. The
 * other members default to an alert, no settings UI or label, and no invitees.
 */
using System.Collections.Generic;
using RalteNex;
using UnityEngine;
using ObvaLin.Core;

namespace ObvaLin
{
	public abstract class SocialProvider
	{
		/////////////////////////////////////////////////////////////////////////

		public readonly Event<SocialProvider> inviteesChanged = new Event<SocialProvider>();

		/////////////////////////////////////////////////////////////////////////

		public SocialProvider(SocialManager manager, MonoBehaviour coroutineHost)
		{
			this.manager = manager;
			this.coroutineHost = coroutineHost;
		}

		public abstract string id { get; }

		protected SocialManager manager { get; private set; }

		protected MonoBehaviour coroutineHost { get; private set; }

		/////////////////////////////////////////////////////////////////////////

		public abstract void Initialize();

		public abstract bool Check();

		public abstract void ShowConnectUI();

		public virtual void ShowFriendSlotUI()
		{
			// Shows an alert at z 20 with a localized message.
			AlertPopup.Create(20.0f, Localization.GetMessage("Main.GetFreePearlsForFriend"));
		}

		public virtual MenuPopup ShowSettingsUI()
		{
			return null;
		}

		public virtual bool CreateSettingsLabel(Transform parent, PPOpacityController opacityController)
		{
			return false;
		}

		public abstract void ReportIdeas(SocialIdeasReport report);

		public abstract void RequestFriends();

		public virtual void OnApplicationPause(bool pause)
		{
		}

		public virtual void FillInvitees(List<SocialInvitee> target)
		{
		}
	}
}
