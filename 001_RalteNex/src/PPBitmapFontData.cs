/*
 * Serialized bitmap font settings (data asset, textures, spacing, scale, platform tags) plus a
 * runtime-only parsed font and materials.
 */
using Cyotek.Drawing.BitmapFont;
using System;
using UnityEngine;

[Serializable]
public class PPBitmapFontData
{
	public TextAsset data;
	public Texture[] textures;
	public float xExtraSpace;
	public string[] platformTags;

	public float scale = 1f;

	[NonSerialized]
	internal BitmapFont font;
	[NonSerialized]
	internal Material[] materials;
}
