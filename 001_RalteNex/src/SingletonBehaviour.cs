using UnityEngine;

/// <summary>
/// Base class for singleton instances placed in a scene. Nothing is created on demand: <see cref="current"/>
/// is <c>null</c> while the scene holds no instance.
/// </summary>
/// <typeparam name="T">Most derived type of this singleton instance</typeparam>
public class SingletonBehaviour<T> : MonoBehaviour where T : SingletonBehaviour<T> {
	static T _current;

	/// <summary>
	/// Instance of this singleton, or <c>null</c> when none is alive.
	/// </summary>
	public static T current {
		get { return _current; }
	}

	/// <summary>
	/// Called by Unity when instance becomes alive. Marks it as singleton instance and calls <see cref="DoAwake"/>.
	/// </summary>
	/// <remarks>If overriden in derived class, must call <c>base.Awake()</c></remarks>
	protected void Awake() {
		_current = (T)this;
		DoAwake();
	}
	/// <summary>
	/// Called by Unity when instance dispatches. Unmarks current as singleton instance and calls <see cref="DoDestroy"/>.
	/// </summary>
	/// <remarks>If overriden in derived class, must call <c>base.OnDestroy()</c></remarks>
	protected void OnDestroy() {
		// Only the registered instance clears the slot and runs DoDestroy.
		if (_current != this)
			return;
		_current = null;
		DoDestroy();
	}

	/// <summary>
	/// Called on <see cref="Awake"/>.
	/// </summary>
	protected virtual void DoAwake() {}
	/// <summary>
	/// Called on <see cref="OnDestroy"/> if the instance is the singleton instance.
	/// </summary>
	protected virtual void DoDestroy() {}
}
