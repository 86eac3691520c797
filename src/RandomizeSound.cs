/*
 * Each time the object is enabled, it picks one clip at random for its audio source.
 */
using System;
using UnityEngine;

public class RandomizeSound : MonoBehaviour
{
    public AudioClip[] m_SoundSelection;

    private void OnEnable()
    {
        audio.clip = m_SoundSelection[UnityEngine.Random.Range(0, m_SoundSelection.Length)];
    }
}
