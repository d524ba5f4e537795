using UnityEngine;

/// <summary>
/// Base class for singleton instances based on <see cref="MonoBehaviour"/> that are created on demand by
/// <see cref="Initialize"/> and live until the level is unloaded.
/// </summary>
/// <typeparam name="T">Most derived type of this singleton instance</typeparam>
public class Singleton<T> : MonoBehaviour where T : Singleton<T> {
	static T _current;

	/// <summary>
	/// Creates the instance if none is alive. A destroyed instance compares equal to null, so it is
	/// created again after a level load.
	/// </summary>
	public static void Initialize() {
		if (_current != null)
			return;
		var go = new GameObject();
		var current = go.AddComponent<T>();
		go.name = current.ResolveGameObjectName();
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

	protected virtual string ResolveGameObjectName() {
		return typeof(T).Name;
	}
}
