/*
 * Picks the texture entry whose platform tags best match the running platform, then either builds
 * a material on it or sets its texture on an instance material. The chosen entry is cached on
 * first use, and later calls reuse it. The material is cached too: the first acquisition creates
 * it, and later ones return Retain() on that same object until FreeMaterial drops it. Each entry's
 * flag decides whether its texture loads from streaming assets or the file system.
 */
using UnityEngine;
using System;

public class PPTextureBundle : PPTextureBundleBase
{
	public const string DefaultProperty = "_MainTex";

	public Shader shader;
	public Material baseMaterial;

	public PPTextureBundleItem[] textures;

	[NonSerialized]
	private PPMaterial _effectiveMaterial;
	[NonSerialized]
	private PPTextureBundleItem _item;

	public override PPMaterial AcquireMaterial()
	{
		if (_effectiveMaterial == null)
		{
			PPTextureBundleItem item = GetCurrentItem();
			if (item == null) { return null; }

			// The material comes from a copy of baseMaterial if set, otherwise a new material from
			// shader, otherwise a copy of the configured default material.
			_effectiveMaterial = new PPMaterial(this, baseMaterial ? new Material(baseMaterial) : (shader ? new Material(shader) : new Material(AutoSingletonBehaviour<PPGraphicsCore>.current.configuration.GetDefaultMaterial())), item.path, item.isStreamingAsset ? PPTextureStorage.StreamingAsset : PPTextureStorage.FileSystem);
			return _effectiveMaterial;
		}
		return _effectiveMaterial.Retain();
	}

	public override bool SetInstanceMaterialTextures(PPInstanceMaterial material)
	{
		return SetInstanceMaterialTexture(material, DefaultProperty);
	}

	public bool SetInstanceMaterialTexture(PPInstanceMaterial material, string property)
	{
		PPTextureBundleItem item = GetCurrentItem();
		if (item == null) { return false; }

		material.SetTexture(property, item.path, item.isStreamingAsset ? PPTextureStorage.StreamingAsset : PPTextureStorage.FileSystem);
		return true;
	}

	public void RequireUnload()
	{
		PPTextureBundleItem item = GetCurrentItem();
		if (item == null) { return; }

		GlobalSingleton<PPTextureManager>.current.RequireTextureUnload(item.path);
	}

	private PPTextureBundleItem GetCurrentItem()
	{
		if (_item == null)
		{
			_effectiveMaterial = null;

			string[] platformTags = AutoSingletonBehaviour<PPGraphicsCore>.current.platformTags;
			int bestMatch = -1;
			// With an empty textures array nothing is cached, so null is returned and the search
			// runs again on the next call.
			for (int i = 0; i < textures.Length; ++i)
			{
				var item = textures[i];
				int localMatch = 0;
				if (item.platformTags != null && item.platformTags.Length > 0)
				{
					for (int j = 0; j < platformTags.Length; ++j)
					{
						if (Array.IndexOf(item.platformTags, platformTags[j]) >= 0) { localMatch++; }
					}
				}
				// bestMatch starts at -1, so the first entry is always taken. An equal score
				// replaces the current pick only when AreDefaultTags accepts the entry's tags. For
				// example, with platform tags {a,b}, an entry tagged {a} scores 1 and one tagged
				// {a,b} scores 2, so the second is kept.
				if (localMatch > bestMatch || (localMatch == bestMatch && PPGraphicsCore.AreDefaultTags(item.platformTags)))
				{
					_item = item;
					bestMatch = localMatch;
				}
			}
		}
		return _item;
	}

	protected override void FreeMaterial(PPMaterial material)
	{
		// The reference comparison means only the cached material clears the cache.
		if ((object)_effectiveMaterial == (object)material) { _effectiveMaterial = null; }
	}
}
