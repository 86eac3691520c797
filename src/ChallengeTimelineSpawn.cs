/*
 * Tints the "bg" child sprite of spawn buttons with an emitter gizmo's color, either on one
 * instance or on every instance in the scene that is not flagged as placed in the timeline.
 */
using UnityEngine;

public class ChallengeTimelineSpawn : MonoBehaviour {
	public GameObject m_prefabZombie;
	public int m_count = 1;
	public float m_time;
	public bool m_inTimeline;
	
	public EmitCreepsGizmo m_emitterGizmo = null;
	
	// Use this for initialization
	void Start () {
	
	}
	
	public void ColorBy(EmitCreepsGizmo gizmo)
	{
		Transform bg = transform.Find ("bg");
		PackedSprite sprite = bg.GetComponent<PackedSprite>();
		
		sprite.Color = gizmo.m_color;
	}
	
	public void UpdateColor()
	{
		ColorBy(m_emitterGizmo);
	}
	
	public static void ColorCloneButtonsBy(EmitCreepsGizmo gizmo)
	{
		ChallengeTimelineSpawn[] clones = FindObjectsOfType(typeof(ChallengeTimelineSpawn)) as ChallengeTimelineSpawn[];
		
		foreach (ChallengeTimelineSpawn clone in clones) {
			// Buttons already in the timeline keep their own tint, so only the unplaced clone
			// buttons follow the chosen gizmo.
			if (clone.m_inTimeline) {continue;}
			
			clone.ColorBy(gizmo);
		}
		
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
