/// <summary>
/// Base class for lazily created singleton instances of plain classes (not <see cref="UnityEngine.MonoBehaviour"/>).
/// </summary>
/// <typeparam name="T">Most derived type of this singleton instance</typeparam>
public class GlobalSingleton<T> where T : GlobalSingleton<T>, new() {
	static T _current;

	/// <summary>
	/// Instance of this singleton. Never <c>null</c>, created on first access.
	/// </summary>
	public static T current {
		get { return _current ?? Load(); }
	}

	/// <summary>
	/// Creates the instance now if it does not exist yet.
	/// </summary>
	public static void Initialize() {
		if (_current == null)
			Load();
	}

	static T Load() {
		// Registered before Awake so that code reached from DoAwake sees this instance instead of
		// creating a second one.
		_current = new T();
		_current.Awake();
		return _current;
	}

	internal virtual void Awake() {
		DoAwake();
	}

	/// <summary>
	/// Unmarks this instance as singleton instance and calls <see cref="DoDestroy"/>; the next access
	/// of <see cref="current"/> creates a new one.
	/// </summary>
	internal void OnDestroy() {
		if (_current != this)
			return;
		_current = null;
		DoDestroy();
	}

	/// <summary>
	/// Called once when the instance is created.
	/// </summary>
	protected virtual void DoAwake() {}
	/// <summary>
	/// Called when the instance is torn down.
	/// </summary>
	protected virtual void DoDestroy() {}
}
