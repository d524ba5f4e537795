/*
 * A global singleton that owns the social network provider and forwards reports and friend
 * requests to it. DoAwake creates and initializes a VK provider, with the helper behaviour as its
 * coroutine host. It also listens for car upgrades and sends a fresh report on each one. The
 * nested Behaviour passes application pause on to the provider once the game core is loaded.
 */
using UnityEngine;
using ObvaLin.Core;

namespace ObvaLin
{
	public class SocialManager : GlobalSingletonWithBehaviour<SocialManager, SocialManager.Behaviour>
	{
		/////////////////////////////////////////////////////////////////////////

		public readonly Event<SocialManager> socialChanged = new Event<SocialManager>();

		/////////////////////////////////////////////////////////////////////////

		public SocialProvider provider { get; private set; }

		/////////////////////////////////////////////////////////////////////////

		public static SocialIdeasReport MakeIdeasReport(GameCore core)
		{
			SocialIdeasReport r;
			r.ideas = core.GetTotalItems();
			r.medals = core.GetTotalMedals();
			r.hats = core.GetTotalHats();
			// Car level stays 0 here; only the car-upgrade handler fills it in.
			r.carLevel = 0;
			return r;
		}

		public void ReportIdeas(SocialIdeasReport report)
		{
			// Calls are dropped silently when no provider exists.
			if (this.provider != null)
			{
				this.provider.ReportIdeas(report);
			}
		}

		public void RequestFriends()
		{
			if (this.provider != null)
			{
				this.provider.RequestFriends();
			}
		}

		/////////////////////////////////////////////////////////////////////////

		protected override void DoAwake()
		{
			this.provider = new VKSocialProvider(this, _helper);
			if (this.provider != null)
			{
				this.provider.Initialize();
			}

			GlobalSingleton<GameCore>.current.CarUpgraded.AddListener(this.OnCarUpgraded);
		}

		void OnCarUpgraded(GameCore core)
		{
			SocialIdeasReport r = MakeIdeasReport(core);
			r.carLevel = core.carLevel;
			this.ReportIdeas(r);
		}

		/////////////////////////////////////////////////////////////////////////

		public class Behaviour : GlobalSingletonHelper<SocialManager, Behaviour>
		{
			private void OnApplicationPause(bool pause)
			{
				// Pause is ignored before the singleton exists or before the game core has loaded.
				if (_singleton != null && GlobalSingleton<GameCore>.current.isLoaded)
				{
					if (_singleton.provider != null)
					{
						_singleton.provider.OnApplicationPause(pause);
					}
				}
			}
		}
	}
}
