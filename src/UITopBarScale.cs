/*
 * Stretches the top bar vertically to match the screen's aspect ratio. It then moves the
 * experience, medal, ziomond and zollar groups onto their anchor points. The fit is applied right
 * after Awake, again after 1 second and again 4 seconds later.
 */
using UnityEngine;
using System.Collections;

public class UITopBarScale : MonoBehaviour {
	
	public GameObject m_topBarBG;
	public GameObject m_expBarGroup;
	public GameObject m_expBarGroupPoint;
	public GameObject m_medalGroup;
	public GameObject m_medalGroupPoint;
	public GameObject m_ziomondsGroup;
	public GameObject m_ziomondsGroupPoint;
	public GameObject m_zollarsGroup;
	public GameObject m_zollarsGroupPoint;
	
	void Awake () 
	{
		StartCoroutine(StartScale());
	}
	
	void OnDestroy()
	{
		m_topBarBG = null;
		m_expBarGroup = null;
		m_expBarGroupPoint = null;
		m_medalGroup = null;
		m_medalGroupPoint = null;
		m_ziomondsGroup = null;
		m_ziomondsGroupPoint = null;
		m_zollarsGroup = null;
		m_zollarsGroupPoint = null;
	}
	
	public IEnumerator StartScale()
	{
		ScaleBarToScreen();
		yield return new WaitForSeconds(1.0f);
		ScaleBarToScreen();
		yield return new WaitForSeconds(4.0f);
		ScaleBarToScreen();
	}
	
	 /// <summary>
	 /// The factor is the screen ratio divided by 1.5. A 1136x640 screen gives 1.775 / 1.5 ≈ 1.18,
	 /// and a 3:2 screen gives exactly 1. Each group is then given the world position of its anchor
	 /// object as measured after the rescale.
	 /// </summary>
	 public void ScaleBarToScreen()
    {
        float origLongSide = 1.5f;
		
		float ratio = (float)Screen.width/(float)Screen.height;
		float newScaleRatio = ratio/origLongSide;
		
        transform.localScale = new Vector3(1,newScaleRatio,1);
		
		m_expBarGroup.transform.position = m_expBarGroupPoint.transform.position;
		m_medalGroup.transform.position = m_medalGroupPoint.transform.position;
		m_ziomondsGroup.transform.position = m_ziomondsGroupPoint.transform.position;
		m_zollarsGroup.transform.position = m_zollarsGroupPoint.transform.position;
    }
	
	void Update () {
	
	}
}
