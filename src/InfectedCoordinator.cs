/*
 * Spawns a copy of m_testZombie at a random ground position each time spawnTime seconds pass.
 */
using UnityEngine;
using System;

public class InfectedCoordinator : MonoBehaviour {

	public float spawnTime;
	private float timer;

	public GameObject m_testZombie;
	void Start () {
		timer = 0;
	}
	void Update () {
		timer += Time.deltaTime;
		if (timer > spawnTime) {
			timer = 0;
			// Integer Range excludes its maximum, so x and z fall in -500 to 499.
			Instantiate(m_testZombie, new Vector3 (UnityEngine.Random.Range (-500, 500), 0.1f, UnityEngine.Random.Range (-500, 500)), transform.rotation);
		}
	}
}
