/*
 * Shows a smoothed frames-per-second count while the debug FPS flag is set, and hides the text
 * otherwise.
 */
using UnityEngine;

public class HUDFPS : MonoBehaviour
{
    public SpriteText m_sprite;
    private float m_avgDT = 0.0f;

    void Start()
    {

    }

    void Update()
    {
        if (InfectedDebug.m_bDebugShowFPS)
        {
            if (m_sprite.IsHidden()) m_sprite.Hide(false);
            // Keeps a running average that weights each new frame by 1/30. For example, an average
            // of 0.02 and a 0.05 s frame give 0.021, shown as 47.
            m_avgDT = (m_avgDT * 29.0f + Time.deltaTime) / 30.0f;
            int fps = (int)(1.0f / m_avgDT);
            if (m_sprite.text != fps.ToString())
            {
                m_sprite.Text = fps.ToString();
            }

        }
        else
        {
            if (!m_sprite.IsHidden()) m_sprite.Hide(true);
        }
    }
}
