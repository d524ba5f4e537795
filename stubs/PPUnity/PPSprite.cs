// Stand-in for the maker's PP sprite/UI renderer (a renderer, not rebuilt): the sprite component.
// It keeps what is assigned (bundle, sprite name, scale, opacity, speed), draws nothing and plays no
// frames, so the cookie of a played animation is finished at once.
using UnityEngine;

public class PPSprite : MonoBehaviour {
	public PPSpriteBundle spriteBundle;
	public string startSprite;
	public Vector2 startScale = Vector2.one;
	public float startOpacity = 1f;
	public Vector2 offset;
	public PPOpacityController opacityController;

	PPSpritePlayState _state;
	string _sprite;
	Vector2 _scale;
	float _opacity;
	bool _started;

	public float opacity {
		get { Begin(); return _opacity; }
		set { Begin(); _opacity = Mathf.Clamp01(value); }
	}

	public Vector2 scale {
		get { Begin(); return _scale; }
		set { Begin(); _scale = value; }
	}

	void Awake() {
		PPUnity.PPComponents.RequireRenderer(this);
	}

	void Start() {
		Begin();
	}

	void OnDestroy() {
		_state.Cleanup();
	}

	/// <summary>
	/// The start values are taken on first use, not in Awake, because callers set them right after
	/// AddComponent; a value assigned before Start is then not overwritten by Start.
	/// </summary>
	void Begin() {
		if (_started) {
			return;
		}
		_started = true;
		_state.Initialize();
		_scale = startScale;
		_opacity = Mathf.Clamp01(startOpacity);
		if (!string.IsNullOrEmpty(startSprite)) {
			Play(startSprite);
		}
	}

	/// <summary>
	/// Ends the animation played before (its cookie becomes finished) and looks the new one up in the
	/// bundle; an empty name clears the sprite.
	/// </summary>
	public void Play(string name) {
		Begin();
		_state.Cleanup();
		_sprite = name;
		PPSpriteAnimation animation;
		if (!string.IsNullOrEmpty(name) && spriteBundle && spriteBundle.FindAnimation(name, out animation)) {
			_state.Animation = animation;
			_state.Bundle = spriteBundle;
			_state.IsReady = true;
		}
	}

	public void ChangeBundle(PPSpriteBundle bundle) {
		spriteBundle = bundle;
		Play(_sprite);
	}

	public void Apply() {
		Begin();
		_state.RefreshSlots(this);
	}

	public void Preload() {
		if (spriteBundle) {
			spriteBundle.Preload();
		}
	}

	public void Speed(float speed) {
		Begin();
		_state.PlaySpeed = speed;
	}

	public Rect GetSpriteArea() {
		var animation = _state.Animation;
		return animation != null ? animation.atlas.sprites[animation.startIndex + _state.CurrentFrame].spriteArea : new Rect();
	}

	public PPSpriteAnimationCookie GetCookie() {
		Begin();
		return _state.GetCookie();
	}

	public void SlotHandler(string name, PPSpriteSlotHandlerCallback callback) {
		Begin();
		_state.AddSlotHandler(name, callback, this, _state.IsReady);
	}
}
