/*
 * Holds a speech bubble's prefab references; while isFixed is set, the ManBase position setters
 * leave the bubble in place.
 */
using UnityEngine;

namespace ObvaLin
{
	public class ManBubble : MonoBehaviour
	{
		public PPOpacityController opacityController;
		public Transform content;
		public PPTextMesh label;
        [System.NonSerialized] public bool isFixed;
	}
}
