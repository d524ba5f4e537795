// Stand-in for the Unity engine (a host program, not rebuilt): EngineHost is not a Unity type. It does the
// player's part: the frame loop, message dispatch, end-of-frame destruction and level changes. Tests and the
// start program drive the stand-in through it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineHost
	{
		internal static readonly List<GameObject> _objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> _coroutines = new List<Coroutine>();
		static readonly List<Object> _toDestroy = new List<Object>();
		static readonly List<WeakReference<Object>> _assets = new List<WeakReference<Object>>();
		static readonly Queue<string[]> _nativeMessages = new Queue<string[]>();
		static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();
		internal static double _time;
		internal static int _frame;
		static bool _inFrame;
		static int _pendingLevel = -1;
		static string _dataFolder;

		/// <summary>
		/// The folder of PlayerPrefs.json and of persistentDataPath: OBVALIN_DATA_DIR, else ./data. Setting it reloads
		/// PlayerPrefs from the new folder.
		/// </summary>
		public static string DataFolder
		{
			get
			{
				if (_dataFolder == null)
				{
					var env = Environment.GetEnvironmentVariable("OBVALIN_DATA_DIR");
					_dataFolder = string.IsNullOrEmpty(env) ? Path.Combine(Directory.GetCurrentDirectory(), "data") : env;
				}
				return _dataFolder;
			}
			set
			{
				_dataFolder = value;
				PlayerPrefs.Load();
			}
		}

		/// <summary>
		/// One frame: native messages, pending Start, Update, coroutines, LateUpdate, then what Destroy marked
		/// and a requested level change.
		/// </summary>
		public static void RunFrame(float deltaTime = 1f / 30f)
		{
			_frame++;
			_time += deltaTime;
			Time.deltaTime = deltaTime;
			_inFrame = true;
			try
			{
				DeliverNativeMessages();
				foreach (var b in _behaviours.ToArray())
				{
					if (b._started || !b._awoken || !Live(b))
						continue;
					b._started = true;
					var result = Call(b, "Start", null, out _);
					if (result is IEnumerator routine && Live(b))
						b.StartCoroutine(routine);
				}
				foreach (var b in _behaviours.ToArray())
					if (b._started && Live(b))
						SendMessageTo(b, "Update", null);
				foreach (var c in _coroutines.ToArray())
				{
					if (c._done)
						continue;
					if (c._owner._destroyed || !c._owner._gameObject.activeInHierarchy)
						c._done = true;
					else if (c.Ready())
						c.Step();
				}
				_coroutines.RemoveAll(c => c._done);
				foreach (var b in _behaviours.ToArray())
					if (b._started && Live(b))
						SendMessageTo(b, "LateUpdate", null);
				while (_toDestroy.Count > 0)
				{
					var batch = _toDestroy.ToArray();
					_toDestroy.Clear();
					foreach (var o in batch)
						DestroyNow(o);
				}
			}
			finally
			{
				_inFrame = false;
			}
			if (_pendingLevel >= 0)
			{
				int level = _pendingLevel;
				_pendingLevel = -1;
				LoadLevel(level);
			}
		}

		public static void RunFrames(int count)
		{
			for (int i = 0; i < count; i++)
				RunFrame();
		}

		/// <summary>Sends a message (e.g. OnApplicationPause(true), OnApplicationQuit) to every live object's scripts.</summary>
		public static void SendToAll(string message, object argument = null)
		{
			foreach (var go in _objects.ToArray())
				if (!go._destroyed)
					foreach (var component in go._components.ToArray())
						if (component is MonoBehaviour b && !b._destroyed)
							SendMessageTo(b, message, argument);
		}

		/// <summary>Destroys every object at once (OnDestroy runs) and forgets coroutines, messages and the level.</summary>
		/// <summary>
		/// For tests: Resources.Load finds the object under the path, as a prefab the test builds (none is written
		/// here). It ends with the other objects at Reset.
		/// </summary>
		public static void AddPrefab(string path, Component prefab)
		{
			Resources._loaded[(path, prefab.GetType())] = prefab;
		}

		public static void Reset()
		{
			foreach (var c in _coroutines)
				c._done = true;
			_coroutines.Clear();
			_toDestroy.Clear();
			lock (_nativeMessages)
				_nativeMessages.Clear();
			_pendingLevel = -1;
			// OnDestroy may make new objects (a singleton asked for again): those go in a further pass, and what is
			// left after a few passes ends without messages.
			for (int pass = 0; pass < 10 && _objects.Count > 0; pass++)
				foreach (var go in _objects.ToArray())
					if (go.transform._parent == null)
						DestroyNow(go);
			foreach (var go in _objects.ToArray())
				MarkTree(go);
			_objects.Clear();
			_behaviours.Clear();
			_coroutines.Clear();
			_toDestroy.Clear();
			Application._loadedLevel = 0;
		}

		static bool Live(MonoBehaviour b) { return !b._destroyed && b._enabled && b._gameObject.activeInHierarchy; }

		#region Messages

		/// <summary>
		/// Calls a message method found at any access level through the base classes, passing value when it takes
		/// one. An exception is logged, as Unity does. Returns whether there was such a method.
		/// </summary>
		internal static bool SendMessageTo(MonoBehaviour target, string message, object value)
		{
			Call(target, message, value, out bool found);
			return found;
		}

		static object Call(MonoBehaviour target, string message, object value, out bool found)
		{
			var method = FindMethod(target.GetType(), message);
			found = method != null;
			if (method == null)
				return null;
			try
			{
				return method.Invoke(target, method.GetParameters().Length == 1 ? new[] { value } : null);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogError(e.InnerException);
			}
			catch (ArgumentException e)
			{
				Debug.LogError(e);
			}
			return null;
		}

		static MethodInfo FindMethod(Type type, string name)
		{
			if (_methods.TryGetValue((type, name), out var method))
				return method;
			for (var t = type; method == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(m => m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1)
					.OrderBy(m => m.GetParameters().Length).FirstOrDefault();
			return _methods[(type, name)] = method;
		}

		internal static void QueueNativeMessage(string gameObjectName, string methodName, string message)
		{
			lock (_nativeMessages)
				_nativeMessages.Enqueue(new[] { gameObjectName, methodName, message });
		}

		static void DeliverNativeMessages()
		{
			while (true)
			{
				string[] m;
				lock (_nativeMessages)
				{
					if (_nativeMessages.Count == 0)
						return;
					m = _nativeMessages.Dequeue();
				}
				var target = GameObject.Find(m[0]);
				if (target == null)
					Debug.LogWarning("UnitySendMessage: no GameObject named " + m[0] + " for " + m[1]);
				else
					target.SendMessage(m[1], m[2]);
			}
		}

		#endregion

		#region Coroutines

		internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
		{
			foreach (var c in _coroutines)
				if (c._owner == (object)owner && (which == null || which(c)))
					c._done = true;
		}

		#endregion

		#region Destruction and finds

		internal static void MarkForDestroy(Object obj)
		{
			if ((object)obj != null && !obj._destroyed)
				_toDestroy.Add(obj);
		}

		internal static void DestroyNow(Object obj)
		{
			if ((object)obj == null || obj._destroyed)
				return;
			switch (obj)
			{
				case GameObject go:
					EndTree(go);
					go.transform._parent?._children.Remove(go.transform);
					MarkTree(go);
					break;
				case Transform _:
					Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
					break;
				case Component component:
					if (component is MonoBehaviour b)
						End(b);
					component._gameObject._components.Remove(component);
					component._destroyed = true;
					_behaviours.Remove(component as MonoBehaviour);
					break;
				default:
					obj._destroyed = true;
					break;
			}
		}

		static void EndTree(GameObject go)
		{
			foreach (var component in go._components.ToArray())
				if (component is MonoBehaviour b)
					End(b);
			foreach (var child in go.transform._children.ToArray())
				EndTree(child._gameObject);
		}

		static void End(MonoBehaviour b)
		{
			StopCoroutines(b, null);
			if (b._awoken)
				SendMessageTo(b, "OnDestroy", null);
		}

		static void MarkTree(GameObject go)
		{
			go._destroyed = true;
			_objects.Remove(go);
			foreach (var component in go._components)
			{
				component._destroyed = true;
				if (component is MonoBehaviour b)
					_behaviours.Remove(b);
			}
			foreach (var child in go.transform._children)
				MarkTree(child._gameObject);
		}

		internal static void RegisterAsset(Object asset)
		{
			if (_assets.Count % 1024 == 1023)
				_assets.RemoveAll(w => !w.TryGetTarget(out var o) || o._destroyed);
			_assets.Add(new WeakReference<Object>(asset));
		}

		/// <summary>Components of an active scene object, or assets alive, of that type.</summary>
		internal static IEnumerable<Object> FindObjects(Type type)
		{
			if (typeof(Component).IsAssignableFrom(type))
				return _objects.Where(g => !g._destroyed && g.activeInHierarchy).SelectMany(g => g._components).Where(type.IsInstanceOfType).ToList();
			var found = new List<Object>();
			foreach (var w in _assets)
				if (w.TryGetTarget(out var o) && !o._destroyed && type.IsInstanceOfType(o))
					found.Add(o);
			return found;
		}

		#endregion

		#region Levels

		internal static void RequestLevel(int index)
		{
			if (_inFrame)
				_pendingLevel = index;
			else
				LoadLevel(index);
		}

		// Ends the scene's objects (not those kept by DontDestroyOnLoad), records the level and tells what remains.
		static void LoadLevel(int index)
		{
			foreach (var go in _objects.ToArray())
				if (!go._destroyed && go.transform._parent == null && !go._dontDestroyOnLoad)
					DestroyNow(go);
			Application._loadedLevel = index;
			SendToAll("OnLevelWasLoaded", index);
		}

		#endregion
	}
}
