// Stand-in for PlayMaker's FSM variable types: a name and a value of one type.
using System;
using UnityEngine;

namespace HutongGames.PlayMaker
{
	[Serializable]
	public abstract class NamedVariable
	{
		public string Name;
	}

	[Serializable]
	public class FsmBool : NamedVariable
	{
		public bool Value;
		public FsmBool() { }
		public FsmBool(string name) { Name = name; }
	}

	[Serializable]
	public class FsmInt : NamedVariable
	{
		public int Value;
	}

	[Serializable]
	public class FsmFloat : NamedVariable
	{
		public float Value;
	}

	[Serializable]
	public class FsmString : NamedVariable
	{
		public string Value = "";
		public FsmString() { }
		public FsmString(string name) { Name = name; }
	}

	[Serializable]
	public class FsmVector3 : NamedVariable
	{
		public Vector3 Value;
	}

	[Serializable]
	public class FsmGameObject : NamedVariable
	{
		public GameObject Value;
		public FsmGameObject() { }
		public FsmGameObject(string name) { Name = name; }
	}
}
