/*
 * Reacts when a dragged timeline handle is released on this target. If an emitter gizmo is
 * selected, it finds the ChallengeTimelineSpawn on or under the dragged object and hands it to the
 * edit UI, which either deletes it or treats it as a drop.
 */
using UnityEngine;

public class ChallengeTimelineDropTarget : MonoBehaviour {

 	 public bool m_bSpawnEat;
	void Start () {
	
	}

    void Update()
    {

    }
	
void OnEZDragDrop(EZDragDropParams parms)
{
 	if (parms.evt == EZDragDropEvent.OnCursorUp)
    {

        ChallengeEditUi challengeUi = ChallengeEditUi.Instance;

        // A drop made when no emitter gizmo is selected does nothing.
        if (!challengeUi.m_selectedEmitterGizmo)
        {
            return;
        }

        GameObject droppedHandle = parms.dragObj.gameObject;

        ChallengeTimelineSpawn droppedOntoSpawn = droppedHandle.GetComponentInChildren(typeof(ChallengeTimelineSpawn)) as ChallengeTimelineSpawn;

        if (m_bSpawnEat)
        {
            challengeUi.DestroySpawn(droppedOntoSpawn);
        }
        else
        {
            challengeUi.HandleDroppedTimelineSpawn(droppedOntoSpawn);
        }


    
    } 
}
}
