// Stand-in for the Unity engine's rendering types (UnityEngine): renderers, materials,
// shaders, textures, meshes, lights, cameras and particle systems. Nothing is drawn: each
// holds what it is set to so a caller can read it back, and particle systems keep their
// live particles, which age and die at their lifetime.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
    public enum LightProbeUsage { Off, BlendProbes }
    public enum ReflectionProbeUsage { Off, BlendProbes }
}

namespace UnityEngine
{
    using UnityEngine.Rendering;

    public enum TextureFormat { RGBA32 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum LightType { Spot, Directional, Point }
    public enum LightShadows { None, Hard, Soft }
    public enum ParticleSystemSimulationSpace { Local, World }
    public enum ParticleSystemRenderMode { Billboard, Stretch }

    public sealed class Shader : Object
    {
        // The shaders the mod asks for by name, with the properties each one has.
        static readonly Dictionary<string, string[]> s_known = new Dictionary<string, string[]>
        {
            { "Legacy Shaders/Particles/Additive", new[] { "_MainTex", "_TintColor" } },
            { "Legacy Shaders/Particles/Alpha Blended", new[] { "_MainTex", "_TintColor" } },
            { "Sprites/Default", new[] { "_MainTex", "_Color" } },
            { "HMG/BoltLensing", new[] { "_Ring" } },
        };

        internal string[] m_properties;

        /// <summary>
        /// Always true here; in Unity it depends on the graphics hardware.
        /// </summary>
        public bool isSupported { get { return true; } }

        public static Shader Find(string name)
        {
            // Each call builds a new Shader object, so two finds of one name give different
            // instances. Unity returns the same loaded shader.
            return s_known.TryGetValue(name, out string[] props) ? new Shader { name = name, m_properties = props } : null;
        }
    }

    public class Texture : Object
    {
        public TextureWrapMode wrapMode;
    }

    public sealed class Texture2D : Texture
    {
        readonly Color[] m_pixels;
        public int width { get; }
        public int height { get; }

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            m_pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color) { m_pixels[y * width + x] = color; }
        public void Apply() { }
    }

    public sealed class Material : Object
    {
        readonly Dictionary<string, object> m_values = new Dictionary<string, object>();
        public Shader shader { get; }
        public Texture mainTexture;

        public Material(Shader shader) { this.shader = shader; }

        public bool HasProperty(string name) { return System.Array.IndexOf(shader.m_properties, name) >= 0; }
        public void SetColor(string name, Color value) { m_values[name] = value; }
        public void SetFloat(string name, float value) { m_values[name] = value; }
        /// <summary>
        /// A float never set reads 0 here, whatever the shader's default. Unity returns the
        /// material's value, which starts at the shader's default.
        /// </summary>
        public float GetFloat(string name) { return m_values.TryGetValue(name, out object v) ? (float)v : 0f; }
    }

