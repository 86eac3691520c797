/*
 * The other half of NavBlocker: the local box and the local-to-world matrix a shape is built
 * from. Without the override the box is the mesh's own bounds, mapped by its renderer's matrix
 * (FindMesh). With the override, or when the object has no mesh to measure, the box runs from
 * m_overrideMin to m_overrideMax in the object's own space, and the override stays on from then.
 */
using UnityEngine;

public partial class NavBlocker
{
    bool CreateBounds( out Bounds localBounds, out Matrix4x4 localToWorld, bool useOverride )
    {
        localToWorld = transform.localToWorldMatrix;

        if ( !useOverride )
        {
            Mesh mesh = FindMesh( ref localToWorld );
            if ( mesh != null )
            {
                localBounds = mesh.bounds;
                return false;
            }
        }

        localBounds = new Bounds();
        localBounds.SetMinMax( m_overrideMin, m_overrideMax );
        return true;
    }
}
