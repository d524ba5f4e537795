// Stand-in for the Unity engine (a host program, not rebuilt): GameObject, the holder of components in the
// scene hierarchy.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> _components = new List<Component>();
		internal bool _activeSelf = true;
		internal int _layer;
		internal bool _dontDestroyOnLoad;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			_name = name;
			Attach(new Transform(), true);
			EngineHost._objects.Add(this);
		}

		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (var type in components)
				AddComponent(type);
		}

		public Transform transform { get { return (Transform)_components[0]; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Any int is stored here, while Unity accepts only layers 0 to 31 and logs an error for
		/// any other value.
		/// </summary>
		public int layer { get { return _layer; } set { _layer = value; } }
		public bool activeSelf { get { return _activeSelf; } }

		public bool activeInHierarchy
		{
			get { return _activeSelf && (transform._parent == null || transform._parent._gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			if (_activeSelf == value)
				return;
			bool was = activeInHierarchy;
			_activeSelf = value;
			if (activeInHierarchy != was)
				ApplyActive(!was);
		}

		// A subtree that became active gets Awake; one that became inactive ends its coroutines.
		internal void ApplyActive(bool active)
		{
			foreach (var component in _components.ToArray())
			{
				if (!(component is MonoBehaviour b) || b._destroyed)
					continue;
				if (active)
					b.Activate();
				else
					EngineHost.StopCoroutines(b, null);
			}
			foreach (var child in transform._children.ToArray())
				if (child._gameObject._activeSelf)
					child._gameObject.ApplyActive(active);
		}

		internal Component Attach(Component component, bool enabled)
		{
			component._gameObject = this;
			if (component is Behaviour b)
				b._enabled = enabled;
			_components.Add(component);
			if (component is MonoBehaviour mb)
				EngineHost._behaviours.Add(mb);
			return component;
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		internal Component AddComponent(Type type)
		{
			foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (!_components.Exists(required._type.IsInstanceOfType))
					AddComponent(required._type);
			var component = Attach((Component)Activator.CreateInstance(type, true), true);
			if (component is MonoBehaviour b && activeInHierarchy)
				b.Activate();
			return component;
		}

		public T GetComponent<T>() { return _components.OfType<T>().FirstOrDefault(); }

		public T GetComponentInChildren<T>() { return Descendants().SelectMany(g => g._components).OfType<T>().FirstOrDefault(); }

		public T[] GetComponentsInChildren<T>() { return Descendants().SelectMany(g => g._components).OfType<T>().ToArray(); }

		public void GetComponentsInChildren<T>(List<T> results)
		{
			results.Clear();
			results.AddRange(GetComponentsInChildren<T>());
		}

		// This object and its active children, depth first.
		IEnumerable<GameObject> Descendants()
		{
			if (!activeInHierarchy)
				yield break;
			yield return this;
			foreach (var child in transform._children.ToArray())
				foreach (var g in child._gameObject.Descendants())
					yield return g;
		}

		/// <summary>Calls the named method on every script of this object; a missing receiver is logged.</summary>
		public void SendMessage(string methodName, object value)
		{
			bool received = false;
			foreach (var component in _components.ToArray())
				if (component is MonoBehaviour b && !b._destroyed)
					received |= EngineHost.SendMessageTo(b, methodName, value);
			if (!received)
				Debug.LogError("SendMessage " + methodName + " has no receiver on " + _name + "!");
		}

		/// <summary>The first active object of that name.</summary>
		public static GameObject Find(string name)
		{
			// This compares the whole name only. Unity's Find also reads a name containing '/' as
			// a path down the hierarchy, which this never does.
			return EngineHost._objects.FirstOrDefault(g => !g._destroyed && g._name == name && g.activeInHierarchy);
		}
	}
}
