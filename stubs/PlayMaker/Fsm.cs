// Stand-in for PlayMaker's Fsm: a state machine's variables, active state and the events sent to it (no graph is run).
using System;
using System.Collections.Generic;

namespace HutongGames.PlayMaker
{
	[Serializable]
	public class Fsm
	{
		public string StartState = "Start";
		public FsmVariables Variables = new FsmVariables();

		// Every event sent, oldest first, for a reader to see what the graph would have been told.
		public List<string> m_sentEvents = new List<string>();

		// Null until the owning component has started.
		public FsmState ActiveState { get; set; }

		// The machines of every live, active PlayMakerFSM.
		public static List<Fsm> FsmList
		{
			get
			{
				List<Fsm> list = new List<Fsm>();
				foreach (PlayMakerFSM fsm in UnityEngine.Object.FindObjectsOfType(typeof(PlayMakerFSM)))
				{
					list.Add(fsm.Fsm);
				}
				return list;
			}
		}

		public void Event(string fsmEventName)
		{
			m_sentEvents.Add(fsmEventName);
		}

		public FsmBool GetFsmBool(string name) { return Variables.GetFsmBool(name); }
		public FsmInt GetFsmInt(string name) { return Variables.GetFsmInt(name); }
		public FsmFloat GetFsmFloat(string name) { return Variables.GetFsmFloat(name); }
		public FsmString GetFsmString(string name) { return Variables.GetFsmString(name); }
		public FsmVector3 GetFsmVector3(string name) { return Variables.GetFsmVector3(name); }
		public FsmGameObject GetFsmGameObject(string name) { return Variables.GetFsmGameObject(name); }
	}

	public class FsmState
	{
		public FsmState(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}
}
