// Stand-in for the Heyzap ads SDK (a host library, not rebuilt): the rewarded video ad. Plain: no ad
// network is reached, so a fetch finds no ad, none is ever available and a show fails.
using System;

namespace Heyzap
{
    public static class HZIncentivizedAd
    {
        const string Tag = "default";

        static Action<string, string> displayListener;

        /// <summary>
        /// The listener is given the ad state and the ad tag; here the only state is "failed".
        /// </summary>
        public static void SetDisplayListener(Action<string, string> listener)
        {
            displayListener = listener;
        }

        /// <summary>
        /// No ad network is reached, so no ad is fetched.
        /// </summary>
        public static void Fetch()
        {
        }

        public static bool IsAvailable()
        {
            return false;
        }

        /// <summary>
        /// There is no fetched ad to show, so the show fails.
        /// </summary>
        public static void Show()
        {
            if (displayListener != null)
                displayListener("failed", Tag);
        }
    }
}
