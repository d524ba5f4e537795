/*
 * Destroys its own GameObject as soon as it awakens.
 */
using UnityEngine;
namespace ObvaLin {
	public class DestroyOnAwake : MonoBehaviour
	{
		private void Awake() {
			Destroy(gameObject);
		}
	}
}
