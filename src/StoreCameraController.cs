/*
 * Swings the store camera back and forth between two anchor transforms. Each MoveToNewPos call
 * starts a coroutine that lerps from the camera's current position to the current target. The
 * target then flips, and moveTime is halved on the way to positionObj2 and doubled on the way
 * back.
 */
using UnityEngine;
using System.Collections;

public class StoreCameraController : MonoBehaviour {
    public Transform storeCamera;
    public Transform positionObj1;
    public Transform positionObj2;
    public Transform targetObj;
    public Transform startingPos;

    public float moveTime = 0.0f;

    public Transform m_custNewStuff;
    public Transform m_attackerNewStuff;
    public Transform m_blockadeNewStuff;

	// Use this for initialization
	void Start () {
        storeCamera.position = positionObj2.position;
        targetObj = positionObj1;
	}
	
	// Update is called once per frame
	void Update () {
	}

    public void MoveToNewPos()
    {
        Debug.Log("starting move");

        startingPos = storeCamera;
        // The coroutine runs until its first yield during this call, so its rate uses moveTime
        // before the halving or doubling below.
        StartCoroutine(LerpCameraPos(startingPos.position, targetObj.position));

        if (targetObj == positionObj1)
        {
            targetObj = positionObj2;
            moveTime = moveTime / 2;
        }
        else
        {
            targetObj = positionObj1;
            moveTime = moveTime * 2;
        }
    }

    public IEnumerator LerpCameraPos(Vector3 start, Vector3 end)
    {
        float t = 0f;
        // moveTime must be positive. With moveTime 2, t gains deltaTime / 2 each frame, so the
        // move takes about 2 seconds.
        float rate = 1.0f / moveTime;

        while (t < 1)
        {
            t += Time.deltaTime * rate;
            storeCamera.position = Vector3.Lerp(start, end, t);
            yield return null;
        }
    }
}
