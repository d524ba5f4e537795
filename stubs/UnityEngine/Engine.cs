// Stand-in for the Unity engine (a host program, not rebuilt): Time, Debug, Screen, Input, Application (levels,
// data path), PlayerPrefs (kept in a file), Resources (no prefabs; blank art) and the script attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public sealed class Time
	{
		/// <summary>Set by EngineHost.RunFrame.</summary>
		public static float deltaTime { get; internal set; } = 1f / 30f;
	}

	public sealed class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
	}

	public sealed class Screen
	{
		// A portrait phone screen.
		public static int width { get { return 1080; } }
		public static int height { get { return 1920; } }
		public static bool fullScreen { get; set; } = true;
	}

	public enum KeyCode
	{
		B = 98,
		N = 110,
		PageUp = 280,
		PageDown = 281,
	}

	/// <summary>No keyboard here: no key is ever pressed.</summary>
	public sealed class Input
	{
		public static bool GetKeyDown(KeyCode key) { return false; }
		public static bool GetKeyUp(KeyCode key) { return false; }
	}

	// The languages the game names (its strings table is English); Unity's numbers.
	public enum SystemLanguage
	{
		English = 10,
		Russian = 30,
	}

	public sealed class Application
	{
		// The build order of the game's scenes.
		static readonly string[] Levels = { "loader", "main_vertical", "mini_game_vertical", "change_slot", "reset" };
		internal static int _loadedLevel;

		public static string persistentDataPath
		{
			get { return Directory.CreateDirectory(Path.Combine(EngineHost.DataFolder, "persistent")).FullName; }
		}

		public static int loadedLevel { get { return _loadedLevel; } }
		public static string loadedLevelName { get { return Levels[_loadedLevel]; } }

		// The genuine check runs, and this build is not one Unity vouches for (the licence stand-in refuses too).
		public static bool genuineCheckAvailable { get { return true; } }
		public static bool genuine { get { return false; } }

		/// <summary>Loads at the end of the current frame (at once outside a frame).</summary>
		public static void LoadLevel(int index)
		{
			if (index < 0 || index >= Levels.Length)
				Debug.LogError("Level '" + index + "' couldn't be loaded because it has not been added to the build settings.");
			else
				EngineHost.RequestLevel(index);
		}

		public static void LoadLevel(string name)
		{
			int index = Array.IndexOf(Levels, name);
			if (index < 0)
				Debug.LogError("Level '" + name + "' couldn't be loaded because it has not been added to the build settings.");
			else
				EngineHost.RequestLevel(index);
		}
	}

	/// <summary>Kept in memory; Save writes them to PlayerPrefs.json in EngineHost.DataFolder.</summary>
	public sealed class PlayerPrefs
	{
		// The file's layout: { "int": {...}, "float": {...}, "string": {...} }.
		class Values
		{
			public Dictionary<string, int> @int { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, float> @float { get; set; } = new Dictionary<string, float>();
			public Dictionary<string, string> @string { get; set; } = new Dictionary<string, string>();
		}

		static Values _values;

		static Values values
		{
			get
			{
				if (_values == null)
					Load();
				return _values;
			}
		}

		static string file { get { return Path.Combine(EngineHost.DataFolder, "PlayerPrefs.json"); } }

		internal static void Load()
		{
			_values = File.Exists(file) ? JsonSerializer.Deserialize<Values>(File.ReadAllText(file)) : new Values();
		}

		public static int GetInt(string key, int defaultValue) { return values.@int.TryGetValue(key, out var v) ? v : defaultValue; }
		public static float GetFloat(string key, float defaultValue) { return values.@float.TryGetValue(key, out var v) ? v : defaultValue; }
		public static string GetString(string key) { return values.@string.TryGetValue(key, out var v) ? v : ""; }

		// A key holds one value: setting it as one type drops it as the others.
		public static void SetInt(string key, int value) { DeleteKey(key); values.@int[key] = value; }
		public static void SetFloat(string key, float value) { DeleteKey(key); values.@float[key] = value; }
		public static void SetString(string key, string value) { DeleteKey(key); values.@string[key] = value; }

		public static void DeleteKey(string key)
		{
			values.@int.Remove(key);
			values.@float.Remove(key);
			values.@string.Remove(key);
		}

		public static void Save()
		{
			Directory.CreateDirectory(EngineHost.DataFolder);
			File.WriteAllText(file, JsonSerializer.Serialize(values));
		}
	}

	/// <summary>
	/// Prefabs are not shipped: a GameObject or component asked for is not found (null). A TextAsset is read from
	/// Resources/&lt;path&gt;.txt|.json|.bytes beside the program; other art comes back as a blank placeholder.
	/// </summary>
	public sealed class Resources
	{
		internal static readonly Dictionary<(string, Type), Object> _loaded = new Dictionary<(string, Type), Object>();

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

		public static Object Load(string path, Type systemTypeInstance)
		{
			if (_loaded.TryGetValue((path, systemTypeInstance), out var found) && found)
				return found;
			Object asset = null;
			if (systemTypeInstance == typeof(Object) || systemTypeInstance == typeof(TextAsset))
			{
				foreach (var ext in new[] { ".txt", ".json", ".bytes" })
				{
					var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ext);
					if (File.Exists(file))
					{
						asset = new TextAsset(File.ReadAllBytes(file));
						break;
					}
				}
			}
			else if (!typeof(Component).IsAssignableFrom(systemTypeInstance) && systemTypeInstance != typeof(GameObject) && !systemTypeInstance.IsAbstract)
				asset = (Object)Activator.CreateInstance(systemTypeInstance, true);
			if (asset == null)
				return null;
			asset.name = Path.GetFileName(path);
			return _loaded[(path, systemTypeInstance)] = asset;
		}

		public static void UnloadAsset(Object assetToUnload)
		{
			foreach (var pair in new List<KeyValuePair<(string, Type), Object>>(_loaded))
				if (pair.Value == (object)assetToUnload)
					_loaded.Remove(pair.Key);
		}

		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute { }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		internal readonly Type _type;

		public RequireComponent(Type requiredComponent) { _type = requiredComponent; }
	}

	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public abstract class PropertyAttribute : Attribute { }
}
