/*
 * Child trigger sphere of a NavDeflector, sized to the deflector's m_nearness. It reports other
 * deflectors entering or leaving that radius to the parent.
 */
using UnityEngine;

public class NavDeflectorArea : MonoBehaviour
{
    private NavDeflector m_parentDeflector = null;

    public void AttachToDeflector(NavDeflector parentDeflector)
    {
        transform.parent = parentDeflector.transform;
        m_parentDeflector = parentDeflector;

        // A kinematic rigidbody lets trigger events fire without the object being driven by
        // physics.
        Rigidbody rb = gameObject.AddComponent(typeof(Rigidbody)) as Rigidbody;
        rb.isKinematic = true;

        SphereCollider sc = gameObject.AddComponent(typeof(SphereCollider)) as SphereCollider;
        sc.radius = m_parentDeflector.m_nearness;
        sc.isTrigger = true;
    }

    void OnTriggerEnter(Collider other)
    {
        // Only other deflector areas count. Their parent transform is expected to carry the
        // NavDeflector.
        if (other.GetComponent<NavDeflectorArea>() == null) return;

        NavDeflector otherDeflector = other.transform.parent.GetComponent<NavDeflector>();

        m_parentDeflector.OnChildTriggerEnter(otherDeflector);
    }

    void OnTriggerExit(Collider other)
    {
        if (other.GetComponent<NavDeflectorArea>() == null) return;

        NavDeflector otherDeflector = other.transform.parent.GetComponent<NavDeflector>();

        m_parentDeflector.OnChildTriggerExit(otherDeflector);
    }
}
