// Stand-in for the maker's PP sprite/UI renderer (a renderer, not rebuilt): the buttons of its touch
// framework. No touch input reaches them here: they keep their Tap, which code or a test may call.
using System;
using UnityEngine;

public class PPButtonBase : MonoBehaviour {
	public Action<PPButtonBase> Tap;

	public bool IsEnabled { get; set; } = true;

	public bool fireAction {
		get { return false; }
	}

	/// <summary>
	/// The layer of the nearest TouchLayerArea up the hierarchy, else the ground layer.
	/// </summary>
	public PPTouchLayer TouchLayer {
		get {
			var area = TouchLayerArea.FindLayer(this);
			return area ? area.Layer : AutoSingletonBehaviour<PPTouchManager>.current.groundLayer;
		}
	}
}

public class PPSpriteButton : PPButtonBase {
	public string NormalState;
	public string HoverState;

	/// <summary>
	/// Shows the named sprite on the button's PPSprite; an empty name shows none.
	/// </summary>
	public void ChangeSprite(string name) {
		var sprite = GetComponent<PPSprite>();
		if (sprite) {
			sprite.Play(name);
		}
	}
}

public class PPButton : PPButtonBase {
	/// <summary>
	/// The hit rectangle in local units.
	/// </summary>
	public Rect TouchArea;
}
