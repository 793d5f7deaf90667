// Stand-in for the Unity engine written for this project (no Unity source copied): audio, animator, renderers, canvas group.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public class AudioClip : Object
    {
        public AudioClip(string name) { this.name = name; }
    }

    public class AudioSource : MonoBehaviour
    {
        public AudioClip clip, lastClip;
        // Stand-in extra: every clip started, until the start program reads and clears them.
        [NonSerialized] public List<AudioClip> startedClips = new List<AudioClip>();
        public float volume = 1f, pitch = 1f, spatialBlend, minDistance = 1f, maxDistance = 500f, dopplerLevel = 1f;
        public int priority = 128;
        public bool loop, playOnAwake = true, isPlaying;
        public AudioRolloffMode rolloffMode;

        // As in Unity, a source that wakes enabled with a clip plays it when playOnAwake is set.
        private void Awake()
        {
            if (playOnAwake && clip && enabled)
                Play();
        }

        public void Play()
        {
            PlayOneShot(clip);
            isPlaying = true;
        }

        public void Stop() => isPlaying = false;

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            lastClip = clip;
            startedClips.Add(clip);
        }
    }

    public class Animator : Behaviour
    {
        [NonSerialized] private Dictionary<string, bool> bools = new Dictionary<string, bool>();

        public void SetBool(string name, bool value) => bools[name] = value;
    }

    public class Material : Object
    {
        private Dictionary<string, Color> colors = new Dictionary<string, Color>();
        internal Renderer owner;

        public Material() { }
        public Material(Material source)
        {
            if (source is null) return;
            name = source.name;
            colors = new Dictionary<string, Color>(source.colors);
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public void SetColor(string name, Color value) => colors[name] = value;
        public Color GetColor(string name) => colors.TryGetValue(name, out Color c) ? c : default;
    }

    public class Renderer : Behaviour
    {
        public Material sharedMaterial;

        // As in Unity, reading material gives this renderer its own copy of the shared one.
        public Material material
        {
            get
            {
                if (sharedMaterial is null || sharedMaterial.owner != this)
                    sharedMaterial = new Material(sharedMaterial) { owner = this };
                return sharedMaterial;
            }
            set => sharedMaterial = value;
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
    }

    public class MeshRenderer : Renderer { }

    public class CanvasGroup : Behaviour
    {
        private float alphaValue = 1f;

        public float alpha { get => alphaValue; set => alphaValue = Mathf.Clamp01(value); }
    }
}
