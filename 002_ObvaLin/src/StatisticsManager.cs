/*
 * A global singleton that sends analytics events through the GameAnalytics SDK. On awake it
 * creates a child object that holds the SDK component. The Log methods turn milestones, hats,
 * pearl flows and purchases into design, resource and business events. Activate and Deactivate run
 * on awake, on destroy and on application pause.
 */
using GameAnalyticsSDK;
using UnityEngine;

namespace ObvaLin
{
	public sealed class StatisticsManager : GlobalSingletonBehaviour<StatisticsManager>
	{
		/////////////////////////////////////////////////////////////////////////
		#region Private Fields
		[System.NonSerialized]
		GameAnalyticsSDK.GameAnalytics _gameAnalytics;
		#endregion
		/////////////////////////////////////////////////////////////////////////

		protected override void DoAwake()
		{
			// The SDK component sits on its own child GameObject, so it is destroyed along with
			// this manager's hierarchy.
			_gameAnalytics = new GameObject("GameAnalytics", typeof(GameAnalyticsSDK.GameAnalytics)).GetComponent<GameAnalyticsSDK.GameAnalytics>();
			_gameAnalytics.transform.parent = this.transform;

			this.Activate();
		}

		protected override void DoDestroy()
		{
			this.Deactivate();
		}

		private void OnApplicationPause(bool pause)
		{
			if (pause)
			{
				this.Deactivate();
			}
			else
			{
				this.Activate();
			}
		}

		/////////////////////////////////////////////////////////////////////////
		#region Methods

		private void Activate()
		{
		}

		private void Deactivate()
		{
		}

		public void LogEvent(string name)
		{
			GameAnalytics.NewDesignEvent(name);
		}

		public void LogBuilding(int totalCount)
		{
			// Fires only at the exact totals 10, 15, 20 and 25. Any other total, such as 16, logs
			// nothing, so callers must report every new total.
			if (totalCount == 25)
			{
				this.LogEvent("built_25");
			}
			else if (totalCount == 20)
			{
				this.LogEvent("built_20");
			}
			else if (totalCount == 15)
			{
				this.LogEvent("built_15");
			}
			else if (totalCount == 10)
			{
				this.LogEvent("built_10");
			}
		}

		public void LogIdea(int totalCount)
		{
			// Same pattern for idea totals of exactly 1000, 2000, 5000 and 10000.
			if (totalCount == 10000)
			{
				this.LogEvent("idea_10000");
			}
			else if (totalCount == 5000)
			{
				this.LogEvent("idea_5000");
			}
			else if (totalCount == 2000)
			{
				this.LogEvent("idea_2000");
			}
			else if (totalCount == 1000)
			{
				this.LogEvent("idea_1000");
			}
		}

		public void LogPurchase(string type, string transactionId, string productId, string title, double price, string currency, byte[] receipt, string purchaseData, string purchaseSignature)
		{
			try
			{
				// Price is sent in hundredths, rounded. For example, 1.99 becomes 199. Any
				// exception from the SDK is swallowed so a purchase never fails because of
				// analytics.
				GameAnalytics.NewBusinessEventGooglePlay(currency, (int)System.Math.Round(price * 100.0), type, title, "unknown", purchaseData, purchaseSignature);
			}
			catch
			{
			}
		}

		public void LogHat(string id, int pearlsUsed)
		{
			// Always logs the hat pick. A second event, with the pearl count as its value, follows
			// only when pearls were spent.
			GameAnalytics.NewDesignEvent("hat:" + id);
			if (pearlsUsed <= 0)
			{
				return;
			}

			GameAnalytics.NewDesignEvent("hat_pearls:" + id, (float)pearlsUsed);
		}

		public void LogPearlsSpent(int amount, string type, string item)
		{
			// Pearl outflow uses the Sink flow type and LogPearlsGained uses Source, both under
			// the resource currency named pearl.
			GameAnalytics.NewResourceEvent(GA_Resource.GAResourceFlowType.GAResourceFlowTypeSink, "pearl", amount, type, item);
		}

		public void LogPearlsGained(int amount, string type, string item)
		{
			GameAnalytics.NewResourceEvent(GA_Resource.GAResourceFlowType.GAResourceFlowTypeSource, "pearl", amount, type, item);
		}

		private static void GetBase64(ref string base64, byte[] input)
		{
			// Converts only when base64 is still null and input has bytes, so an existing string
			// is never overwritten.
			if (base64 != null || input == null || input.Length == 0)
			{
				return;
			}
			
			base64 = System.Convert.ToBase64String(input);
		}

		#endregion
		/////////////////////////////////////////////////////////////////////////
	}
}
