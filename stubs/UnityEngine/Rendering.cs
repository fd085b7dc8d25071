// Stand-in for the Unity engine, not Unity itself: renderer, material, texture, camera and quality state; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering {
    public enum ShadowCastingMode { Off, On }
    public enum LightProbeUsage { Off, BlendProbes }
    public enum ReflectionProbeUsage { Off, BlendProbes }
    public enum BlendMode { SrcAlpha = 5, OneMinusSrcAlpha = 10 }
}

namespace UnityEngine {
    public enum AnisotropicFiltering { Enable, ForceEnable }
    public enum TextureFormat { RGBA32 = 4 }
    public enum TextureWrapMode { Clamp }
    public enum FilterMode { Bilinear }

    public static class QualitySettings {
        public static int masterTextureLimit { get; set; }
        public static AnisotropicFiltering anisotropicFiltering { get; set; }
        public static int antiAliasing { get; set; }
        public static float shadowDistance { get; set; }
        public static int shadowCascades { get; set; }
        public static float lodBias { get; set; }
        public static bool softParticles { get; set; }
        public static int vSyncCount { get; set; }

        static QualitySettings() { Reset(); }

        internal static void Reset() {
            masterTextureLimit = 1; anisotropicFiltering = AnisotropicFiltering.Enable; antiAliasing = 0;
            shadowDistance = 40f; shadowCascades = 1; lodBias = 1f; softParticles = false; vSyncCount = 1;
        }
    }

    /// <summary>
    /// Any shader name is found; the stand-in keeps one shader object per name.
    /// </summary>
    public sealed class Shader : Object {
        static readonly Dictionary<string, Shader> Loaded = new Dictionary<string, Shader>();
        public static Shader Find(string name) {
            if (string.IsNullOrEmpty(name)) return null;
            if (!Loaded.TryGetValue(name, out Shader shader)) Loaded[name] = shader = new Shader { name = name };
            return shader;
        }
    }

    /// <summary>
    /// Holds the named properties set on it; HasProperty is true for exactly those.
    /// </summary>
    public class Material : Object {
        readonly Dictionary<string, object> properties;
        readonly HashSet<string> keywords;

        public Material(Shader shader) { this.shader = shader; properties = new Dictionary<string, object>(); keywords = new HashSet<string>(); }

        public Material(Material source) {
            shader = source.shader; name = source.name; renderQueue = source.renderQueue;
            properties = new Dictionary<string, object>(source.properties);
            keywords = new HashSet<string>(source.keywords);
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public bool HasProperty(string name) => properties.ContainsKey(name);
        public Color GetColor(string name) => properties.TryGetValue(name, out object v) && v is Color c ? c : default;
        public void SetColor(string name, Color value) => properties[name] = value;
        public Texture GetTexture(string name) => properties.TryGetValue(name, out object v) ? v as Texture : null;
        public void SetTexture(string name, Texture value) => properties[name] = value;
        public void SetFloat(string name, float value) => properties[name] = value;
        public void SetInt(string name, int value) => properties[name] = (float)value;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
    }

    public class Texture : Object {
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; }
    }

    public sealed class Texture2D : Texture {
        readonly Color[] pixels;
        readonly int width;
        bool readable = true;

        /// <summary>
        /// Unity uses the format and mip flag to choose the pixel layout and mip levels; this stub
        /// ignores both and keeps one colour per pixel.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { this.width = width; pixels = new Color[width * height]; }

        public void SetPixel(int x, int y, Color color) {
            if (!readable) throw new System.InvalidOperationException("Texture '" + name + "' is not readable.");
            pixels[y * width + x] = color;
        }

        /// <summary>
        /// In Unity, Apply uploads the pixels to the GPU and may rebuild mipmaps; this stub only
        /// drops readability when asked, after which SetPixel throws, as in Unity.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { readable &= !makeNoLongerReadable; }
    }

    public sealed class MaterialPropertyBlock {
        internal readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        public void SetColor(string name, Color value) => colors[name] = value;
        public Color GetColor(string name) => colors.TryGetValue(name, out Color c) ? c : default;
        public bool isEmpty => colors.Count == 0;
    }

    public class Renderer : Component {
        Material[] materials = new Material[0];
        Material instance;
        readonly MaterialPropertyBlock block = new MaterialPropertyBlock();
        internal Bounds localBounds = new Bounds(Vector3.zero, Vector3.one);

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
        public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;

        public Material[] sharedMaterials { get => (Material[])materials.Clone(); set => materials = (Material[])value.Clone(); }

        public Material sharedMaterial {
            get => materials.Length > 0 ? materials[0] : null;
            set { if (materials.Length == 0) materials = new Material[1]; materials[0] = value; }
        }

        /// <summary>
        /// The first read copies the shared material into this renderer's own instance.
        /// </summary>
        public Material material {
            get {
                Material shared = sharedMaterial;
                if (shared != null && shared != instance) sharedMaterial = instance = new Material(shared) { name = shared.name + " (Instance)" };
                return sharedMaterial;
            }
            set => sharedMaterial = value;
        }

        /// <summary>
        /// World bounds of the mesh's local box, through the transform.
        /// </summary>
        public Bounds bounds {
            get {
                Bounds world = new Bounds(transform.TransformPoint(localBounds.min), Vector3.zero);
                for (int i = 1; i < 8; i++) {
                    Vector3 corner = localBounds.min + Vector3.Scale(localBounds.size, new Vector3(i & 1, (i >> 1) & 1, (i >> 2) & 1));
                    world.Encapsulate(transform.TransformPoint(corner));
                }
                return world;
            }
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties) {
            properties.colors.Clear();
            foreach (KeyValuePair<string, Color> pair in block.colors) properties.colors[pair.Key] = pair.Value;
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties) {
            block.colors.Clear();
            foreach (KeyValuePair<string, Color> pair in properties.colors) block.colors[pair.Key] = pair.Value;
        }
    }

    public sealed class MeshRenderer : Renderer { }
    public sealed class TrailRenderer : Renderer { }
    public sealed class ParticleSystemRenderer : Renderer { }

    public sealed class LineRenderer : Renderer {
        Vector3[] positions = new Vector3[0];
        public int positionCount { get => positions.Length; set => System.Array.Resize(ref positions, value); }
        public void SetPosition(int index, Vector3 position) => positions[index] = position;
        public float startWidth { get; set; }
        public float endWidth { get; set; }
        public Color startColor { get; set; }
        public Color endColor { get; set; }
    }

    public sealed class Camera : Behaviour {
        public bool allowHDR { get; set; } = true;
        public bool allowMSAA { get; set; } = true;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
    }

    public sealed class Animator : Behaviour { }
}
