// Stand-in for Unity's Animator, AudioSource, AudioMixer, Camera, CanvasGroup, ParticleSystem,
// Renderer/TrailRenderer and Material: each keeps what it is given. Does NOT animate, play sound,
// emit particles or render. Animator: the host may attach an animation event to a trigger (AddEvent).
// Camera.ScreenPointToRay: a ray from above, straight down through (x, 0, y); no projection.
// AudioMixer prints each level set (Debug.Log).
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Animator : Behaviour
    {
        class AnimEvent { public string trigger; public string message; public float delay; }

        Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        List<AnimEvent> m_Events = new List<AnimEvent>();
        int m_TriggerCount;

        public float speed { get; set; } = 1f;

        // Stand-in: when `trigger` is set, `message` is sent to this object `delay` simulated seconds
        // later, if it is still alive and active and no other trigger was set meanwhile (the state
        // carrying the event was left).
        public void AddEvent(string trigger, string message, float delay)
        {
            m_Events.Add(new AnimEvent { trigger = trigger, message = message, delay = delay });
        }

        public void SetTrigger(string name)
        {
            int count = ++m_TriggerCount;
            foreach (var e in m_Events)
            {
                if (e.trigger != name)
                    continue;
                string message = e.message;
                Host.Schedule(e.delay, () =>
                {
                    if (this != null && enabled && gameObject.activeInHierarchy && m_TriggerCount == count)
                        gameObject.SendMessage(message, null, SendMessageOptions.DontRequireReceiver);
                });
            }
        }

        public void SetFloat(string name, float value) { m_Floats[name] = value; }
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float pitch { get; set; } = 1f;
        // Stand-in: true from Play() until Stop(); a clip never ends by itself.
        public bool isPlaying { get; private set; }

        public void Play() { isPlaying = true; }
        public void PlayOneShot(AudioClip clip) { }
    }

    public sealed class Camera : Behaviour
    {
        // The first enabled camera tagged "MainCamera" on an active object, else the first enabled one.
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (var c in FindObjectsOfType<Camera>())
                {
                    if (!c.enabled)
                        continue;
                    if (c.CompareTag("MainCamera"))
                        return c;
                    if (first == null)
                        first = c;
                }
                return first;
            }
        }

        public static Camera current { get { return main; } }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            return new Ray(new Vector3(pos.x, 100f, pos.y), Vector3.down);
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
    }

    public sealed class ParticleSystem : Component
    {
        public void Play() { }
        public void Stop() { }
        public void Clear() { }
    }

    public class Renderer : Component
    {
        Material m_Material;

        public bool enabled { get; set; } = true;

        // Unity gives each renderer its own material on first access; so does this.
        public Material material
        {
            get { return m_Material != null ? m_Material : (m_Material = new Material()); }
            set { m_Material = value; }
        }
    }

    public sealed class TrailRenderer : Renderer
    {
        public void Clear() { }
    }

    public class Material : Object
    {
        public Color color { get; set; } = Color.white;

        public bool HasProperty(string name) { return name == "_Color"; }
    }
}

namespace UnityEngine.Audio
{
    // Stand-in: exposed parameters are whatever was set; each level set goes to Debug.Log.
    public class AudioMixer : Object
    {
        Dictionary<string, float> m_Values = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            Debug.Log("mixer " + name + " " + value + " dB");
            m_Values[name] = value;
            return true;
        }

        // Stand-in reader (Unity's GetFloat): false if never set.
        public bool GetFloat(string name, out float value)
        {
            return m_Values.TryGetValue(name, out value);
        }
    }
}
