/*
 * Drives the single-player campaign map. It tracks a hovered district index, moves the camera over
 * the campaign area, refreshes the lock state of district children under "NYC_campaign", fades a
 * point light with coroutines and starts missions. currentDistrict is -1 when nothing is hovered,
 * and the methods that index with it check its range first. The flash helpers find objects by the
 * district GameObject's name under CampaignPanel and blink their renderers.
 */
using UnityEngine;
using System.Collections;

public class UISinglePlayerMap : MonoBehaviour
{

    public SkyCam m_camera;

    public SpriteText m_levelNameLabel;
    public SpriteText m_levelDescLabel;

	public GameObject campaign;
	public float campaignFocusHeight;


    // Every NYC District has the set of markers it is associated with
    // As well as regular meshes
    public UISinglePlayerDistrict[] m_district;


    // Darken the szene when pressing the map icon
    public GameObject cameraPointLight;
    public float lightFadeDuration;
    /// <summary>
    /// Holds the intensity from before the first fade-out; lightValueSaved keeps later TurnOffLight
    /// calls from overwriting it with an already dimmed value.
    /// </summary>
    private float savedLightValue;
    private bool lightValueSaved;

	public GameObject CampaignPanel;

	public Material lockedDistrictMat;
	public Material unlockedDistrictMat;
	public Material currenctDistrictMat;
	
	
	// These can be manupulated in code
	[HideInInspector]
	public UISinglePlayerMission m_overrideMission;	// Diff from default (simple) missions
	[HideInInspector]
	public int currentDistrict = -1; // something must be hovered over


    public UISinglePlayerDistrict GetCurrentDistrict()
    {
        // Any out-of-range index, including the default -1, returns null.
        if ((currentDistrict >= 0) && (currentDistrict < m_district.Length))
        {
            return m_district[currentDistrict];
        }
        else
            return null;
    }
	
	public UISinglePlayerDistrict GetFurthestDistrict()
	{
		// Scans from last to first and returns the highest-indexed unlocked district, so
		// m_district order decides which one counts as furthest; returns null when all are locked.
		for (int i = m_district.Length-1; i >= 0; i--)
		{
			if ( ! m_district[i].m_districtInfo.IsLocked() )
				return m_district[i];
		}
		
		return null;
	}

	public void FocusCampaignMap()
	{
		Vector3 pos = campaign.transform.position;
		// Keeps the campaign object's x and z and replaces only the height.
		pos.y = campaignFocusHeight;
		m_camera.SetTargetPos(pos);
		
		GameObject panel = transform.Find("NYC_campaign").gameObject;
		
		
		foreach( Transform child in panel.transform )
		{
			// Every direct child of NYC_campaign must carry a UISinglePlayerDistrict component.
			child.gameObject.GetComponent<UISinglePlayerDistrict>().CheckDistrictLocked();
		}
	}
	
	public void RefeshDistrictLockStatus()
	{
		GameObject panel = transform.Find("NYC_campaign").gameObject;
		
		foreach( Transform child in panel.transform )
		{
			child.gameObject.GetComponent<UISinglePlayerDistrict>().CheckDistrictLocked();
		}
	}
	

    public void OnStart()
    {
    }

    public void TurnOffLight()
    {
        if (!lightValueSaved)
        {
            savedLightValue = cameraPointLight.light.intensity;
            lightValueSaved = true;
        }
        // Fades from the current intensity, so a call made during a fade starts from the partly
        // dimmed value.
        StartCoroutine(LerpLightValue(cameraPointLight.light.intensity, 0f));
    }

    public void TurnOnLight()
    {
        // If TurnOffLight was never called, savedLightValue is still 0 and this fade leaves the
        // light dark.
        StartCoroutine(LerpLightValue(0f, savedLightValue));
    }


    public IEnumerator LerpLightValue(float start, float end)
    {
        float t = 0.0f;
        // For example, a duration of 0.5 gives a rate of 2, so t reaches 1 after about 0.5
        // seconds. t can pass 1 on the last frame, but Mathf.Lerp clamps it, so the last value set
        // is end.
        float rate = 1.0f / lightFadeDuration;

        while (t < 1.0f)
        {
            t += Time.deltaTime * rate;
            cameraPointLight.light.intensity = Mathf.Lerp(start, end, t);
            yield return null;
        }

    }

    public void UseDefaultUnits()
    {
		if ((currentDistrict >= 0) && (currentDistrict < m_district.Length))
		{
			UISinglePlayerDistrict district = m_district[currentDistrict];
			district.SelectedMission.ApplySuggestedUnits();
		}
    }

    public void MissionStartPressed()
    {
		// An override mission takes priority over the hovered district's selection.
		if (m_overrideMission != null)
        {
			m_overrideMission.StartMission();
        }
        else if ((currentDistrict >= 0) && (currentDistrict < m_district.Length))
        {
			UISinglePlayerDistrict district = m_district[currentDistrict];
        	district.StartSelectedMission();
        }
    }
	
	// Display Flash Icon
	public void FlashDistrictLockIcon(int districtNum)
	{
		string districtName = m_district[districtNum].gameObject.name;
		// Requires a child with the district's GameObject name under CampaignPanel, which in turn
		// holds a "Lock" object with a renderer.
		GameObject lockIcon = CampaignPanel.transform.Find(districtName).gameObject.transform.Find("Lock").gameObject;
		
		StartCoroutine(FlashObject(lockIcon));
	}
	
	public void FlashDistrictButton(int districtNum)
	{
		string districtName = m_district[districtNum].gameObject.name;
		GameObject districtButton = CampaignPanel.transform.Find(districtName).transform.Find("districtMesh").gameObject;
		GameObject districtText = districtButton.transform.parent.Find("districtText").gameObject;
		StartCoroutine(FlashObjectFast(districtButton));
		StartCoroutine(FlashObjectFast(districtText));
	}

	
	/// <summary>
	/// Three off/on cycles of 0.1 seconds each, about 0.6 seconds in all, ending visible.
	/// </summary>
	public IEnumerator FlashObject(GameObject obj)
	{
		obj.renderer.enabled = false;
		yield return new WaitForSeconds(.1f);
		obj.renderer.enabled = true;
		yield return new WaitForSeconds(.1f);
		obj.renderer.enabled = false;
		yield return new WaitForSeconds(.1f);
		obj.renderer.enabled = true;
		yield return new WaitForSeconds(.1f);
		obj.renderer.enabled = false;
		yield return new WaitForSeconds(.1f);
		obj.renderer.enabled = true;
		yield return new WaitForSeconds(.1f);
	}
	
	public IEnumerator FlashObjectFast(GameObject obj)
	{
		// Same pattern as FlashObject at 0.05 seconds per step, about 0.3 seconds in all.
		float fastSpeedWait = .05f;
		
		obj.renderer.enabled = false;
		yield return new WaitForSeconds(fastSpeedWait);
		obj.renderer.enabled = true;
		yield return new WaitForSeconds(fastSpeedWait);
		obj.renderer.enabled = false;
		yield return new WaitForSeconds(fastSpeedWait);
		obj.renderer.enabled = true;
		yield return new WaitForSeconds(fastSpeedWait);
		obj.renderer.enabled = false;
		yield return new WaitForSeconds(fastSpeedWait);
		obj.renderer.enabled = true;
		yield return new WaitForSeconds(fastSpeedWait);
	}

}
