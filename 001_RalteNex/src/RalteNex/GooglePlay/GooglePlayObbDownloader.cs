/*
 * Drives expansion-file downloading through a Java downloader object created when the singleton
 * wakes. Check, Download and Restart forward to that object, and app pause and resume disconnect
 * and reconnect it. Two native callback methods turn its reports into the StateChanged and
 * Progress events. As an AutoSingletonBehaviour, current creates the component when none exists.
 */
using System;

using UnityEngine;

namespace RalteNex.GooglePlay {
    public class GooglePlayObbDownloader : AutoSingletonBehaviour<GooglePlayObbDownloader> {
        AndroidJavaObject _downloader;

        public event EventHandler<GooglePlayObbDownloaderStateChangedEventArgs> StateChanged;
        public event EventHandler<GooglePlayObbDownloaderProgressEventArgs> Progress;

        protected override void DoAwake() {
            _downloader = new AndroidJavaObject("com.belsafen.tech.googleplay.ObbDownloader");
        }

        protected override void DoDestroy() {
            if (_downloader != null) {
                _downloader.Dispose();
                _downloader = null;
            }
            // Subscribers are dropped so the destroyed instance holds no references to them.
            StateChanged = null;
            Progress = null;
        }

        #region Public Methods

        public bool Check() {
            return _downloader.Call<bool>("check");
        }

        public void Download() {
            _downloader.Call("download");
        }

        public void Restart() {
            _downloader.Call("restart");
        }
        
        #endregion

        protected override string ResolveGameObjectName() {
            return "PPGooglePlayObbDownloader";
        }

        void OnApplicationPause(bool pause) {
            // A pause disconnects the downloader and a resume reconnects it.
            _downloader.Call(pause ? "disconnect" : "connect");
        }

        #region Callbacks

        /// <summary>
        /// The state arrives as decimal text and is cast to the enum. Int32.Parse throws
        /// FormatException on non-numeric text, and no parsing happens when nobody has subscribed.
        /// </summary>
        void _PPGooglePlay_Callback_DownloadStateChanged(string newState) {
            if (StateChanged != null)
                StateChanged(this, new GooglePlayObbDownloaderStateChangedEventArgs((GooglePlayObbDownloaderState)Int32.Parse(newState)));
        }

        void _PPGooglePlay_Callback_DownloadProgress(string notificationId) {
            // The Java data is disposed after the handlers return, which is why the progress args
            // copy every value in their constructor.
            using (var data = UnityPluginManager.Android.RecoverData(notificationId)) {
                if (Progress != null)
                    Progress(this, new GooglePlayObbDownloaderProgressEventArgs(data));
            }
        }

        #endregion
    }

    public class GooglePlayObbDownloaderStateChangedEventArgs : EventArgs {
        public GooglePlayObbDownloaderStateChangedEventArgs(GooglePlayObbDownloaderState state) {
            this.state = state;
        }

        public GooglePlayObbDownloaderState state { get; private set; }
    }

    public class GooglePlayObbDownloaderProgressEventArgs : EventArgs {
        public GooglePlayObbDownloaderProgressEventArgs(AndroidJavaObject data) {
            overallTotal = data.Get<long>("mOverallTotal");
            overallProgress = data.Get<long>("mOverallProgress");
            // mTimeRemaining is read as milliseconds, e.g. 90000 becomes 1 minute 30 seconds.
            timeRemaining = TimeSpan.FromMilliseconds(data.Get<long>("mTimeRemaining"));
            currentSpeed = data.Get<float>("mCurrentSpeed");
        }

        public long overallTotal { get; private set; }
        public long overallProgress { get; private set; }
        public TimeSpan timeRemaining { get; private set; }
        public float currentSpeed { get; private set; }
    }
}
