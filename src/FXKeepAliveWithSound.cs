/*
 * Keeps a one-shot effect object alive until its particles and sound have finished, then disables
 * or destroys it. While the emitter is still emitting, it turns off the animator's autodestruct
 * and stops emission, so this script decides when cleanup happens.
 */
using UnityEngine;

public class FXKeepAliveWithSound : MonoBehaviour
{
    public bool m_bOnlyDisable;
    void Update()
    {
        // hack for now, if autodestruct is on for particleanimator, tell it and particleemitter to exit immediately
        if (particleEmitter != null)
        {
            if (particleEmitter.emit)
            {
                ParticleAnimator anim = GetComponent<ParticleAnimator>();
                if (anim != null && anim.autodestruct)
                {
                    anim.autodestruct = false;
                    particleEmitter.emit = false;
                }
                // Returns for this frame so the remaining particles can die out before the sound
                // check runs.
                return;
            }
            else if (particleEmitter.particleCount > 0)
            {
                return;
            }
        }
        if (audio != null && audio.isPlaying) 
        {
            return;	
        }
        
        // Disabling instead of destroying lets a pool reuse the object.
        if( m_bOnlyDisable )
        {
            this.gameObject.SetActiveRecursively( false );
        } else {
            Destroy(this.gameObject);
        }
    }
}
