// Stand-in for the maker's PP sprite/UI renderer (a renderer, not rebuilt): the buttons of its touch
// framework. No touch input reaches them here; RaiseTap does what a tap released on the button does,
// so code or a test can tap a button: Tap is called and fireAction reads true until the frame ends.
using System;
using UnityEngine;

public class PPButtonBase : MonoBehaviour {
	public Action<PPButtonBase> Tap;

	bool _fireAction;

	public bool IsEnabled { get; set; } = true;

	public bool fireAction {
		get { return _fireAction; }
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

	/// <summary>
	/// A disabled button (IsEnabled, enabled, an inactive object or a disabled layer) ignores the tap.
	/// </summary>
	public void RaiseTap() {
		if (!IsEnabled || !enabled || !gameObject.activeInHierarchy || !TouchLayer.IsEnabled) {
			return;
		}
		_fireAction = true;
		if (Tap != null) {
			Tap(this);
		}
	}

	void LateUpdate() {
		_fireAction = false;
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
