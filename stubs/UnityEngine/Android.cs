// Stand-in for the Unity engine (a host program, not rebuilt): the Java bridge. A Java class name is answered by
// the C# class of the same full name (stubs/AndroidPlugins), through reflection; the Java side answers Unity with
// com.unity3d.player.UnityPlayer.UnitySendMessage.
using System;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public sealed class AndroidJavaException : Exception
	{
		public AndroidJavaException(string message) : base(message) { }
	}

	public class AndroidJavaObject : IDisposable
	{
		const BindingFlags Static = BindingFlags.Public | BindingFlags.Static;
		const BindingFlags Instance = BindingFlags.Public | BindingFlags.Instance;

		internal readonly Type _class;
		internal readonly object _instance;

		public AndroidJavaObject(string className, params object[] args)
		{
			_class = FindClass(className);
			try
			{
				_instance = Activator.CreateInstance(_class, Unwrap(args));
			}
			catch (MissingMethodException)
			{
				throw new AndroidJavaException("java.lang.NoSuchMethodError: no constructor of " + className + " for " + args.Length + " arguments");
			}
		}

		internal AndroidJavaObject(Type type, object instance)
		{
			_class = type;
			_instance = instance;
		}

		internal static Type FindClass(string className)
		{
			if (!AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name == "AndroidPlugins"))
			{
				try { Assembly.Load("AndroidPlugins"); }
				catch (System.IO.FileNotFoundException) { }
			}
			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				var type = assembly.GetType(className);
				if (type != null)
					return type;
			}
			throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
		}

		public void Call(string methodName, params object[] args) { Invoke(methodName, args, Instance, _instance); }
		public ReturnType Call<ReturnType>(string methodName, params object[] args) { return Result<ReturnType>(Invoke(methodName, args, Instance, _instance)); }
		public void CallStatic(string methodName, params object[] args) { Invoke(methodName, args, Static, null); }
		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) { return Result<ReturnType>(Invoke(methodName, args, Static, null)); }
		public FieldType Get<FieldType>(string fieldName) { return Result<FieldType>(GetMember(fieldName, Instance, _instance)); }
		public void SetStatic<FieldType>(string fieldName, FieldType val) { SetMember(fieldName, val, Static, null); }

		/// <summary>
		/// Does nothing here, unlike Unity, whose Dispose frees the Java object reference it holds.
		/// </summary>
		public void Dispose() { }

		object Invoke(string methodName, object[] args, BindingFlags flags, object target)
		{
			args = Unwrap(args ?? new object[] { null });
			var methods = _class.GetMethods(flags).Where(m => m.Name == methodName && m.GetParameters().Length == args.Length).ToArray();
			// First takes a method whose parameters fit the argument types (a null argument fits
			// any reference type). If none fits, it falls back to the first method with the right
			// argument count. Unity instead builds the signature from the argument types and
			// throws when no Java method matches it.
			var method = methods.FirstOrDefault(m => m.GetParameters().Select((p, i) => args[i] == null ? !p.ParameterType.IsValueType : p.ParameterType.IsInstanceOfType(args[i])).All(ok => ok))
				?? methods.FirstOrDefault();
			if (method == null)
				throw new AndroidJavaException("java.lang.NoSuchMethodError: " + _class.FullName + "." + methodName + " with " + args.Length + " arguments");
			try
			{
				return method.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				throw new AndroidJavaException(e.InnerException.ToString());
			}
		}

		object GetMember(string name, BindingFlags flags, object target)
		{
			var field = _class.GetField(name, flags);
			if (field != null)
				return field.GetValue(target);
			var property = _class.GetProperty(name, flags);
			if (property != null)
				return property.GetValue(target);
			throw new AndroidJavaException("java.lang.NoSuchFieldError: " + _class.FullName + "." + name);
		}

		void SetMember(string name, object value, BindingFlags flags, object target)
		{
			value = Unwrap(new[] { value })[0];
			var field = _class.GetField(name, flags);
			if (field != null)
				field.SetValue(target, value);
			else if (_class.GetProperty(name, flags) is PropertyInfo property)
				property.SetValue(target, value);
			else
				throw new AndroidJavaException("java.lang.NoSuchFieldError: " + _class.FullName + "." + name);
		}

		// A Java object passed back into Java is its C# instance again.
		static object[] Unwrap(object[] args)
		{
			return args.Select(a => a is AndroidJavaObject o ? o._instance : a).ToArray();
		}

		// Primitives and strings as they are; other objects wrapped; arrays of objects as AndroidJavaObject[].
		static T Result<T>(object value)
		{
			if (value == null)
				return default(T);
			if (typeof(T) == typeof(AndroidJavaObject))
				return (T)(object)Wrap(value);
			if (typeof(T) == typeof(AndroidJavaObject[]))
				return (T)(object)((Array)value).Cast<object>().Select(Wrap).ToArray();
			if (value is T t)
				return t;
			return (T)Convert.ChangeType(value, typeof(T));
		}

		static AndroidJavaObject Wrap(object value)
		{
			return value == null ? null : value as AndroidJavaObject ?? new AndroidJavaObject(value.GetType(), value);
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(FindClass(className), null) { }
	}
}

namespace com.unity3d.player
{
	/// <summary>The Java side's way to answer Unity: queued, delivered by the next EngineHost.RunFrame.</summary>
	public static class UnityPlayer
	{
		public static void UnitySendMessage(string gameObjectName, string methodName, string message)
		{
			UnityEngine.EngineHost.QueueNativeMessage(gameObjectName, methodName, message);
		}
	}
}
