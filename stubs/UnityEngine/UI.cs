// Stand-in for the Unity engine (a host program, not rebuilt): the few UGUI, event system, UnityEvent and Unity
// Ads types the scripts use. Nothing is drawn and no pointer hits a graphic.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public class UIBehaviour : MonoBehaviour
	{
	}

	public class PointerEventData
	{
		public Vector2 position { get; }
	}

	public struct RaycastResult
	{
	}
}

namespace UnityEngine.UI
{
	using UnityEngine.EventSystems;

	public abstract class Graphic : UIBehaviour
	{
		public Color color { get; set; } = Color.white;
	}

	public class Image : Graphic
	{
	}

	public class Text : Graphic
	{
		public string text { get; set; } = "";
	}

	public class Selectable : UIBehaviour
	{
		/// <summary>The Image the selectable tints: the one on its own object.</summary>
		public Image image { get { return GetComponent<Image>(); } }
	}

	public class Button : Selectable
	{
	}

	public class InputField : Selectable
	{
		public string text { get; set; } = "";
		public Graphic placeholder { get; }
	}

	public class GraphicRaycaster : UIBehaviour
	{
		/// <summary>Nothing is drawn, so no graphic is hit.</summary>
		public virtual void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
		{
		}
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEvent<T0>
	{
		UnityAction<T0> _listeners;

		public void AddListener(UnityAction<T0> call) { _listeners += call; }

		public void Invoke(T0 arg0) { _listeners?.Invoke(arg0); }
	}
}

namespace UnityEngine.Advertisements
{
	public class ShowOptions
	{
	}
}
