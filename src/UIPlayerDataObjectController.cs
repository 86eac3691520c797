/*
 * Every frame reads an int from player data, under "extra" when m_bExtra is set. Once that value
 * reaches m_triggerValue, it activates m_thingsToActivate and deactivates m_thingsToDeactivate.
 * Below the value, the first group is deactivated and the second is left untouched.
 */
using UnityEngine;
using PowerTools;

public class UIPlayerDataObjectController : MonoBehaviour
{
	public bool m_bExtra;
    public string m_dataKey;
	public int m_triggerValue;
	private int m_lastValue;
	public GameObject[] m_thingsToActivate;
	public GameObject[] m_thingsToDeactivate;

	void Start()
	{
	}

	void Update()
	{
		if (m_bExtra)
			m_lastValue = PlayerUser.Instance.PlayerData["extra"][m_dataKey].AsInt();
		else
			m_lastValue = PlayerUser.Instance.PlayerData[m_dataKey].AsInt();

		foreach (GameObject OBJ in m_thingsToActivate)
		{
			if (m_lastValue >= this.m_triggerValue)
			{
				OBJ.SetActiveRecursively(true);
				continue;
			}
			OBJ.SetActiveRecursively(false);
		}

		foreach (GameObject OBJ in m_thingsToDeactivate)
		{
			if (m_lastValue >= m_triggerValue)
			{
				OBJ.SetActiveRecursively(false);
			}
			else
			{
				continue;
			}
		}


	}
}
