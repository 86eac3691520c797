/*
 * Trigger sphere on layer 17 placed around a NavTarget. It counts as free only while it is on the
 * mesh, overlaps no collider other than its target, and is unclaimed. Each change of that state
 * adds or subtracts one from the parent's free-spot count, so the count follows the number of
 * enabled spots.
 */
using System.Collections.Generic;
using UnityEngine;

public class NavTargetAttackSpot : MonoBehaviour
{
    public const int LAYER_IDX = 17;

    NavTarget m_parent = null;
    public GameObject m_claimer = null;

    public bool SpotEnabled { get; set; }
    public Vector3 Offset { get; set; }

    List<Collider> m_overlaps = null;
    public bool m_onNav = true;

    public void AttachToTarget(NavTarget parent)
    {
        m_overlaps = new List<Collider>();

        gameObject.layer = LAYER_IDX;
        m_parent = parent;

        Rigidbody rb = gameObject.AddComponent(typeof(Rigidbody)) as Rigidbody;
        rb.isKinematic = true;

        SphereCollider sc = gameObject.AddComponent(typeof(SphereCollider)) as SphereCollider;
        sc.radius = m_parent.m_attackSpotRadius;
        sc.isTrigger = true;

        // Starting disabled means the first check adds this spot to the parent's count only if it
        // is free.
        SpotEnabled = false;
        SpotEnableCheck();
    }

    public void OnTriggerEnter(Collider other)
    {
        if (m_parent == null || other.gameObject == m_parent.gameObject)
        {
            return;
        }
        // Destroyed colliders never send an exit event, so they are pruned here.
        m_overlaps.RemoveAll(o => o == null);
        m_overlaps.Add(other);
        SpotEnableCheck();
    }

    public void OnTriggerExit(Collider other)
    {
        if (m_parent == null || other.gameObject == m_parent.gameObject)
        {
            return;
        }
        m_overlaps.Remove(other);
        SpotEnableCheck();
    }

    public void SpotEnableCheck()
    {
        // Remove destroyed objects
        m_overlaps.RemoveAll(o => o == null);

        bool shouldEnable = m_onNav && m_overlaps.Count == 0 && m_claimer == null;

        // The count changes only on a transition, which keeps repeated checks from counting a spot
        // twice.
        if (shouldEnable == SpotEnabled)
        {
            return;
        }

        if (shouldEnable)
        {
            m_parent.m_freeAttackSpotCount++;
        }
        else
        {
            m_parent.m_freeAttackSpotCount--;
        }

        SpotEnabled = shouldEnable;
    }

    public void Claim(GameObject claimer)
    {
        if (m_claimer)
        {
            Debug.Log("double claimed target attack spot");
        }
        // A second claim is logged and then replaces the earlier claimer.
        m_claimer = claimer;
        SpotEnableCheck();
    }

    public void Release(GameObject claimer)
    {
        m_claimer = null;
        SpotEnableCheck();
    }
}
