namespace RalteNex.VK {
	/// <summary>
	/// Error codes of the VK API (positive) and of the VK SDK (negative); zero means no error.
	/// </summary>
	public enum VKErrorCode {
		None = 0,
		OK = None,
		Unknown = 1,
		UnknownError = Unknown,
		UserAuthorizationFailed = 5,
		AccessDenied = 15,
		Canceled = -102,
		ResponseParseError = -104
	}
}
