// Stand-in for the Unity engine's navigation, animation, audio and drawing components. There is
// no renderer: materials keep their values, and a played sound is printed as `sound: <clip>`.
using System;
using System.Collections.Generic;

namespace UnityEngine.AI
{
    // Open ground, no mesh: an agent with a path moves straight to its destination.
    public class NavMeshAgent : Behaviour, IFrameUpdate
    {
        public float speed = 3.5f;
        public float stoppingDistance;
        public bool isStopped;
        public bool hasPath { get; private set; }
        Vector3 target;

        public Vector3 destination { get => target; set => SetDestination(value); }
        public float remainingDistance => hasPath ? Vector3.Distance(transform.position, target) : 0;

        public bool SetDestination(Vector3 position)
        {
            target = position;
            hasPath = true;
            return true;
        }

        public bool Warp(Vector3 position)
        {
            transform.position = position;
            target = position;
            hasPath = false;
            return true;
        }

        void IFrameUpdate.Tick(float deltaTime)
        {
            if (isStopped || !hasPath) return;
            Vector3 way = target - transform.position;
            way.y = 0;
            if (way.magnitude > 1e-4f) transform.rotation = Quaternion.LookRotation(way);
            // Unlike Unity's agent, this one ignores stoppingDistance and acceleration, faces its
            // way at once and moves until it stands exactly on the target.
            transform.position = Vector3.MoveTowards(transform.position, target, speed * deltaTime);
            if (transform.position == target) hasPath = false;
        }
    }

    // A marker: the stand-in has no navigation mesh to carve.
    public class NavMeshObstacle : Behaviour { }
}

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        public float normalizedTime;
        internal string state;
        public bool IsName(string name) => state == name;
    }

    public class Animator : Behaviour, IFrameUpdate
    {
        string state;
        float stateTime;

        public void Play(string stateName)
        {
            if (stateName == state) return;
            state = stateName;
            stateTime = 0;
        }

        /// <summary>
        /// normalizedTime here counts seconds since the state began, where Unity gives the fraction
        /// of the clip played.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { normalizedTime = stateTime, state = state };
        internal string State => state;

        void IFrameUpdate.Tick(float deltaTime) => stateTime += deltaTime;
    }

    public class AudioClip : Object
    {
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) => new AudioClip { name = name };
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool playOnAwake = true;

        public void Play()
        {
            if (clip != null && isActiveAndEnabled) Console.WriteLine("sound: " + clip.name);
        }

        // Plays on awake, and when enabled later, as the engine does.
        internal override void OnEnable()
        {
            if (playOnAwake && enabled) Play();
        }
    }

    public class AudioListener : Behaviour { }

    public class Shader : Object
    {
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Shader shader;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (var pair in source.values) values[pair.Key] = pair.Value;
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public void SetColor(string property, Color value) => values[property] = value;
        public void SetFloat(string property, float value) => values[property] = value;
        public void SetVector(string property, Vector3 value) => values[property] = value;
        public Color GetColor(string property) => values.TryGetValue(property, out object v) ? (Color)v : Color.clear;
        public float GetFloat(string property) => values.TryGetValue(property, out object v) ? (float)v : 0;
        public Vector3 GetVector(string property) => values.TryGetValue(property, out object v) ? (Vector3)v : Vector3.zero;
    }

    // A renderer's material and materials are its own copies, named `<name> (Instance)`.
    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material[] m_Materials = new Material[0];
        bool instanced;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public Material sharedMaterial { get => m_Materials.Length > 0 ? m_Materials[0] : null; set => sharedMaterials = new[] { value }; }
        public Material[] sharedMaterials { get => (Material[])m_Materials.Clone(); set { m_Materials = (Material[])value.Clone(); instanced = false; } }
        public Material material { get => materials.Length > 0 ? m_Materials[0] : null; set => sharedMaterial = value; }

        public Material[] materials
        {
            get
            {
                if (!instanced)
                {
                    m_Materials = Array.ConvertAll(m_Materials, m => new Material(m) { name = m.name + " (Instance)" });
                    instanced = true;
                }
                return (Material[])m_Materials.Clone();
            }
            set => sharedMaterials = value;
        }
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }

    public class Texture2D : Object
    {
        public int width, height;
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, name = texture.name };
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Playing never ends here, while in Unity a non-looping system stops once its particles
        /// are done.
        /// </summary>
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }
}
