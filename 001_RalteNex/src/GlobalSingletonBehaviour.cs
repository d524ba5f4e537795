using UnityEngine;

/// <summary>
/// Base class for auto-loaded singleton instances based on <see cref="MonoBehaviour"/> that survive level loads.
/// </summary>
/// <typeparam name="T">Most derived type of this singleton instance</typeparam>
public class GlobalSingletonBehaviour<T> : MonoBehaviour where T : GlobalSingletonBehaviour<T> {
	static T _current;
	bool ownsObject;

	/// <summary>
	/// Instance of this singleton. Never <c>null</c>, recreated if singleton instance is destructed.
	/// </summary>
	public static T current {
		// A destroyed Unity object compares equal to null, so a destroyed instance triggers a
		// reload.
		get { return _current != null ? _current : Load(); }
	}

	/// <summary>
	/// Creates the instance now if it does not exist yet.
	/// </summary>
	public static void Initialize() {
		if (_current == null)
			Load();
	}

	static T Load() {
		// An instance already in the scene is reused before a new GameObject is created.
		var current = (T)FindObjectOfType(typeof(T));
		if (current == null) {
			var go = new GameObject();
			current = go.AddComponent<T>();
			current.gameObject.name = current.ResolveGameObjectName();
			// Records that this class created the GameObject, so a duplicate destroys its whole
			// object and not just the component.
			current.ownsObject = true;
		}
		// Awake is called directly so the instance registers now instead of waiting for Unity.
		current.Awake();
		return current;
	}

	protected bool awaken;

	/// <summary>
	/// Called by Unity when instance becomes alive. Marks current as instance as singleton instance, keeps its
	/// GameObject across level loads, or destructs it if another singleton instance already exists.
	/// </summary>
	/// <remarks>If overriden in derived class, must call <c>base.Awake()</c></remarks>
	protected void Awake() {
		// Guards against running twice when Load calls Awake and Unity calls it again.
		if (awaken)
			return;
		awaken = true;
		// A second instance removes itself and never calls DoAwake.
		if (_current != null && _current != this) {
			if (ownsObject)
				Destroy(gameObject);
			else
				Destroy(this);
			return;
		}
		_current = (T)this;
		DontDestroyOnLoad(gameObject);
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
	/// Called on <see cref="Awake"/> if the instance is marked as singleton instance.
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
