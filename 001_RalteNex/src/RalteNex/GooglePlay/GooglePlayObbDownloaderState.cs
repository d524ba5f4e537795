namespace RalteNex.GooglePlay {
	/// <summary>
	/// States of the Java expansion-file downloader, with the numbers it sends.
	/// </summary>
	public enum GooglePlayObbDownloaderState {
		Idle = 1,
		FetchingUrl = 2,
		Connecting = 3,
		Downloading = 4,
		Completed = 5,
		PausedNetworkUnavailable = 6,
		PausedByRequest = 7,
		PausedWifiDisabledNeedCellularPermission = 8,
		PausedNeedCellularPermission = 9,
		PausedWifiDisabled = 10,
		PausedNeedWifi = 11,
		PausedRoaming = 12,
		PausedNetworkSetupFailure = 13,
		PausedSdCardUnavailable = 14,
		FailedUnlicensed = 15,
		FailedFetchingUrl = 16,
		FailedSdCardFull = 17,
		FailedCanceled = 18,
		Failed = 19
	}
}
