// Stand-in for the GameAnalytics SDK (a host library, not rebuilt): the resource event types.
namespace GameAnalyticsSDK
{
    public static class GA_Resource
    {
        /// <summary>
        /// Whether a resource event gains the player the resource (source) or spends it (sink).
        /// </summary>
        public enum GAResourceFlowType
        {
            GAResourceFlowTypeSource,
            GAResourceFlowTypeSink
        }
    }
}
