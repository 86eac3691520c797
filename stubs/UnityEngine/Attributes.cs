// Stand-in for UnityEngine's script attributes: SerializeField, HideInInspector, RequireComponent, AddComponentMenu and RPC.
using System;

namespace UnityEngine
{
	// A private field that Instantiate copies like a public one.
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	public sealed class HideInInspector : Attribute { }

	// AddComponent adds the required component first when the object lacks it.
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public sealed class RequireComponent : Attribute
	{
		public readonly Type RequiredType;
		public RequireComponent(Type requiredComponent) { RequiredType = requiredComponent; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName) { }
	}

	// Marks a method that the network layer may call remotely.
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class RPC : Attribute { }
}
