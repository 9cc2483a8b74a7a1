// Stand-in for Unity's rendering parts (Renderer, MeshRenderer, TrailRenderer, Material, Shader, Light, Camera,
// ParticleSystem, ShadowCastingMode, DepthTextureMode) and the Standard Assets image effect DepthOfFieldScatter:
// nothing is drawn; they are plain values that the code sets and reads back. Camera projects points with a plain
// perspective projection from its transform, fieldOfView and the Screen size.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1,
        TwoSided = 2,
        ShadowsOnly = 3
    }
}

namespace UnityEngine
{
    using UnityEngine.Rendering;

    public class Renderer : Component
    {
        bool m_Enabled = true;
        Material[] m_Materials = new Material[0];
        ShadowCastingMode m_CastShadows = ShadowCastingMode.On;
        [NonSerialized] bool m_Instanced;

        // A Renderer is a Component with its own enabled flag (it is not a Behaviour).
        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public ShadowCastingMode shadowCastingMode { get { return m_CastShadows; } set { m_CastShadows = value; } }

        // The first material, copied for this renderer on first use (a renderer without any gets a default one).
        public Material material
        {
            get
            {
                if (m_Materials.Length == 0)
                {
                    m_Materials = new[] { new Material(Shader.Find("Standard")) { name = "Default-Material" } };
                }
                Instance();
                return m_Materials[0];
            }
            set { SetFirst(value); }
        }

        // The materials, copied for this renderer on first use.
        public Material[] materials
        {
            get { Instance(); return (Material[])m_Materials.Clone(); }
            set { m_Materials = (Material[])value.Clone(); m_Instanced = true; }
        }

        void SetFirst(Material value)
        {
            if (m_Materials.Length == 0)
            {
                m_Materials = new Material[1];
            }
            m_Materials[0] = value;
        }

        void Instance()
        {
            if (m_Instanced)
            {
                return;
            }
            m_Instanced = true;
            var copies = new Material[m_Materials.Length];
            for (int i = 0; i < copies.Length; i++)
            {
                copies[i] = m_Materials[i] != null ? new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" } : null;
            }
            m_Materials = copies;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class TrailRenderer : Renderer
    {
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

        Shader()
        {
        }

        // Every name gives a shader of that name (always the same object for the same name).
        public static Shader Find(string name)
        {
            Shader shader;
            if (!s_Shaders.TryGetValue(name, out shader) || shader == null)
            {
                shader = new Shader { name = name };
                s_Shaders[name] = shader;
            }
            return shader;
        }
    }

    public class Material : Object
    {
        // Properties that every material answers to (the Standard shader's main ones).
        static readonly HashSet<string> s_Common = new HashSet<string> { "_Color", "_MainTex" };

        Shader m_Shader;
        Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();

        public Material()
        {
        }

        public Material(Shader shader)
        {
            m_Shader = shader;
        }

        public Material(Material source)
        {
            name = source.name;
            m_Shader = source.m_Shader;
            m_Colors = new Dictionary<string, Color>(source.m_Colors);
            m_Floats = new Dictionary<string, float>(source.m_Floats);
            m_Textures = new Dictionary<string, Texture>(source.m_Textures);
        }

        public Shader shader { get { return m_Shader; } set { m_Shader = value; } }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

        public bool HasProperty(string propertyName)
        {
            return s_Common.Contains(propertyName) || m_Colors.ContainsKey(propertyName)
                || m_Floats.ContainsKey(propertyName) || m_Textures.ContainsKey(propertyName);
        }

        public void SetColor(string propertyName, Color value) { m_Colors[propertyName] = value; }
        public void SetFloat(string propertyName, float value) { m_Floats[propertyName] = value; }
        public void SetTexture(string propertyName, Texture value) { m_Textures[propertyName] = value; }

        // Unset: the main colour is white, anything else black/zero, as a shader's defaults usually are.
        public Color GetColor(string propertyName)
        {
            Color c;
            return m_Colors.TryGetValue(propertyName, out c) ? c : propertyName == "_Color" ? Color.white : new Color(0f, 0f, 0f, 0f);
        }

        public float GetFloat(string propertyName)
        {
            float f;
            return m_Floats.TryGetValue(propertyName, out f) ? f : 0f;
        }

        public Texture GetTexture(string propertyName)
        {
            Texture t;
            return m_Textures.TryGetValue(propertyName, out t) ? t : null;
        }
    }

    public class Light : Behaviour
    {
        float m_Intensity = 1f;
        Color m_Color = Color.white;
        float m_Range = 10f;

        public float intensity { get { return m_Intensity; } set { m_Intensity = value; } }
        public Color color { get { return m_Color; } set { m_Color = value; } }
        public float range { get { return m_Range; } set { m_Range = value; } }
    }

    [Flags]
    public enum DepthTextureMode
    {
        None = 0,
        Depth = 1,
        DepthNormals = 2,
        MotionVectors = 4
    }

    public class Camera : Behaviour
    {
        static readonly List<Camera> s_Cameras = new List<Camera>();

        float m_FieldOfView = 60f;
        DepthTextureMode m_DepthTextureMode;

        public Camera()
        {
            Register(this);
        }

        void OnEnable()
        {
            Register(this);
        }

        static void Register(Camera c)
        {
            if (!s_Cameras.Exists(x => ReferenceEquals(x, c)))
            {
                s_Cameras.Add(c);
            }
        }

        // The first enabled camera tagged "MainCamera", else the first enabled camera.
        public static Camera main
        {
            get
            {
                s_Cameras.RemoveAll(c => c == null);
                List<Camera> live = s_Cameras.FindAll(c => c.enabled && c.gameObject != null && c.gameObject.activeInHierarchy);
                return live.Find(c => c.CompareTag("MainCamera")) ?? (live.Count > 0 ? live[0] : null);
            }
        }

        public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = value; } }
        public DepthTextureMode depthTextureMode { get { return m_DepthTextureMode; } set { m_DepthTextureMode = value; } }
        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }
        public float aspect { get { return Screen.height > 0 ? (float)Screen.width / Screen.height : 1f; } }

        // Viewport: (0,0) bottom left to (1,1) top right; z is the distance in front of the camera (negative behind).
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float tan = Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector3(
                0.5f + 0.5f * local.x / (local.z * tan * aspect),
                0.5f + 0.5f * local.y / (local.z * tan),
                local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float tan = Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
            var local = new Vector3((position.x * 2f - 1f) * tan * aspect * position.z, (position.y * 2f - 1f) * tan * position.z, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z));
        }
    }

    public class ParticleSystem : Component
    {
        bool m_PlayOnAwake = true;
        [NonSerialized] bool m_Playing;

        public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }
        public bool isPlaying { get { return m_Playing; } }

        void OnEnable()
        {
            if (m_PlayOnAwake)
            {
                m_Playing = true;
            }
        }

        public void Play() { m_Playing = true; }
        public void Stop() { m_Playing = false; }
    }
}

// Stand-in for the Standard Assets image effect "DepthOfFieldScatter": the game only switches it on and off.
public class DepthOfFieldScatter : UnityEngine.MonoBehaviour
{
}
