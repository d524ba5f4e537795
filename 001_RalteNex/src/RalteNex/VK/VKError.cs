namespace RalteNex.VK {
	/// <summary>
	/// An error reported by the VK SDK or API.
	/// </summary>
	public struct VKError {
		public VKErrorCode Code;
		public string Message;
		public string Reason;
	}
}
