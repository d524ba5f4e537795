// Stand-in for the maker's PP sprite/UI renderer (a renderer, not rebuilt): its touch framework. The
// manager keeps the layers of the TouchLayerAreas ordered by z (lower z is in front); no touch input
// reaches it here, so the layers' touch collections stay empty.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

public enum PPTouchState {
	Began,
	Moved,
	Stationary,
	ReleasedInside,
	ReleasedOutside,
	Button,
}

public class PPTouchInfo : RalteNex.PooledObject<PPTouchInfo, Vector2> {
	public PPTouchState State { get; }
	public Vector2 Position { get; }
	public Vector2 Origin { get; }
	public bool IsExclusive { get; private set; }

	/// <summary>
	/// Claims the touch, so buttons under it no longer take it.
	/// </summary>
	public void UpgradeToExclusive() {
		IsExclusive = true;
	}
}

public class PPTouchLayer {
	public sealed class TouchesCollection : ReadOnlyCollection<PPTouchInfo> {
		internal TouchesCollection(IList<PPTouchInfo> touches) : base(touches) {}
	}

	internal readonly TouchLayerArea area;
	internal float z;

	internal PPTouchLayer(TouchLayerArea area) {
		this.area = area;
		Touches = new TouchesCollection(new List<PPTouchInfo>());
		IsEnabled = true;
	}

	public TouchesCollection Touches { get; private set; }
	public bool IsEnabled { get; set; }
}

public class PPTouchManager : AutoSingletonBehaviour<PPTouchManager> {
	PPTouchLayer _groundLayer;
	readonly List<PPTouchLayer> _layers = new List<PPTouchLayer>();

	/// <summary>
	/// The layer behind all areas, for touches that no area takes.
	/// </summary>
	public PPTouchLayer groundLayer {
		get { return _groundLayer ?? (_groundLayer = new PPTouchLayer(null)); }
	}

	/// <summary>
	/// The frontmost enabled full-screen layer, or null. Only full-screen areas are hit-tested: the
	/// stand-in keeps no screen mapping for the rectangle of a partial area.
	/// </summary>
	public PPTouchLayer GetLayer(Vector2 screenPos) {
		for (int i = 0; i < _layers.Count; ++i) {
			var layer = _layers[i];
			if (layer.IsEnabled && layer.area && layer.area.FullScreen) {
				return layer;
			}
		}
		return null;
	}

	/// <summary>
	/// Moves the layer to its place for z; among equal z the layer updated last is in front.
	/// </summary>
	public void UpdateLayer(PPTouchLayer layer, float z) {
		_layers.Remove(layer);
		layer.z = z;
		int i = 0;
		while (i < _layers.Count && _layers[i].z < z) {
			++i;
		}
		_layers.Insert(i, layer);
	}

	internal void RemoveLayer(PPTouchLayer layer) {
		_layers.Remove(layer);
	}
}

public class TouchLayerArea : MonoBehaviour {
	public bool FullScreen;
	public Rect TouchArea;

	PPTouchLayer _layer;
	PPTouchManager _manager;

	public PPTouchLayer Layer {
		get { return _layer ?? (_layer = new PPTouchLayer(this)); }
	}

	void Awake() {
		RefreshLayer();
	}

	void OnDestroy() {
		if (_manager) {
			_manager.RemoveLayer(Layer);
		}
	}

	/// <summary>
	/// Puts the layer in the manager's order for the area's current z.
	/// </summary>
	public void RefreshLayer() {
		_manager = AutoSingletonBehaviour<PPTouchManager>.current;
		_manager.UpdateLayer(Layer, transform.position.z);
	}

	/// <summary>
	/// The nearest TouchLayerArea on the component's object or its parents, or null.
	/// </summary>
	public static TouchLayerArea FindLayer(Component component) {
		for (var t = component.transform; t != null; t = t.parent) {
			var area = t.GetComponent<TouchLayerArea>();
			if (area) {
				return area;
			}
		}
		return null;
	}
}
