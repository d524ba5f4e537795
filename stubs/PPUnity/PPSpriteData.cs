// Stand-in for the maker's PP sprite/UI renderer (a renderer, not rebuilt): sprite bundles, atlases and
// the animation, slot and event data that PPSpritePlayState reads. A bundle without atlases (the blank
// placeholder that Resources.Load gives) has no animation to find.
using System;
using UnityEngine;

public class PPSpriteBundle : ScriptableObject {
	public PPSpriteAtlas[] atlases;

	[NonSerialized]
	bool _preloadRequested;

	/// <summary>
	/// Loading is never pending here, so a preload only records the request.
	/// </summary>
	public void Preload() {
		_preloadRequested = true;
	}

	public void RequireUnload() {
		_preloadRequested = false;
	}

	public bool IsPreloadRequested() {
		return _preloadRequested;
	}

	public bool FindAnimation(string name, out PPSpriteAnimation animation) {
		if (atlases != null) {
			for (int i = 0; i < atlases.Length; ++i) {
				var names = atlases[i].animationNames;
				int index = names != null ? Array.IndexOf(names, name) : -1;
				if (index >= 0) {
					animation = new PPSpriteAnimation().Assign(atlases[i], atlases[i].animations, index);
					return true;
				}
			}
		}
		animation = null;
		return false;
	}
}

[Serializable]
public class PPSpriteAtlas {
	public PPTextureBundleBase textureBundle;
	public string[] animationNames;
	public PPSpriteAnimationInfo[] animations;
	public PPSpriteInfo[] sprites;
	public PPSpriteSlotData[] slotData;
	public float[] slotValuesFloat;

	public PPMaterial AcquireMaterial() {
		return textureBundle ? textureBundle.AcquireMaterial() : null;
	}
}

[Serializable]
public class PPSpriteAnimationInfo {
	public int startIndex;
	public int frameCount;
	public float fps;
	public bool loop;
	public int loopReturn;
	public PPSpriteAnimationEventInfo[] events;
	public PPSpriteAnimationSlotInfo[] slots;
}

/// <summary>
/// An animation event; nothing reads its contents.
/// </summary>
[Serializable]
public class PPSpriteAnimationEventInfo {
}

[Serializable]
public class PPSpriteAnimationSlotInfo {
	public string name;
	public int dataStart;
	public int floatStart;
}

/// <summary>
/// Per frame of a slot: which values follow in the atlas's slotValuesFloat.
/// </summary>
[Flags]
public enum PPSpriteSlotData : byte {
	Visible = 1,
	OffsetX = 2,
	OffsetY = 4,
	ScaleX = 8,
	ScaleY = 16,
	Rotation = 32,
}

/// <summary>
/// The values index PPSpritePlayState.AllowedInStatus: Normal 0, the start 1, the end 2.
/// </summary>
public enum PPSpriteSlotEventType {
	Normal = 0,
	Activate = 1,
	Deactivate = 2,
	Started = Activate,
}

public struct PPSpriteSlotEventData {
	public PPSpriteSlotEventType type;
	public bool visible;
	public float rotation;
	public Vector2 position;
	public Vector2 scale;
}

public delegate void PPSpriteSlotHandlerCallback(string name, PPSprite sprite, ref PPSpriteSlotEventData data);

public delegate void PPSpriteEventCallback(string name, PPSprite sprite);
