using UnityEngine;

/// <summary>
/// Base class for auto-loaded singleton instances based on <see cref="MonoBehaviour"/> that survive level loads.
/// </summary>
/// <typeparam name="T">Most derived type of this singleton instance</typeparam>
public class GlobalSingletonBehaviour<T> : AutoSingletonBehaviour<T> where T : GlobalSingletonBehaviour<T> {
	/// <summary>
	/// Creates the instance now if it does not exist yet.
	/// </summary>
	public static void Initialize() {
		var instance = current;
	}

	/// <summary>
	/// Registers as <see cref="AutoSingletonBehaviour{T}"/> does, and keeps the singleton's GameObject across
	/// level loads.
	/// </summary>
	/// <remarks>If overriden in derived class, must call <c>base.Awake()</c></remarks>
	protected new void Awake() {
		base.Awake();
		if (current == this)
			DontDestroyOnLoad(gameObject);
	}
}
