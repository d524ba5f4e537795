using UnityEngine;

/// <summary>
/// Base class for singleton instances based on <see cref="MonoBehaviour"/> that are created on demand by
/// <see cref="Initialize"/> and live until the level is unloaded.
/// </summary>
/// <typeparam name="T">Most derived type of this singleton instance</typeparam>
public class Singleton<T> : SingletonBehaviour<T> where T : Singleton<T> {
	/// <summary>
	/// Creates the instance if none is alive. A destroyed instance compares equal to null, so it is
	/// created again after a level load.
	/// </summary>
	public static void Initialize() {
		if (current != null)
			return;
		var go = new GameObject();
		go.name = go.AddComponent<T>().ResolveGameObjectName();
	}

	protected virtual string ResolveGameObjectName() {
		return typeof(T).Name;
	}
}
