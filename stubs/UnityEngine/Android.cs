// Stands in for Unity's Java bridge: calls go by Java class name to C# classes marked [AndroidJavaStandIn("java.class.Name")].
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	// marks a class that answers for a Java class; its public methods, fields and properties are the Java members
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public sealed class AndroidJavaStandInAttribute : Attribute
	{
		public readonly string ClassName;

		public AndroidJavaStandInAttribute(string className)
		{
			ClassName = className;
		}
	}

	// An instance of a stand-in class. Arguments that are AndroidJavaObjects are passed as what they wrap;
	// a result asked for as AndroidJavaObject comes back wrapped.
	public class AndroidJavaObject
	{
		static Dictionary<string, Type> ms_standIns;

		internal Type m_type;
		internal object m_instance;

		internal AndroidJavaObject()
		{
		}

		internal AndroidJavaObject(object instance)
		{
			m_instance = instance;
			m_type = instance.GetType();
		}

		public AndroidJavaObject(string className, params object[] args)
		{
			m_type = FindClass(className);
			object[] plain = Unwrap(args);
			foreach (ConstructorInfo ctor in m_type.GetConstructors())
			{
				if (Accepts(ctor.GetParameters(), plain))
				{
					m_instance = ctor.Invoke(plain);
					return;
				}
			}
			throw new Exception("java.lang.NoSuchMethodError: no constructor of " + className + " takes " + plain.Length + " arguments");
		}

		internal static Type FindClass(string className)
		{
			if (ms_standIns == null)
			{
				Dictionary<string, Type> found = new Dictionary<string, Type>();
				foreach (Type t in typeof(AndroidJavaObject).Assembly.GetTypes())
				{
					AndroidJavaStandInAttribute a = t.GetCustomAttribute<AndroidJavaStandInAttribute>();
					if (a != null)
						found[a.ClassName] = t;
				}
				ms_standIns = found;
			}
			Type type;
			if (!ms_standIns.TryGetValue(className, out type))
				throw new Exception("java.lang.ClassNotFoundException: " + className);
			return type;
		}

		static object[] Unwrap(object[] args)
		{
			object[] plain = new object[args != null ? args.Length : 0];
			for (int i = 0; i < plain.Length; ++i)
			{
				AndroidJavaObject o = args[i] as AndroidJavaObject;
				plain[i] = o != null ? o.m_instance : args[i];
			}
			return plain;
		}

		static bool Accepts(ParameterInfo[] parameters, object[] args)
		{
			if (parameters.Length != args.Length)
				return false;
			for (int i = 0; i < args.Length; ++i)
			{
				Type p = parameters[i].ParameterType;
				if (args[i] == null ? p.IsValueType : !p.IsInstanceOfType(args[i]))
					return false;
			}
			return true;
		}

		static T Convert<T>(object value)
		{
			if (typeof(T) == typeof(AndroidJavaObject))
				return value != null ? (T)(object)new AndroidJavaObject(value) : default(T);
			if (value == null || value is T)
				return (T)value;
			return (T)System.Convert.ChangeType(value, typeof(T));
		}

		object Invoke(string methodName, object[] args)
		{
			object[] plain = Unwrap(args);
			foreach (MethodInfo m in m_type.GetMethods(BindingFlags.Public | BindingFlags.Instance))
			{
				if (m.Name == methodName && Accepts(m.GetParameters(), plain))
					return m.Invoke(m_instance, plain);
			}
			throw new Exception("java.lang.NoSuchMethodError: " + m_type.Name + "." + methodName);
		}

		object Read(string fieldName, bool isStatic)
		{
			BindingFlags flags = BindingFlags.Public | (isStatic ? BindingFlags.Static : BindingFlags.Instance);
			MemberInfo member = (MemberInfo)m_type.GetField(fieldName, flags) ?? m_type.GetProperty(fieldName, flags);
			if (member == null)
				throw new Exception("java.lang.NoSuchFieldError: " + m_type.Name + "." + fieldName);
			object target = isStatic ? null : m_instance;
			return member is FieldInfo ? ((FieldInfo)member).GetValue(target) : ((PropertyInfo)member).GetValue(target);
		}

		public void Call(string methodName, params object[] args)
		{
			Invoke(methodName, args);
		}

		public T Call<T>(string methodName, params object[] args)
		{
			return Convert<T>(Invoke(methodName, args));
		}

		public T Get<T>(string fieldName)
		{
			return Convert<T>(Read(fieldName, false));
		}

		public T GetStatic<T>(string fieldName)
		{
			return Convert<T>(Read(fieldName, true));
		}
	}

	// the class itself, for its static members
	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className)
		{
			m_type = FindClass(className);
		}
	}

	// The player's Java side as the engine provides it: the current activity and its package's version
	// (env GAME_APP_VERSION, default "1.0").
	[AndroidJavaStandIn("com.unity3d.player.UnityPlayer")]
	internal class UnityPlayerStandIn
	{
		public static readonly ActivityStandIn currentActivity = new ActivityStandIn();

		internal class ActivityStandIn
		{
			public string getPackageName()
			{
				return "com.example.game";
			}

			public PackageManagerStandIn getPackageManager()
			{
				return new PackageManagerStandIn();
			}
		}

		internal class PackageManagerStandIn
		{
			public PackageInfoStandIn getPackageInfo(string packageName, int flags)
			{
				PackageInfoStandIn info = new PackageInfoStandIn();
				info.packageName = packageName;
				info.versionName = Environment.GetEnvironmentVariable("GAME_APP_VERSION") ?? "1.0";
				return info;
			}
		}

		internal class PackageInfoStandIn
		{
			public string packageName;
			public string versionName;
		}
	}
}
