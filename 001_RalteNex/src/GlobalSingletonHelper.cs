using UnityEngine;

/// <summary>
/// Helper component of a <see cref="GlobalSingletonWithBehaviour{T,H}"/>. Destroying it tears the singleton
/// down.
/// </summary>
/// <typeparam name="T">Type of the singleton this helper serves</typeparam>
/// <typeparam name="H">Most derived type of this helper</typeparam>
public class GlobalSingletonHelper<T, H> : MonoBehaviour
	where T : GlobalSingletonWithBehaviour<T, H>, new()
	where H : GlobalSingletonHelper<T, H> {
	/// <summary>
	/// The singleton this helper serves; <c>null</c> once it is torn down.
	/// </summary>
	protected internal T _singleton;

	/// <summary>
	/// Called by Unity when the helper is destroyed.
	/// </summary>
	/// <remarks>If overriden in derived class, must call <c>base.OnDestroy()</c></remarks>
	protected void OnDestroy() {
		if (_singleton == null)
			return;
		var singleton = _singleton;
		_singleton = null;
		singleton.OnDestroy();
	}
}
