// Stand-in for the Unity engine (a host program, not rebuilt): Component, Behaviour, MonoBehaviour (scripts and
// their coroutines) and Transform (the hierarchy).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Components reach their GameObject through _gameObject, and MonoBehaviour registers its
	/// coroutines with EngineHost and runs each one's first step at once. Transform keeps a local
	/// position, rotation and scale under an optional parent and derives world values by walking up
	/// the parent chain.
	/// </summary>
	public enum Space
	{
		World = 0,
		Self = 1,
	}

	public class Component : Object
	{
		internal GameObject _gameObject;

		public GameObject gameObject { get { return _gameObject; } }
		public Transform transform { get { return _gameObject.transform; } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }

		public T GetComponent<T>() { return _gameObject.GetComponent<T>(); }
		public T GetComponentInChildren<T>() { return _gameObject.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() { return _gameObject.GetComponentsInChildren<T>(); }

		public T GetComponentInParent<T>()
		{
			for (var t = transform; t != null; t = t._parent)
			{
				if (!t._gameObject.activeInHierarchy)
					continue;
				var found = t._gameObject.GetComponent<T>();
				if (found != null)
					return found;
			}
			return default(T);
		}
	}

	public class Behaviour : Component
	{
		internal bool _enabled = true;

		public bool enabled { get { return _enabled; } set { _enabled = value; } }
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool _awoken;
		internal bool _started;

		// Awake once; Start comes before the first Update (EngineHost.RunFrame).
		internal void Activate()
		{
			if (!_awoken)
			{
				_awoken = true;
				EngineHost.SendMessageTo(this, "Awake", null);
			}
		}

		public Coroutine StartCoroutine(IEnumerator routine) { return Begin(routine, null); }

		/// <summary>Starts the parameterless IEnumerator method of that name; it can be stopped by that name.</summary>
		public Coroutine StartCoroutine(string methodName)
		{
			MethodInfo method = null;
			for (var t = GetType(); method == null && t != null; t = t.BaseType)
				method = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			if (method == null || !typeof(IEnumerator).IsAssignableFrom(method.ReturnType))
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			return Begin((IEnumerator)method.Invoke(this, null), methodName);
		}

		Coroutine Begin(IEnumerator routine, string methodName)
		{
			if (routine == null)
				throw new NullReferenceException("routine is null");
			if (_destroyed || !_gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			var coroutine = new Coroutine(this, routine, methodName);
			EngineHost._coroutines.Add(coroutine);
			coroutine.Step();
			return coroutine;
		}

		public void StopCoroutine(IEnumerator routine) { EngineHost.StopCoroutines(this, c => c._routine == routine); }

		public void StopCoroutine(string methodName) { EngineHost.StopCoroutines(this, c => c._methodName == methodName); }
	}

	public class Transform : Component
	{
		internal Vector3 _localPosition;
		internal Quaternion _localRotation = Quaternion.identity;
		internal Vector3 _localScale = Vector3.one;
		internal Transform _parent;
		internal readonly List<Transform> _children = new List<Transform>();

		public Vector3 localPosition { get { return _localPosition; } set { _localPosition = value; } }
		public Quaternion localRotation { get { return _localRotation; } set { _localRotation = value; } }
		public Vector3 localScale { get { return _localScale; } set { _localScale = value; } }

		public Vector3 position
		{
			get { return _parent == null ? _localPosition : _parent.TransformPoint(_localPosition); }
			set { _localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
		}

		/// <summary>
		/// Read-only here, unlike Unity, where rotation can also be set.
		/// </summary>
		public Quaternion rotation
		{
			get { return _parent == null ? _localRotation : Quaternion.Multiply(_parent.rotation, _localRotation); }
		}

		public Vector3 lossyScale
		{
			get { return _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale); }
		}

		/// <summary>Setting the parent keeps the world position, rotation and scale.</summary>
		public Transform parent
		{
			get { return _parent; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (parent == _parent)
				return;
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			bool wasActive = _gameObject.activeInHierarchy;
			_parent?._children.Remove(this);
			_parent = parent;
			_parent?._children.Add(this);
			if (worldPositionStays)
			{
				position = pos;
				_localRotation = parent == null ? rot : Quaternion.Multiply(Quaternion.Inverse(parent.rotation), rot);
				_localScale = parent == null ? scale : Vector3.Divide(scale, parent.lossyScale);
			}
			if (_gameObject.activeInHierarchy != wasActive)
				_gameObject.ApplyActive(!wasActive);
		}

		public int childCount { get { return _children.Count; } }

		public Transform GetChild(int index) { return _children[index]; }

		/// <summary>The direct child of that name, or null.</summary>
		public Transform FindChild(string name) { return _children.FirstOrDefault(c => c._gameObject._name == name); }

		public void Translate(float x, float y, float z) { Translate(x, y, z, Space.Self); }

		public void Translate(float x, float y, float z, Space relativeTo)
		{
			var v = new Vector3(x, y, z);
			position = position + (relativeTo == Space.Self ? Quaternion.Rotate(rotation, v) : v);
		}

		public Vector3 InverseTransformPoint(Vector3 position)
		{
			return Vector3.Divide(Quaternion.Rotate(Quaternion.Inverse(rotation), position - this.position), lossyScale);
		}

		internal Vector3 TransformPoint(Vector3 point)
		{
			return position + Quaternion.Rotate(rotation, Vector3.Scale(lossyScale, point));
		}
	}
}
