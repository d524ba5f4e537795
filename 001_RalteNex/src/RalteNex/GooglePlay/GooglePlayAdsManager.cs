using UnityEngine;

namespace RalteNex.GooglePlay {
    /// <summary>
    /// Every call is a static call on the Java class; nothing here is per-instance state.
    /// </summary>
    public sealed class GooglePlayAdsManager : Singleton<GooglePlayAdsManager> {
        AndroidJavaClass _plugin;

        #region Public Properties

        /// <summary>
        /// Gets a value indicating whether an interstitial ad has been loaded.
        /// </summary>
        /// <value><c>true</c> if interstitial ad loaded; otherwise, <c>false</c>.</value>
        public bool isInterstitialLoaded {
            get { return _plugin.CallStatic<bool>("isInterstitialLoaded"); }
        }

        #endregion

        #region Singleton overrides

        protected override void DoAwake() {
            _plugin = new AndroidJavaClass("com.belsafen.tech.googleplay.GooglePlayAds");
        }

        protected override void DoDestroy() {
            _plugin.Dispose();
            _plugin = null;
        }

        protected override string ResolveGameObjectName() {
            return "PPGooglePlayAdsManager";
        }

        #endregion

        #region Public Methods
        
        /// <summary>
        /// Configures Google Play Ads with an interstitial ad
        /// </summary>
        /// <param name="adUnitId">Ad unit identifier.</param>
        public void Configure(string adUnitId) {
            // Sets a static Java field, so it must run before the plugin reads the ad unit id.
            _plugin.SetStatic<string>("AD_UNIT_ID", adUnitId);
        }

        /// <summary>
        /// Adds a device test identifier. Requires initialization.
        /// </summary>
        /// <param name="deviceId">Device identifier.</param>
        public void AddTestDevice(string deviceId) {
            _plugin.CallStatic("addTestDevice", deviceId);
        }

        /// <summary>
        /// Preloads the interstitial ad. Requires initialization.
        /// </summary>
        public void PreloadInterstitial() {
            _plugin.CallStatic("preloadInterstitial");
        }

        /// <summary>
        /// Shows the interstitial ad. Requires initialization.
        /// </summary>
        public void ShowInterstitial(bool onlyOnce) {
            // The flag is passed to the Java side unchanged.
            _plugin.CallStatic("showInterstitial", onlyOnce);
        }

        /// <summary>
        /// Configures Google Play Ads with a banner ad
        /// </summary>
        /// <param name="adUnitId">Ad unit identifier.</param>
        /// <param name="bottom">If set to <c>true</c> banner is placed to the bottom of the screen, otherwise it will be placed at the top.</param>
        public void CreateAd(string adUnitId, bool bottom) {
            // The banner gets its ad unit id here, separately from the one given to Configure.
            _plugin.CallStatic("createAd", adUnitId, bottom);
        }

        public void ShowAd() {
            _plugin.CallStatic("showAd");
        }

        public void HideAd() {
            _plugin.CallStatic("hideAd");
        }

        public void DestroyAd() {
            _plugin.CallStatic("destroyAd");
        }

        #endregion
    }
}
