/*
 * Checks the app's license through a static Java licensing class. Configure writes the public key
 * and salt into that class. CheckLicense starts a check and stores its callback under the returned
 * id. The native callback then uses that id to fetch both the result and the callback, updates the
 * last known status and reports it.
 */
using System;

using UnityEngine;

namespace RalteNex.GooglePlay {
    public sealed class GooglePlayLicensingManager : GlobalSingletonBehaviour<GooglePlayLicensingManager> {
        AndroidJavaClass _plugin;
        /// <summary>
        /// Starts true, so isLicensed reads true until a check says otherwise.
        /// </summary>
        bool _lastLicenseCheck = true;

        #region Public Properties

        /// <summary>
        /// Gets a value indicating whether the application is licensed.
        /// </summary>
        /// <value><c>true</c> if application is licensed; otherwise, <c>false</c>.</value>
        public bool isLicensed {
            get {
                // Where Unity can tell that the build is not genuine, that result overrides any
                // license check.
                if (Application.genuineCheckAvailable && Application.genuine == false)
                    return false;
                return _lastLicenseCheck;
            }
        }

        #endregion

        #region Singleton overrides

        protected override void DoAwake() {
            _plugin = new AndroidJavaClass("com.belsafen.tech.googleplay.GooglePlayLicensing");
        }

        protected override void DoDestroy() {
            _plugin.Dispose();
            _plugin = null;
        }

        protected override string ResolveGameObjectName() {
            return "PPGooglePlayLicensingManager";
        }

        #endregion

        #region Public Methods

        public void Configure(string base64Lvl, byte[] salt) {
            _plugin.SetStatic<string>("BASE64_PUBLIC_KEY", base64Lvl);
            _plugin.SetStatic<byte[]>("SALT", salt);
        }

        public void CheckLicense(Action<bool> callback) {
            UnityPluginManager.StoreCallback(_plugin.CallStatic<string>("checkLicense"), callback);
        }

        void _PPGooglePlay_Callback_LicensingCheck(string notificationId) {
            Action<bool> callback = UnityPluginManager.ExtractCallback<Action<bool>>(notificationId);
            using (var result = _plugin.CallStatic<AndroidJavaObject>("getCheckLicenseResult", notificationId)) {
                var status = result.Get<int>("status");

                // A status of 0 keeps the previous answer, any positive status means licensed, and
                // any negative one means not licensed. E.g. -1 gives false, and a later 0 still
                // gives false.
                if (status != 0)
                    _lastLicenseCheck = status > 0;

                // The callback gets the stored value, so for status 0 it receives the earlier
                // result.
                if (callback != null)
                    callback(_lastLicenseCheck);
            }
        }

        #endregion
    }
}
