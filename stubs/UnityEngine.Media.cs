// Stand-in for the Unity 4 engine's renderer, sound, animation, input and resource parts
// (UnityEngine), as far as the game's scripts call them. Nothing is drawn: the state is kept for a
// host to show, and each sound that starts is printed, as a speaker would make it heard.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName)
        {
        }
    }

    public enum KeyCode
    {
        None,
        Backspace,
        Return,
        Escape,
        Space,
        C,
        UpArrow,
        DownArrow,
        RightArrow,
        LeftArrow,
        LeftControl
    }

    public static class Time
    {
        internal static double _time;

        public static float time { get { return (float)_time; } }
        public static float deltaTime { get; internal set; }
    }

    /// <summary>
    /// Keys are KeyCode names or names such as "joystick button 0"; a host feeds them.
    /// </summary>
    public static class Input
    {
        static readonly HashSet<string> _held = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        static readonly HashSet<string> _down = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, float> _axes = new Dictionary<string, float>();
        static bool _mouseDown;

        public static string inputString { get; private set; } = "";

        public static bool GetKey(KeyCode key) { return GetKey(key.ToString()); }
        public static bool GetKey(string name) { return _held.Contains(name); }
        public static bool GetKeyDown(KeyCode key) { return GetKeyDown(key.ToString()); }
        public static bool GetKeyDown(string name) { return _down.Contains(name); }
        public static bool GetMouseButtonDown(int button) { return button == 0 && _mouseDown; }

        public static float GetAxisRaw(string axisName)
        {
            float value;
            return _axes.TryGetValue(axisName, out value) ? value : 0f;
        }

        /// <summary>
        /// Host input: a key goes down or up. Return also enters '\n' and Backspace '\b'.
        /// </summary>
        public static void SetKey(string name, bool held)
        {
            if (!held)
            {
                _held.Remove(name);
                return;
            }
            if (!_held.Add(name))
                return;

            _down.Add(name);
            if (string.Equals(name, "Return", StringComparison.OrdinalIgnoreCase))
                inputString += "\n";
            else if (string.Equals(name, "Backspace", StringComparison.OrdinalIgnoreCase))
                inputString += "\b";
        }

        public static void SetAxis(string axisName, float value) { _axes[axisName] = value; }
        public static void Type(string text) { inputString += text; }
        public static void Click() { _mouseDown = true; }

        internal static void EndFrame()
        {
            _down.Clear();
            _mouseDown = false;
            inputString = "";
        }

        internal static void Clear()
        {
            EndFrame();
            _held.Clear();
            _axes.Clear();
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
    }

    public static class Resources
    {
        internal static readonly Dictionary<string, Object> _assets = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object
        {
            Object asset;
            return _assets.TryGetValue(path, out asset) ? asset as T : null;
        }

        /// <summary>
        /// What a Resources folder does in the editor; not part of the Unity API.
        /// </summary>
        public static void Register(string path, GameObject asset)
        {
            Engine.MakeAsset(asset);
            _assets[path] = asset;
        }
    }

    public static class GL
    {
        public static void IssuePluginEvent(int eventID)
        {
        }
    }

    public class Mesh : Object
    {
        Vector2[] _uv = new Vector2[0];

        public Vector2[] uv
        {
            get { return (Vector2[])_uv.Clone(); }
            set { _uv = (Vector2[])value.Clone(); }
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();

        public void SetColor(string propertyName, Color color) { _colors[propertyName] = color; }

        public Color GetColor(string propertyName)
        {
            Color color;
            return _colors.TryGetValue(propertyName, out color) ? color : Color.black;
        }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material material { get; set; }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class RenderTexture : Object
    {
        static int _count;
        readonly IntPtr _nativePtr = new IntPtr(0x1000 + ++_count);

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; private set; }
        public int height { get; private set; }

        public IntPtr GetNativeTexturePtr() { return _nativePtr; }
    }

    public class Camera : Behaviour
    {
        public RenderTexture targetTexture { get; set; }
    }

    public class TextMesh : Component
    {
        public string text { get; set; }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    /// <summary>
    /// Particles live startLifetime seconds after Play.
    /// </summary>
    public class ParticleSystem : Component
    {
        [NonSerialized]
        float _playTime = float.NegativeInfinity;

        public float startLifetime { get; set; } = 5f;

        public void Play() { _playTime = Time.time; }

        public bool IsAlive(bool withChildren)
        {
            ParticleSystem[] systems = withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
            return systems.Any(s => Time.time < s._playTime + s.startLifetime);
        }
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }

    public class AudioSource : Behaviour
    {
        static readonly List<AudioSource> _startedThisFrame = new List<AudioSource>();
        [NonSerialized]
        bool _playing;
        [NonSerialized]
        float _startTime;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;

        /// <summary>
        /// False once a clip that does not loop has run its length, or after Stop.
        /// </summary>
        public bool isPlaying
        {
            get { return _playing && clip != null && (loop || Time.time - _startTime < clip.length); }
        }

        public void Play()
        {
            _playing = true;
            _startTime = Time.time;
            _startedThisFrame.Add(this);
        }

        /// <summary>
        /// Prints each clip started this frame that is still playing at its end, as it is heard.
        /// </summary>
        internal static void ReportStarted()
        {
            foreach (AudioSource source in _startedThisFrame.Where(s => s != null && s.isPlaying))
                Console.WriteLine("[sound] " + source.clip.name + (source.loop ? " (loop)" : ""));
            _startedThisFrame.Clear();
        }

        public void Stop() { _playing = false; }
    }

    /// <summary>
    /// Stand-in only: an animation's name and length; the engine reads them from the model's curves.
    /// </summary>
    public class AnimationClip : Object
    {
        public float length { get; set; }
    }

    public class AnimationState
    {
        internal bool _playing;
        internal float _startTime;

        public string name { get; internal set; }
        public float length { get; internal set; }
        public int layer { get; set; }
    }

    public class Animation : Behaviour
    {
        List<AnimationClip> _clips = new List<AnimationClip>();
        [NonSerialized]
        readonly Dictionary<string, AnimationState> _states = new Dictionary<string, AnimationState>();

        public bool playAutomatically { get; set; } = true;

        public AnimationState this[string name]
        {
            get
            {
                AnimationState state;
                if (!_states.TryGetValue(name, out state))
                {
                    AnimationClip clip = _clips.FirstOrDefault(c => c.name == name);
                    if (clip == null)
                        return null;
                    _states[name] = state = new AnimationState { name = name, length = clip.length };
                }
                return state;
            }
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            clip.name = newName;
            _clips.Add(clip);
        }

        /// <summary>
        /// Plays a clip once from its start, stopping the others on its layer.
        /// </summary>
        public bool Play(string animation)
        {
            AnimationState state = this[animation];
            if (state == null)
                return false;

            foreach (AnimationState other in _states.Values.Where(s => s.layer == state.layer))
                other._playing = false;
            state._playing = true;
            state._startTime = Time.time;
            return true;
        }

        public bool IsPlaying(string name)
        {
            AnimationState state = this[name];
            return state != null && state._playing && Time.time - state._startTime < state.length;
        }

        public void Stop()
        {
            foreach (AnimationState state in _states.Values)
                state._playing = false;
        }

        public void Stop(string name)
        {
            AnimationState state = this[name];
            if (state != null)
                state._playing = false;
        }
    }
}
