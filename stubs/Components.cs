// Stand-in for the Unity engine: the animator rule and plain state holders (no rendering, no sound).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal string state;
        /// The seconds spent in the state.
        public float normalizedTime { get; internal set; }
        public bool IsName(string name) => state == name;
    }

    /// <summary>
    /// Keeps its parameters. With no controller asset, layer 0's state is the bool parameter most
    /// recently set to true that is still true; a trigger still set when that leaves the state as
    /// it was makes a one-step state of its name. A change of state uses the triggers up. Any
    /// other layer is always in state "None".
    /// </summary>
    public class Animator : Behaviour
    {
        Dictionary<string, bool> bools = new Dictionary<string, bool>();
        Dictionary<string, float> floats = new Dictionary<string, float>();
        HashSet<string> triggers = new HashSet<string>();
        List<string> raised = new List<string>();
        string state = "";
        float stateTime;

        public void SetBool(string name, bool value)
        {
            bools[name] = value;
            if (!value) return;
            raised.Remove(name);
            raised.Add(name);
        }
        public bool GetBool(string name) => bools.TryGetValue(name, out bool v) && v;
        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out float v) ? v : 0;
        public void SetTrigger(string name) => triggers.Add(name);
        public void ResetTrigger(string name) => triggers.Remove(name);

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => layerIndex == 0
            ? new AnimatorStateInfo { state = state, normalizedTime = stateTime }
            : new AnimatorStateInfo { state = "None" };

        internal void Tick(float dt)
        {
            string next = raised.LastOrDefault(GetBool) ?? "";
            if (next == state && triggers.Count > 0) next = triggers.First();
            if (next != state) triggers.Clear();
            stateTime = next == state ? stateTime + dt : 0;
            state = next;
        }

        internal override Component CopyFor()
        {
            var a = (Animator)base.CopyFor();
            a.bools = new Dictionary<string, bool>(bools);
            a.floats = new Dictionary<string, float>(floats);
            a.triggers = new HashSet<string>(triggers);
            a.raised = new List<string>(raised);
            return a;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        public Material(string name) { this.name = name; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Color GetColor(string name) => colors.TryGetValue(name, out Color c) ? c : default;
        public void SetColor(string name, Color value) => colors[name] = value;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material[] materials = new Material[0];
        public Material material { get => materials[0]; set => materials = new[] { value }; }
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }

    public class Light : Behaviour
    {
        public Color color = new Color(1, 1, 1);
        public float intensity = 1;
        public float range = 10;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60;
        /// The first enabled camera on an active object tagged "MainCamera".
        public static Camera main => Host.Live<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.tag == "MainCamera");
    }

    public class AudioClip : Object
    {
        public AudioClip(string name) { this.name = name; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;
        public bool loop;
        public bool playOnAwake = true;
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = clip != null;
        void Awake() { if (playOnAwake && enabled) Play(); }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }

    public class Font : Object
    {
        public Font(string name) { this.name = name; }
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Color color = new Color(1, 1, 1);
    }

    public class Text : Behaviour
    {
        public string text = "";
        public Font font;
    }
}
