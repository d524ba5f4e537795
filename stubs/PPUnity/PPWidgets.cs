// Stand-in for the maker's PP sprite/UI renderer (a renderer, not rebuilt): text, cropped sprites,
// backgrounds and layout. Each keeps what is assigned and draws nothing; text meshes carry a renderer
// because callers read its bounds.
using UnityEngine;

public class PPTextMesh : MonoBehaviour {
	public string text;
	public Color color = new Color(1f, 1f, 1f, 1f);

	[SerializeField]
	float _opacity = 1f;

	public float opacity {
		get { return _opacity; }
		set { _opacity = Mathf.Clamp01(value); }
	}

	void Awake() {
		PPUnity.PPComponents.RequireRenderer(this);
	}
}

/// <summary>
/// A sprite cut by crop (pixels off each edge); its size is the sprite's area, read in Start.
/// </summary>
public class PPCroppedSprite : MonoBehaviour {
	public PPSpriteBundle spriteBundle;
	public string sprite;
	public RectOffset crop = new RectOffset(0, 0, 0, 0);

	[SerializeField]
	float _opacity = 1f;
	Rect _area;

	public float opacity {
		get { return _opacity; }
		set { _opacity = Mathf.Clamp01(value); }
	}

	public float width {
		get { return _area.width; }
	}

	public float height {
		get { return _area.height; }
	}

	public void Start() {
		_area = GetSpriteArea();
	}

	public Rect GetSpriteArea() {
		PPSpriteAnimation animation;
		if (spriteBundle && spriteBundle.FindAnimation(sprite, out animation)) {
			return animation.atlas.sprites[animation.startIndex].spriteArea;
		}
		return new Rect();
	}

	/// <summary>
	/// Would rebuild the quad for the current crop; nothing is drawn here.
	/// </summary>
	public void UpdateCrop() {
	}
}

public class PPBackgroundArea : MonoBehaviour {
	public PPTextureBundle textureBundle;
	public Vector2 size;
	public Vector2 backgroundSize;
	public Rect uvArea;

	[SerializeField]
	float _opacity = 1f;
	PPInstanceMaterial _material;

	public float opacity {
		get { return _opacity; }
		set { _opacity = Mathf.Clamp01(value); }
	}

	/// <summary>
	/// Shows the given material instead of the texture bundle's; the caller keeps and releases it.
	/// </summary>
	public void SetMaterial(PPInstanceMaterial material) {
		_material = material;
	}

	public void RequireUnload() {
		if (textureBundle) {
			textureBundle.RequireUnload();
		}
	}
}

public class PPBackground : MonoBehaviour {
	public Vector2 size;
}

/// <summary>
/// Lays out its children in a row; the stand-in draws nothing, so it keeps the spaces it was last
/// given and hands them back as the snapshot.
/// </summary>
public class PPHorizontalLayout : MonoBehaviour {
	float[] _spaces;

	public float[] Snapshot() {
		return _spaces;
	}

	public void LayoutCenter(params float[] spaces) {
		_spaces = spaces;
	}
}
