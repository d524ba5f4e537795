// Stand-in for the Unity engine (a host program, not rebuilt): the base of every engine object, with Unity's
// "destroyed equals null" rule, Instantiate, Destroy and the scene-wide finds.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		internal string _name = "";
		internal bool _destroyed;

		public Object()
		{
			if (!(this is GameObject) && !(this is Component))
				EngineHost.RegisterAsset(this);
		}

		public string name
		{
			get { return this is Component c && c._gameObject != null ? c._gameObject._name : _name; }
			set
			{
				if (this is Component c && c._gameObject != null)
					c._gameObject._name = value;
				else
					_name = value;
			}
		}

		static bool IsNull(Object o) { return (object)o == null || o._destroyed; }

		public static bool operator ==(Object x, Object y)
		{
			bool xNull = IsNull(x), yNull = IsNull(y);
			if (xNull || yNull)
				return xNull && yNull;
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y) { return !(x == y); }

		public static implicit operator bool(Object exists) { return !IsNull(exists); }

		public override bool Equals(object other)
		{
			if (other == null)
				return IsNull(this);
			return other is Object o && this == o;
		}

		public override int GetHashCode() { return base.GetHashCode(); }

		#region Instantiate

		public static Object Instantiate(Object original) { return Clone(original); }

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Clone(original, position, rotation);
		}

		public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original); }

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Clone(original, position, rotation);
		}

		static Object Clone(Object original, Vector3? position = null, Quaternion? rotation = null)
		{
			if (IsNull(original))
				throw new ArgumentException("The Object you want to instantiate is null.");
			var source = original as GameObject ?? (original as Component)?._gameObject;
			if (source == null)
			{
				var asset = (Object)original.MemberwiseClone();
				asset._name = original._name + "(Clone)";
				EngineHost.RegisterAsset(asset);
				return asset;
			}

			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			var clone = CloneTree(source, null, map);
			foreach (var pair in map.ToArray())
				if (pair.Key is Component from && !(from is Transform))
					CopyFields(from, (Component)pair.Value, map);
			clone._name = source._name + "(Clone)";
			clone.transform._localPosition = position ?? source.transform.position;
			clone.transform._localRotation = rotation ?? source.transform.rotation;
			clone._activeSelf = source._activeSelf;
			if (clone._activeSelf)
				clone.ApplyActive(true);
			return (Object)map[original];
		}

		// Builds the copy inactive (no Awake yet): the root starts inactive, children keep their own flag.
		static GameObject CloneTree(GameObject source, Transform parent, Dictionary<object, object> map)
		{
			var copy = new GameObject(source._name);
			copy._activeSelf = parent != null && source._activeSelf;
			copy._layer = source._layer;
			map[source] = copy;
			Transform from = source.transform, to = copy.transform;
			map[from] = to;
			to._localPosition = from._localPosition;
			to._localRotation = from._localRotation;
			to._localScale = from._localScale;
			if (parent != null)
			{
				to._parent = parent;
				parent._children.Add(to);
			}
			foreach (var component in source._components)
				if (!(component is Transform))
					map[component] = copy.Attach((Component)Activator.CreateInstance(component.GetType(), true), component is Behaviour b ? b._enabled : true);
			foreach (var child in from._children)
				CloneTree(child._gameObject, to, map);
			return copy;
		}

		// Engine components keep all their data; scripts copy what Unity serializes. References into the copied
		// tree point to the copies.
		static void CopyFields(Component from, Component to, Dictionary<object, object> map)
		{
			for (var t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
			{
				bool engine = t.Assembly == typeof(Object).Assembly;
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly)
						continue;
					if (engine)
						f.SetValue(to, Remap(f.GetValue(from), map));
					else if (Serialized(f))
						f.SetValue(to, CopyValue(f.GetValue(from), map, 0));
				}
			}
		}

		static bool Serialized(FieldInfo f)
		{
			return !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && SerializableType(f.FieldType);
		}

		static bool SerializableType(Type t)
		{
			if (t.IsArray)
				return t.GetArrayRank() == 1 && SerializableType(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				return SerializableType(t.GetGenericArguments()[0]);
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
				|| t.Assembly == typeof(Object).Assembly && t.IsValueType
				|| t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.IsGenericType && !typeof(Delegate).IsAssignableFrom(t) && t.Namespace?.StartsWith("System") != true;
		}

		static object Remap(object value, Dictionary<object, object> map)
		{
			return value is Object o && map.TryGetValue(o, out var copy) ? copy : value;
		}

		// Unity's serializer stops nesting plain classes after a few levels.
		static object CopyValue(object value, Dictionary<object, object> map, int depth)
		{
			// A null value stays null in the copy. For a field of a serializable plain class,
			// Unity does not keep null and gives the copy a new default instance.
			if (value == null || value is Object || value is string || value.GetType().IsValueType)
				return Remap(value, map);
			if (value is Array array)
			{
				var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
					copy.SetValue(CopyValue(array.GetValue(i), map, depth), i);
				return copy;
			}
			if (value is IList list)
			{
				var copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (var item in list)
					copy.Add(CopyValue(item, map, depth));
				return copy;
			}
			if (depth >= 7)
				return null;
			var result = Activator.CreateInstance(value.GetType(), true);
			for (var t = value.GetType(); t != null && t != typeof(object); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsInitOnly && Serialized(f))
						f.SetValue(result, CopyValue(f.GetValue(value), map, depth + 1));
			return result;
		}

		#endregion

		#region Destroy and finds

		/// <summary>Destroys the object at the end of the current frame.</summary>
		public static void Destroy(Object obj) { EngineHost.MarkForDestroy(obj); }

		public static void DestroyObject(Object obj) { EngineHost.MarkForDestroy(obj); }

		public static void DestroyImmediate(Object obj) { EngineHost.DestroyNow(obj); }

		public static void DontDestroyOnLoad(Object target)
		{
			// This flags the object's GameObject even when it has a parent. Unity applies
			// DontDestroyOnLoad only to root objects and logs a warning for the others.
			var go = target as GameObject ?? (target as Component)?._gameObject;
			if (go != null)
				go._dontDestroyOnLoad = true;
		}

		public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }

		public static Object[] FindObjectsOfType(Type type) { return EngineHost.FindObjects(type).ToArray(); }

		public static T[] FindObjectsOfType<T>() where T : Object { return EngineHost.FindObjects(typeof(T)).Cast<T>().ToArray(); }

		#endregion
	}
}
