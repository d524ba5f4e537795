// Stand-in for the GameAnalytics SDK (a host library, not rebuilt): the GameAnalytics component and
// its events. Plain: nothing is sent; each event is written to the log.
using System.Globalization;
using UnityEngine;

namespace GameAnalyticsSDK
{
    public class GameAnalytics : MonoBehaviour
    {
        public static void NewDesignEvent(string eventName)
        {
            Debug.Log("GameAnalytics design event: " + eventName);
        }

        public static void NewDesignEvent(string eventName, float eventValue)
        {
            Debug.Log("GameAnalytics design event: " + eventName + " = " + eventValue.ToString(CultureInfo.InvariantCulture));
        }

        public static void NewResourceEvent(GA_Resource.GAResourceFlowType flowType, string currency, int amount, string itemType, string itemId)
        {
            Debug.Log(string.Format("GameAnalytics resource event: {0} {1} {2}, {3}:{4}", flowType, amount, currency, itemType, itemId));
        }

        /// <summary>
        /// The receipt and its signature are not written out, only whether they were given.
        /// </summary>
        public static void NewBusinessEventGooglePlay(string currency, int amount, string itemType, string itemId, string cartType, string receipt, string signature)
        {
            Debug.Log(string.Format("GameAnalytics business event: {0} {1}, {2}:{3}, cart {4}, receipt {5}, signature {6}",
                amount, currency, itemType, itemId, cartType,
                string.IsNullOrEmpty(receipt) ? "none" : "given", string.IsNullOrEmpty(signature) ? "none" : "given"));
        }
    }
}
