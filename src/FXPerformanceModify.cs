using UnityEngine;

public class FXPerformanceModify : MonoBehaviour
{
    public float[] m_cullDistance = new float[] { 30.0f, 50.0f, 75.0f, 100.0f, 200.0f, 1000.0f };
    public float[] m_emitPercentage = new float[] { 0.25f, 0.25f, 0.5f, 0.75f, 1.0f, 1.0f }; //VeryLow,Low,Medium,High,VeryHigh,Ultra
    private ParticleEmitter m_emitter;
    private ParticleRenderer m_rend;
    private QualityLevel m_currLevel;
    private float m_origEmitMin, m_origEmitMax;

    // Use this for initialization
    void Start()
    {
        m_emitter = GetComponent<ParticleEmitter>();
        m_origEmitMin = m_emitter.minEmission;
        m_origEmitMax = m_emitter.maxEmission;

        m_rend = GetComponent<ParticleRenderer>();
        SetByQuality();
    }

    void SetByQuality()
    {
        QualityLevel qual = QualitySettings.currentLevel;
        m_emitter.maxEmission = m_origEmitMax * m_emitPercentage[(int)qual];
        m_emitter.minEmission = m_origEmitMin * m_emitPercentage[(int)qual];
        m_currLevel = qual;
    }

    // Update is called once per frame
    void Update()
    {
        QualityLevel qual = QualitySettings.currentLevel;

        if (Camera.main == null)
        {
            // For some reason, the main camera gets destroyed between levels! This is a bad solution, but prevents constant errors until that problem is fixed.
            return;
        }

        if (m_currLevel != qual)
	    {
		    SetByQuality();
	    }
	    if( Mathf.Abs(Camera.main.transform.position.y - transform.position.y) > m_cullDistance[(int)qual] )
	    {
		    // don't draw
		    m_rend.enabled = false;
	    } else {
		    m_rend.enabled = true;
	    }
    }
}
