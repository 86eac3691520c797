// Stand-in for PlayMaker's FsmVariables: the named variables a state machine declares, found by name and type.
using System;
using System.Collections.Generic;

namespace HutongGames.PlayMaker
{
	// As the scene declares them, one list a type (so a cloned object copies them); a name not declared with
	// the type asked for answers null.
	[Serializable]
	public class FsmVariables
	{
		public List<FsmBool> m_bools = new List<FsmBool>();
		public List<FsmInt> m_ints = new List<FsmInt>();
		public List<FsmFloat> m_floats = new List<FsmFloat>();
		public List<FsmString> m_strings = new List<FsmString>();
		public List<FsmVector3> m_vector3s = new List<FsmVector3>();
		public List<FsmGameObject> m_gameObjects = new List<FsmGameObject>();

		static T Find<T>(List<T> list, string name) where T : NamedVariable
		{
			return list.Find(v => v.Name == name);
		}

		public FsmBool GetFsmBool(string name) { return Find(m_bools, name); }
		public FsmInt GetFsmInt(string name) { return Find(m_ints, name); }
		public FsmFloat GetFsmFloat(string name) { return Find(m_floats, name); }
		public FsmString GetFsmString(string name) { return Find(m_strings, name); }
		public FsmVector3 GetFsmVector3(string name) { return Find(m_vector3s, name); }
		public FsmGameObject GetFsmGameObject(string name) { return Find(m_gameObjects, name); }
	}
}
