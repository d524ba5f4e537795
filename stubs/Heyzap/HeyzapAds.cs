// Stand-in for the Heyzap ads SDK (a host library, not rebuilt): starting the SDK and its
// mediation test suite. Plain: no ad network is reached and nothing is drawn.
using UnityEngine;

namespace Heyzap
{
    public static class HeyzapAds
    {
        public const int FLAG_NO_OPTIONS = 0;

        /// <summary>
        /// There is no ad network to start.
        /// </summary>
        public static void Start(string publisherId, int options)
        {
        }

        /// <summary>
        /// The suite is a screen of the SDK; the stand-in has none, so it only says so in the log.
        /// </summary>
        public static void ShowMediationTestSuite()
        {
            Debug.Log("Heyzap: mediation test suite (not shown by the stand-in)");
        }
    }
}
