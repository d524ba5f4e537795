// Stand-in for the Heyzap ads SDK (a host library, not rebuilt): the rewarded video ad. Plain: a
// fetch makes an ad available at once, and showing it plays nothing but reports to the display
// listener as a video watched to the end.
using System;

namespace Heyzap
{
    public static class HZIncentivizedAd
    {
        const string Tag = "default";

        static bool available;
        static Action<string, string> displayListener;

        /// <summary>
        /// The listener is given the ad state ("available", "show", "hide",
        /// "incentivized_result_complete", "failed") and the ad tag.
        /// </summary>
        public static void SetDisplayListener(Action<string, string> listener)
        {
            displayListener = listener;
        }

        public static void Fetch()
        {
            if (available)
                return;

            available = true;
            Report("available");
        }

        public static bool IsAvailable()
        {
            return available;
        }

        /// <summary>
        /// Uses up the fetched ad; without one, the show fails.
        /// </summary>
        public static void Show()
        {
            if (!available) {
                Report("failed");
                return;
            }

            available = false;
            Report("show");
            Report("hide");
            Report("incentivized_result_complete");
        }

        static void Report(string adState)
        {
            if (displayListener != null)
                displayListener(adState, Tag);
        }
    }
}
