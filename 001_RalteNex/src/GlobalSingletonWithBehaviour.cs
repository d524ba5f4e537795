using UnityEngine;

/// <summary>
/// Plain-class singleton with a helper <see cref="MonoBehaviour"/> on its own GameObject, which survives level
/// loads. The helper runs coroutines, receives Unity messages and native callbacks for the singleton.
/// </summary>
/// <typeparam name="T">Most derived type of this singleton instance</typeparam>
/// <typeparam name="H">Type of the helper component</typeparam>
public class GlobalSingletonWithBehaviour<T, H> : GlobalSingleton<T>
	where T : GlobalSingletonWithBehaviour<T, H>, new()
	where H : GlobalSingletonHelper<T, H> {
	protected H _helper;

	internal override void Awake() {
		// The helper exists before DoAwake, so DoAwake can already start coroutines on it.
		var go = new GameObject(ResolveHelperName());
		Object.DontDestroyOnLoad(go);
		_helper = go.AddComponent<H>();
		_helper._singleton = (T)this;
		base.Awake();
	}

	/// <summary>
	/// Name of the helper's GameObject; native plugins send their messages to this name.
	/// </summary>
	protected virtual string ResolveHelperName() {
		return typeof(T).Name;
	}
}