    public sealed class Mesh : Object
    {
        public Vector3[] vertices;
        public int[] triangles;
        public Bounds bounds;
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha, time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    public sealed class Gradient
    {
        public GradientColorKey[] colorKeys;
        public GradientAlphaKey[] alphaKeys;

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }
    }

    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    public sealed class AnimationCurve
    {
        public Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public bool receiveShadows = true;
        public LightProbeUsage lightProbeUsage = LightProbeUsage.BlendProbes;
        public ReflectionProbeUsage reflectionProbeUsage = ReflectionProbeUsage.BlendProbes;

        /// <summary>
        /// Reads and writes the shared material itself. In Unity, reading material makes a copy for
        /// this renderer, so edits to it do not reach other renderers that share the original.
        /// </summary>
        public Material material { get { return sharedMaterial; } set { sharedMaterial = value; } }

        // The world-space box around the mesh of this object's MeshFilter.
        public Bounds bounds
        {
            get
            {
                MeshFilter mf = GetComponent<MeshFilter>();
                if (mf == null || mf.sharedMesh == null) return new Bounds(transform.position, Vector3.zero);
                Bounds local = mf.sharedMesh.bounds;
                Bounds world = new Bounds(transform.TransformPoint(local.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = local.center + Vector3.Scale(local.extents,
                        new Vector3((i & 1) == 0 ? -1f : 1f, (i & 2) == 0 ? -1f : 1f, (i & 4) == 0 ? -1f : 1f));
                    world.Encapsulate(transform.TransformPoint(corner));
                }
                return world;
            }
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class LineRenderer : Renderer
    {
        [SerializeField] Vector3[] m_positions = new Vector3[0];
        public bool useWorldSpace = true;
        public float startWidth = 1f, endWidth = 1f;
        public Color startColor = Color.white, endColor = Color.white;

        public void SetVertexCount(int count) { System.Array.Resize(ref m_positions, count); }
        public void SetPosition(int index, Vector3 position) { m_positions[index] = position; }
        public Vector3 GetPosition(int index) { return m_positions[index]; }
        public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
        public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
    }

    public sealed class TrailRenderer : Renderer
    {
        public float time = 5f, startWidth = 1f, endWidth = 1f;
        public bool autodestruct;
        public Gradient colorGradient = new Gradient();
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public float lengthScale = 2f, velocityScale, maxParticleSize = 0.5f;
        public ParticleSystemRenderMode renderMode;
    }

    public sealed class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public Color color = Color.white;
        public float range = 10f, intensity = 1f;
        public LightShadows shadows;
    }

    public sealed class Camera : Behaviour
    {
        // The first enabled camera tagged MainCamera on an active object.
        public static Camera main
        {
            get
            {
                foreach (Camera c in FindObjectsOfType<Camera>()) if (c.enabled && c.tag == "MainCamera") return c;
                return null;
            }
        }
    }

    public sealed class ParticleSystem : Component
    {
        struct Particle
        {
            public Vector3 position, velocity;
            public float startLifetime, age, startSize;
            public Color startColor;
        }

        public struct EmitParams
        {
            public Vector3 position, velocity;
            public float startLifetime, startSize;
            public Color startColor;
        }

        public struct MinMaxCurve
        {
            public float constant, curveMultiplier;
            public AnimationCurve curve;
            public MinMaxCurve(float constant) { this.constant = constant; curveMultiplier = 1f; curve = null; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) { constant = 0f; curveMultiplier = multiplier; this.curve = curve; }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        public struct MinMaxGradient
        {
            public Gradient gradient;
            public MinMaxGradient(Gradient gradient) { this.gradient = gradient; }
        }

        // The modules write straight to their system, as the engine's do.
        public struct MainModule
        {
            readonly ParticleSystem m_ps;
            internal MainModule(ParticleSystem ps) { m_ps = ps; }
            public bool loop { get { return m_ps.m_loop; } set { m_ps.m_loop = value; } }
            public bool playOnAwake { get { return m_ps.m_playOnAwake; } set { m_ps.m_playOnAwake = value; } }
            public ParticleSystemSimulationSpace simulationSpace { get { return m_ps.m_space; } set { m_ps.m_space = value; } }
            public int maxParticles { get { return m_ps.m_maxParticles; } set { m_ps.m_maxParticles = value; } }
            public MinMaxCurve startSpeed { get { return m_ps.m_startSpeed; } set { m_ps.m_startSpeed = value; } }
            public MinMaxCurve gravityModifier { get { return m_ps.m_gravity; } set { m_ps.m_gravity = value; } }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem m_ps;
            internal EmissionModule(ParticleSystem ps) { m_ps = ps; }
            public bool enabled { get { return m_ps.m_emission; } set { m_ps.m_emission = value; } }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem m_ps;
            internal ShapeModule(ParticleSystem ps) { m_ps = ps; }
            public bool enabled { get { return m_ps.m_shape; } set { m_ps.m_shape = value; } }
        }

        public struct ColorOverLifetimeModule
        {
            readonly ParticleSystem m_ps;
            internal ColorOverLifetimeModule(ParticleSystem ps) { m_ps = ps; }
            public bool enabled { get { return m_ps.m_colorOverLifetime; } set { m_ps.m_colorOverLifetime = value; } }
            public MinMaxGradient color { get { return m_ps.m_color; } set { m_ps.m_color = value; } }
        }

        public struct SizeOverLifetimeModule
        {
            readonly ParticleSystem m_ps;
            internal SizeOverLifetimeModule(ParticleSystem ps) { m_ps = ps; }
            public bool enabled { get { return m_ps.m_sizeOverLifetime; } set { m_ps.m_sizeOverLifetime = value; } }
            public MinMaxCurve size { get { return m_ps.m_size; } set { m_ps.m_size = value; } }
        }

        [SerializeField] internal bool m_loop = true, m_playOnAwake = true, m_emission = true, m_shape = true;
        [SerializeField] internal bool m_colorOverLifetime, m_sizeOverLifetime;
        [SerializeField] internal ParticleSystemSimulationSpace m_space;
        [SerializeField] internal int m_maxParticles = 1000;
        [SerializeField] internal MinMaxCurve m_startSpeed = 5f, m_gravity = 0f, m_size = 1f;
        [SerializeField] internal MinMaxGradient m_color;
        // What Emit(count) gives each particle: the main module's start values.
        [SerializeField] float m_startLifetime = 5f, m_startSize = 1f;
        readonly List<Particle> m_live = new List<Particle>();

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public ShapeModule shape { get { return new ShapeModule(this); } }
        public ColorOverLifetimeModule colorOverLifetime { get { return new ColorOverLifetimeModule(this); } }
        public SizeOverLifetimeModule sizeOverLifetime { get { return new SizeOverLifetimeModule(this); } }

        public int particleCount { get { return m_live.Count; } }

        /// <summary>
        /// Every particle gets exactly the fields in emitParams, so a field left unset is zero; a
        /// zero startLifetime dies on the next Update. Unity fills unset fields from the main
        /// module's start values.
        /// </summary>
        public void Emit(EmitParams emitParams, int count)
        {
            for (int i = 0; i < count && m_live.Count < m_maxParticles; i++)
                m_live.Add(new Particle
                {
                    position = emitParams.position, velocity = emitParams.velocity, startLifetime = emitParams.startLifetime,
                    startSize = emitParams.startSize, startColor = emitParams.startColor,
                });
        }

        public void Emit(int count)
        {
            Emit(new EmitParams
            {
                position = transform.position, velocity = transform.forward * m_startSpeed.constant,
                startLifetime = m_startLifetime, startSize = m_startSize, startColor = Color.white,
            }, count);
        }

        public void Clear(bool withChildren)
        {
            foreach (ParticleSystem ps in withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this }) ps.m_live.Clear();
        }

        /// <summary>
        /// Particles only move in a straight line and die at their lifetime. Nothing is emitted
        /// over time, and gravityModifier, simulation space and the size and colour over lifetime
        /// modules are stored but never applied, unlike Unity's playing systems.
        /// </summary>
        void Update()
        {
            float dt = Time.deltaTime;
            for (int i = m_live.Count - 1; i >= 0; i--)
            {
                Particle p = m_live[i];
                p.age += dt;
                p.position += p.velocity * dt;
                if (p.age >= p.startLifetime) m_live.RemoveAt(i);
                else m_live[i] = p;
            }
        }
    }
}
