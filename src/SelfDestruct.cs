using UnityEngine;

// used for a few effects that need to clean themselves up some time after they end.
// clutters the hell out of things!
public class SelfDestruct : MonoBehaviour
{
    public float m_deathTime;		// time to kill self
    public bool m_bHideOnly;

    public delegate void OnDestroyDelegate();
    private OnDestroyDelegate m_del;

    public void SetOnDestroyDelegate(OnDestroyDelegate del)
    {
        m_del = del;
    }

    private void Update()
    {
        m_deathTime -= Time.deltaTime;
        if (m_deathTime <= 0.0f)
        {
            if( m_del != null )
            {
                m_del();
            }

            if (m_bHideOnly)
            {
                renderer.enabled = false;
                enabled = false;
            }
            else
            {
                Destroy(this.gameObject);
            }
        }
    }
}
