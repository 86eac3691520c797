// Stand-in for PlayMaker's PlayMakerFSM component: holds one Fsm with its variables and the events sent to it.
using HutongGames.PlayMaker;
using UnityEngine;

public class PlayMakerFSM : MonoBehaviour
{
	// The graph's data as the scene gives it; copied with the component when its object is cloned.
	[SerializeField]
	Fsm m_fsm = new Fsm();

	public Fsm Fsm
	{
		get { return m_fsm; }
	}

	public FsmVariables FsmVariables
	{
		get { return m_fsm.Variables; }
	}

	// The graph is not run: starting the machine only enters its start state.
	void Start()
	{
		m_fsm.ActiveState = new FsmState(m_fsm.StartState);
	}
}
