using UnityEngine;

// Switches the listed objects off while the panel it sits on is up, and back on when told the panel was dismissed.
public class UIDisabler : MonoBehaviour
{
	public GameObject[] m_disabledObjects;

	void OnEnable()
	{
		SetObjectsActive(false);
	}

	public void PanelDismissed()
	{
		SetObjectsActive(true);
	}

	private void SetObjectsActive(bool bActive)
	{
		if (m_disabledObjects == null)
			return;

		foreach (GameObject obj in m_disabledObjects)
		{
			if (obj != null)
			{
				obj.SetActiveRecursively(bActive);
			}
		}
	}
}
