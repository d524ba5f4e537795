// Stand-in for the maker's PP sprite/UI renderer (a renderer, not rebuilt): the PPUnity namespace, with
// the helper that gives its drawn components the renderer whose bounds callers read.
using UnityEngine;

namespace PPUnity {
	internal static class PPComponents {
		/// <summary>
		/// Adds a MeshRenderer unless the object has a renderer already.
		/// </summary>
		internal static void RequireRenderer(Component component) {
			if (!component.GetComponent<Renderer>()) {
				component.gameObject.AddComponent<MeshRenderer>();
			}
		}
	}
}
