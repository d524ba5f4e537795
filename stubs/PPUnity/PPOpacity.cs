// Stand-in for the maker's PP sprite/UI renderer (a renderer, not rebuilt): opacity control. A
// controller keeps its opacity, nests under a parent controller and tells each registered object its
// effective opacity (its own times its parent's) on every change and when it registers.
using System.Collections.Generic;
using UnityEngine;

public interface IPPOpacityControllable {
	void ControllerOpacityChanged(float value);
}

public interface IPPOpaque {
}

public class PPOpacityController : MonoBehaviour, IPPOpacityControllable {
	[SerializeField]
	float _opacity = 1f;
	[SerializeField]
	PPOpacityController _opacityController;

	float _parentOpacity = 1f;
	readonly List<IPPOpacityControllable> _controllables = new List<IPPOpacityControllable>();

	public float opacity {
		get { return _opacity; }
		set {
			value = Mathf.Clamp01(value);
			if (value == _opacity) {
				return;
			}
			_opacity = value;
			Notify();
		}
	}

	public PPOpacityController opacityController {
		get { return _opacityController; }
		set {
			if (_opacityController) {
				_opacityController.Unregister(this);
			}
			_opacityController = value;
			if (value) {
				value.Register(this);
			} else {
				_parentOpacity = 1f;
				Notify();
			}
		}
	}

	float effectiveOpacity {
		get { return PPUtilities.Mul01(_parentOpacity, _opacity); }
	}

	public void Register(IPPOpacityControllable controllable) {
		if (!_controllables.Contains(controllable)) {
			_controllables.Add(controllable);
		}
		controllable.ControllerOpacityChanged(effectiveOpacity);
	}

	public void Unregister(IPPOpacityControllable controllable) {
		_controllables.Remove(controllable);
	}

	void IPPOpacityControllable.ControllerOpacityChanged(float value) {
		_parentOpacity = value;
		Notify();
	}

	void Awake() {
		if (_opacityController) {
			_opacityController.Register(this);
		}
	}

	void OnDestroy() {
		if (_opacityController) {
			_opacityController.Unregister(this);
		}
	}

	/// <summary>
	/// Walks backwards, so an object that unregisters from its callback does not skip another.
	/// </summary>
	void Notify() {
		var value = effectiveOpacity;
		for (int i = _controllables.Count - 1; i >= 0; --i) {
			if (i < _controllables.Count) {
				_controllables[i].ControllerOpacityChanged(value);
			}
		}
	}
}
