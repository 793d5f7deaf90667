/*
 * Serializable per-clip audio settings whose names and Inspector ranges match AudioSource fields;
 * source is hidden from the Inspector.
 */
using UnityEngine;

[System.Serializable]
public class Sound
{
    public string name;
    public AudioClip clip;

    [Range(0f, 1f)] public float volume = 1f;
    [Range(0.1f, 3f)] public float pitch = 1f;
    public bool loop;
    public int priority = 128;
    [Range(0f, 1f)] public float spatialBlend;
    public float minDistance = 1f, maxDistance = 500f;
    public AudioRolloffMode rollOff;

    [HideInInspector] public AudioSource source;
}
