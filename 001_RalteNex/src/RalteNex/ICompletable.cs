namespace RalteNex {
	/// <summary>
	/// Result of an operation that may finish later; callers poll <see cref="IsCompleted"/>.
	/// </summary>
	public interface ICompletable {
		bool IsCompleted { get; }
		/// <summary>
		/// Whether the operation succeeded; meaningful once <see cref="IsCompleted"/> is true.
		/// </summary>
		bool IsSuccess { get; }
	}
}
