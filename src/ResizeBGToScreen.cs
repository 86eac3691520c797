/*
 * Stretches this object's X scale to the screen aspect relative to a 3:2 base. For example, 16:9
 * gives 1.778 / 1.5 ≈ 1.185. The scale is applied again after 1 s and after 3 more seconds, to
 * pick up screen-size changes after enable.
 */
using System.Collections;
using UnityEngine;


public class ResizeBGToScreen : MonoBehaviour
{
	//
	// MonoBehaviour Functions
	//

	void Start()
	{
	}

	void Update()
	{
	}

	void OnEnable()
	{
		StartCoroutine(SetBGAspectRatio());
	}

	public IEnumerator SetBGAspectRatio()
	{

		float standardRatio = 1.5f;
		float currentRatio = ((float)Screen.width / (float)Screen.height);
		float aspectDelta = currentRatio / standardRatio;

		transform.localScale = new Vector3(aspectDelta, 1, 1);

		// The waits use scaled time, so a zero time scale delays the reapplication.
		yield return new WaitForSeconds(1.0f);
		currentRatio = ((float)Screen.width / (float)Screen.height);
		aspectDelta = currentRatio / standardRatio;

		transform.localScale = new Vector3(aspectDelta, 1, 1);

		yield return new WaitForSeconds(3.0f);
		currentRatio = ((float)Screen.width / (float)Screen.height);
		aspectDelta = currentRatio / standardRatio;

		transform.localScale = new Vector3(aspectDelta, 1, 1);
	}
}
