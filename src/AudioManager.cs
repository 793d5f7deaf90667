/*
 * Turns an inspector-configured list of Sound entries into AudioSource components on this object
 * and plays or stops them by name. When flagged as global, the first such instance becomes the
 * shared static instance and survives scene loads, while later global instances destroy themselves
 * before creating any sources. Play and Stop rely on Awake having filled in each Sound's source.
 */
using UnityEngine;
using UnityEngine.Audio;

public class AudioManager : MonoBehaviour
{
    public static AudioManager instance = null;

    public bool isGlobalAudioManager = false;

    public Sound[] sounds;

    void Awake()
    {
        //Setup Global Singleton Audio Manager
        if(isGlobalAudioManager)
        {
            if(instance == null)
            {
                instance = this;

                DontDestroyOnLoad(transform.gameObject);
            }
            else
            {
                Destroy(gameObject);
                // Returning here keeps the duplicate from adding AudioSources to an object that is
                // being destroyed.
                return;
            }
        }

        //Sound Init
        foreach(Sound sound in sounds)
        {
            sound.source = gameObject.AddComponent<AudioSource>();

            sound.source.playOnAwake = false;

            sound.source.clip = sound.clip;

            sound.source.volume = sound.volume;
            
            sound.source.pitch = sound.pitch;

            sound.source.loop = sound.loop;

            sound.source.priority = sound.priority;

            sound.source.spatialBlend = sound.spatialBlend;

            sound.source.minDistance = sound.minDistance;

            sound.source.maxDistance = sound.maxDistance;

            sound.source.rolloffMode = sound.rollOff;

            // Doppler is forced off for every source, whatever the Sound's other settings.
            sound.source.dopplerLevel = 0f;
        }
    }

    public void Play(string name)
    {
        // Lookup is a linear search by exact, case-sensitive name; if names repeat, the first
        // match wins.
        Sound sound = System.Array.Find(sounds, sound => sound.name == name);

        if(sound == null)
        {
            UnityEngine.Debug.LogWarning("Sound: " + name + " not found!");
            return;
        }

        sound.source.Play();
    }

    public void Stop(string name)
    {
        Sound sound = System.Array.Find(sounds, sound => sound.name == name);

        if(sound == null)
        {
            UnityEngine.Debug.LogWarning("Sound: " + name + " not found!");
            return;
        }

        sound.source.Stop();
    }

    public void StopAllLoops()
    {
        foreach(Sound sound in sounds)
        {
            if(sound.loop)
            {
                sound.source.Stop();
            }
        }
    }
}
