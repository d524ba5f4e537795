// Stand-in for the maker's PP sprite/UI renderer (a renderer, not rebuilt): texture manager, materials
// and quad meshes. A texture named by a material counts as loaded at once (loading is never pending)
// and nothing is read from disk or drawn.
using System.Collections.Generic;
using UnityEngine;

public enum PPTextureStorage {
	FileSystem,
	StreamingAsset,
}

public interface IPPMaterialFactory {
	void FreeMaterial(PPMaterial material);
}

public class PPTextureManager : GlobalSingleton<PPTextureManager> {
	readonly HashSet<string> _textures = new HashSet<string>();
	readonly HashSet<string> _unloadRequired = new HashSet<string>();

	public bool isLoading {
		get { return false; }
	}

	public int loadedTextures {
		get { return _textures.Count; }
	}

	internal void LoadTexture(string path) {
		_textures.Add(path);
		_unloadRequired.Remove(path);
	}

	/// <summary>
	/// Textures load at once, never in a queued batch, so there is no batch to close.
	/// </summary>
	public void IncrementBatch() {
	}

	public void RequireTextureUnload(string path) {
		if (_textures.Contains(path)) {
			_unloadRequired.Add(path);
		}
	}

	public void UnloadUnusedTextures() {
		_textures.ExceptWith(_unloadRequired);
		_unloadRequired.Clear();
	}

	public void DumpTextures() {
		foreach (var path in _textures) {
			Debug.Log("texture " + path + (_unloadRequired.Contains(path) ? " (unload required)" : ""));
		}
	}
}

/// <summary>
/// A material shared through retain/release; the last release hands it back to the factory.
/// </summary>
public class PPMaterial {
	public static int loadedMaterials { get; private set; }

	readonly IPPMaterialFactory _factory;
	Material _material;
	int _refCount = 1;

	public PPMaterial(IPPMaterialFactory factory, Material material, string path, PPTextureStorage storage) {
		_factory = factory;
		_material = material;
		GlobalSingleton<PPTextureManager>.current.LoadTexture(path);
		loadedMaterials++;
	}

	public PPMaterial Retain() {
		_refCount++;
		return this;
	}

	public void Release() {
		if (--_refCount > 0) {
			return;
		}
		loadedMaterials--;
		if (_factory != null) {
			_factory.FreeMaterial(this);
		}
		if (_material) {
			Object.Destroy(_material);
		}
		_material = null;
	}
}

/// <summary>
/// A material of one owner, who releases it.
/// </summary>
public class PPInstanceMaterial {
	Material _material;

	public PPInstanceMaterial(Material material) {
		_material = material;
	}

	public void SetTexture(string property, string path, PPTextureStorage storage) {
		GlobalSingleton<PPTextureManager>.current.LoadTexture(path);
	}

	public void Release() {
		if (_material) {
			Object.Destroy(_material);
		}
		_material = null;
	}
}

public class PPQuadMesh {
	public static int loadedMeshes { get; internal set; }

	public Mesh Mesh { get; private set; }
	public Color32[] Colors { get; private set; }

	internal PPQuadMesh() {
		Mesh = new Mesh();
		Colors = new Color32[4];
	}

	/// <summary>
	/// Sets the quad's corners to area scaled by scale and moved by offset (the UV area is not kept).
	/// </summary>
	public void Adjust(Rect area, Vector2 scale, Vector2 offset, Rect uvArea) {
		float x0 = offset.x + scale.x * area.x, y0 = offset.y + scale.y * area.y;
		float x1 = x0 + scale.x * area.width, y1 = y0 + scale.y * area.height;
		Mesh.vertices = new Vector3[] { new Vector3(x0, y0, 0f), new Vector3(x0, y1, 0f), new Vector3(x1, y1, 0f), new Vector3(x1, y0, 0f) };
	}
}

public static class PPQuadMeshFactory {
	public static PPQuadMesh Acquire(Rect area, Vector2 scale, Vector2 offset, Rect uvArea, IPPOpaque owner) {
		var mesh = new PPQuadMesh();
		mesh.Adjust(area, scale, offset, uvArea);
		PPQuadMesh.loadedMeshes++;
		return mesh;
	}

	public static void Release(PPQuadMesh mesh) {
		PPQuadMesh.loadedMeshes--;
		Object.Destroy(mesh.Mesh);
	}
}
