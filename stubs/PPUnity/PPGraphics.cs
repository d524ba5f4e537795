// Stand-in for the maker's PP sprite/UI renderer (a renderer, not rebuilt): the graphics core, its
// configuration (the game's own subclass is found and created by the core), and utilities.
using System;
using UnityEngine;

public class PPGraphicsConfiguration {
	Material _defaultMaterial;

	public virtual bool isRetina {
		get { return false; }
	}

	/// <summary>
	/// The material for texture bundles that name neither a material nor a shader: the sprite shader.
	/// </summary>
	public Material GetDefaultMaterial() {
		if (!_defaultMaterial) {
			_defaultMaterial = new Material(Shader.Find("RalteNex/Sprite"));
		}
		return _defaultMaterial;
	}
}

public class PPGraphicsCore : AutoSingletonBehaviour<PPGraphicsCore> {
	const string RetinaTag = "retina";

	PPGraphicsConfiguration _configuration;
	string[] _platformTags;

	/// <summary>
	/// The first concrete subclass of PPGraphicsConfiguration in the game's assembly, else the base.
	/// </summary>
	public PPGraphicsConfiguration configuration {
		get {
			if (_configuration == null) {
				foreach (var type in typeof(PPGraphicsConfiguration).Assembly.GetTypes()) {
					if (type.IsSubclassOf(typeof(PPGraphicsConfiguration)) && !type.IsAbstract) {
						_configuration = (PPGraphicsConfiguration)Activator.CreateInstance(type);
						break;
					}
				}
				if (_configuration == null) {
					_configuration = new PPGraphicsConfiguration();
				}
			}
			return _configuration;
		}
	}

	public bool isRetina {
		get { return configuration.isRetina; }
	}

	/// <summary>
	/// The tags that choose texture and animation variants: "retina" on a retina screen, else none.
	/// </summary>
	public string[] platformTags {
		get { return _platformTags ?? (_platformTags = isRetina ? new[] { RetinaTag } : new string[0]); }
	}

	/// <summary>
	/// No tags are the default tags, taken when no variant matches better.
	/// </summary>
	public static bool AreDefaultTags(string[] tags) {
		return tags == null || tags.Length == 0;
	}
}

public static class PPUtilities {
	public static float Mul01(float a, float b) {
		return a * b;
	}

	/// <summary>
	/// True while frames take more than 40 ms, at most 5 times per counter.
	/// </summary>
	public static bool WaitFps(ref int counter) {
		if (counter < 5 && Time.deltaTime > 0.04f) {
			++counter;
			return true;
		}
		return false;
	}
}
