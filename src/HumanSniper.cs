/*
 * A firearm that draws a sight line with a two-point LineRenderer, starting half a unit above the
 * sniper. Once placement is committed and the current target is within the attack radius plus 2,
 * the line ends on the target when the sniper faces it. Otherwise it runs straight ahead for the
 * attack radius, and beyond that range the line is hidden.
 */
using UnityEngine;


public class HumanSniper : HumanFirearm
{
    private LineRenderer m_sightLineRenderer;

    public HumanSniper()
    {
    }

    public void OnEnable()
    {
        // Needs a LineRenderer on the same object.
        m_sightLineRenderer = GetComponent<LineRenderer>();
        m_sightLineRenderer.SetVertexCount(2);
        m_sightLineRenderer.SetWidth(0.2f, 0.2f);

        Vector3 sourcePos = this.transform.position;
        sourcePos.y += 0.5f;
        m_sightLineRenderer.SetPosition(0, sourcePos);
    }

    public override void UpdateHumanComponent()
    {
        base.UpdateHumanComponent();   
        
        // Before placement is committed, the line keeps whatever visibility it already had.
        if (!Owner.m_bPlacementCommitted)
            return;

        if (m_currTarget != null && (m_currTarget.transform.position - transform.position).magnitude <= m_attackRadius + 2f)
        {
            m_sightLineRenderer.enabled = true;

            Vector3 sourcePos = this.transform.position;
            Vector3 targetPos = m_currTarget.transform.position;
            Vector3 toTargetDir = targetPos - sourcePos;

            sourcePos.y += 0.5f;

            m_sightLineRenderer.SetPosition(0, sourcePos);

            toTargetDir.Normalize();
            // A dot above 0.98 means the target lies within about 11.5 degrees of the facing
            // direction.
            if (Vector3.Dot(transform.forward, toTargetDir) > 0.98f)
            {
                sourcePos = targetPos;
                sourcePos.y += 0.5f;
            }
            else
            {
                sourcePos = this.transform.position + transform.forward * m_attackRadius;
                sourcePos.y += 0.5f;
            }
            m_sightLineRenderer.SetPosition(1, sourcePos);
        }
        else
        {
            m_sightLineRenderer.enabled = false;
        }
    }
}
