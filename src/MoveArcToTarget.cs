/*
 * Moves an object from its start position to toTarget at m_speed along the straight line and adds
 * a sine-shaped arc of height m_arcHeight. On arrival it calls OnArcFinished on m_notifyScript and
 * disables itself.
 */
using UnityEngine;

public class MoveArcToTarget : MonoBehaviour {
    public Vector3 toTarget;
    public float m_speed;
    public float m_arcHeight;
    public MonoBehaviour m_notifyScript;

    Vector3 startingPos;
    float m_accumTime;
    float m_totalDist;

	// Use this for initialization
	void Start () {
        startingPos = transform.position;
        // toTarget must be set before Start runs, because the distance is fixed here.
        m_totalDist = (toTarget - startingPos).magnitude;
	}
	
	// Update is called once per frame
	void Update () {
        m_accumTime += Time.deltaTime;
        // The progress fraction: speed 10 over 20 units takes 2 s, and at halfway the sine adds
        // the full arc height.
        float pct = Mathf.Min(m_accumTime * m_speed / m_totalDist, 1f);

        Vector3 pos = Vector3.Lerp(startingPos, toTarget, pct);
        pos.y += m_arcHeight * Mathf.Sin(Mathf.PI * pct);
        transform.position = pos;

        if (pct >= 1f)
        {
            if (m_notifyScript != null)
            {
                m_notifyScript.Invoke("OnArcFinished", 0f);
            }
        
            enabled = false;
        }
	}
}
