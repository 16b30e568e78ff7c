// Stand-in for Unity's engine (UnityEngine), not Unity: cameras, renderers, meshes, materials,
// textures, lights, particles, text meshes, terrain and audio. They hold their values and draw or
// play nothing; a camera does the perspective math, an AudioSource remembers what it played.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public float depth;
        public bool orthographic;
        public float orthographicSize = 5f;
        public int cullingMask = -1;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Rect rect = new Rect(0, 0, 1, 1);

        public static Camera main
        {
            get
            {
                foreach (GameObject go in World.objects)
                {
                    if (go.destroyed || go.tag != "MainCamera" || !go.activeInHierarchy) continue;
                    Camera c = go.GetComponent<Camera>();
                    if (c != null && c.enabled) return c;
                }
                return null;
            }
        }
        public static Camera current { get { return main; } }
        public float aspect { get { return (float)Screen.width / Math.Max(1, Screen.height); } }
        public float pixelWidth { get { return Screen.width; } }
        public float pixelHeight { get { return Screen.height; } }
        float TanHalf { get { return (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }

        public Ray ScreenPointToRay(Vector3 p)
        {
            float x = p.x / Screen.width * 2f - 1f, y = p.y / Screen.height * 2f - 1f;
            Transform t = transform;
            Vector3 dirCam = new Vector3(x * TanHalf * aspect, y * TanHalf, 1f);
            Vector3 dir = t.rotation * dirCam;
            return new Ray(t.position + dir * nearClipPlane, dir);
        }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Transform t = transform;
            Vector3 l = Quaternion.Inverse(t.rotation) * (p - t.position);
            float z = l.z;
            if (Math.Abs(z) < 1e-6f) z = 1e-6f;
            float x = l.x / (z * TanHalf * aspect), y = l.y / (z * TanHalf);
            return new Vector3((x + 1f) * 0.5f * Screen.width, (y + 1f) * 0.5f * Screen.height, l.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            float x = p.x / Screen.width * 2f - 1f, y = p.y / Screen.height * 2f - 1f;
            Vector3 l = new Vector3(x * TanHalf * aspect * p.z, y * TanHalf * p.z, p.z);
            return transform.position + transform.rotation * l;
        }
        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 s = WorldToScreenPoint(p);
            return new Vector3(s.x / Screen.width, s.y / Screen.height, s.z);
        }
        public Ray ViewportPointToRay(Vector3 p) { return ScreenPointToRay(new Vector3(p.x * Screen.width, p.y * Screen.height, p.z)); }
    }
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Shader : Object
    {
        public static Shader Find(string name) { Shader s = new Shader(); s.name = name; return s; }
    }

    public class Material : Object
    {
        public Color color = Color.white;
        public Texture mainTexture;
        public Shader shader;
        public Vector2 mainTextureOffset, mainTextureScale = Vector2.one;
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        public Material() { }
        public Material(Material source) { name = source.name; color = source.color; mainTexture = source.mainTexture; shader = source.shader; }
        public Material(Shader shader) { this.shader = shader; }
        public Material(string contents) { }
        public void SetColor(string prop, Color c) { if (prop == "_Color") color = c; else colors[prop] = c; }
        public Color GetColor(string prop) { Color c; return prop == "_Color" ? color : colors.TryGetValue(prop, out c) ? c : Color.black; }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode;
        public TextureWrapMode wrapMode;
    }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class Texture2D : Texture
    {
        Color[] pixels;
        public Texture2D(int width, int height) { this.width = width; this.height = height; pixels = new Color[Math.Max(0, width * height)]; }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }
        public void SetPixels(Color[] colors) { pixels = (Color[])colors.Clone(); }
        public Color[] GetPixels() { return (Color[])pixels.Clone(); }
        public void SetPixel(int x, int y, Color c) { int i = y * width + x; if (i >= 0 && i < pixels.Length) pixels[i] = c; }
        public Color GetPixel(int x, int y) { int i = y * width + x; return i >= 0 && i < pixels.Length ? pixels[i] : Color.clear; }
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Vector3[] normals = new Vector3[0];
        public Vector4[] tangents = new Vector4[0];
        public Color[] colors = new Color[0];
        public Vector2[] uv = new Vector2[0];
        public Vector2[] uv2 = new Vector2[0];
        public int[] triangles = new int[0];
        public int vertexCount { get { return vertices.Length; } }
        public void Clear() { vertices = new Vector3[0]; normals = new Vector3[0]; tangents = new Vector4[0]; colors = new Color[0]; uv = new Vector2[0]; uv2 = new Vector2[0]; triangles = new int[0]; }
        public void RecalculateNormals() { }
        public void RecalculateBounds() { }
        public Bounds bounds
        {
            get
            {
                if (vertices.Length == 0) return new Bounds(Vector3.zero, Vector3.one);
                Vector3 a = vertices[0], b = vertices[0];
                foreach (Vector3 v in vertices) { a = Vector3.Min(a, v); b = Vector3.Max(b, v); }
                return new Bounds((a + b) * 0.5f, b - a);
            }
        }
    }

    public class MeshFilter : Component
    {
        Mesh _mesh;
        public Mesh mesh { get { if (_mesh == null) _mesh = new Mesh(); return _mesh; } set { _mesh = value; } }
        public Mesh sharedMesh { get { return _mesh; } set { _mesh = value; } }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public bool castShadows = true, receiveShadows = true;
        Material[] mats = new Material[0];
        bool instanced;
        public Material material
        {
            get { return mats.Length > 0 ? mats[0] : null; }
            set { Material[] m = mats.Length == 0 ? new Material[1] : (Material[])mats.Clone(); m[0] = value; mats = m; }
        }
        public Material sharedMaterial { get { return material; } set { material = value; } }
        // As in Unity, asking for materials gives this renderer its own copies (once), so changing
        // them leaves other renderers (e.g. clones of the same prefab) alone.
        public Material[] materials
        {
            get
            {
                if (!instanced)
                {
                    instanced = true;
                    mats = Array.ConvertAll(mats, m => m == null ? null : new Material(m) { name = m.name + " (Instance)" });
                }
                return (Material[])mats.Clone();
            }
            set { mats = value == null ? new Material[0] : (Material[])value.Clone(); }
        }
        public Material[] sharedMaterials { get { return (Material[])mats.Clone(); } set { materials = value; } }
        public bool isVisible { get { return enabled; } }
        public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { public Mesh sharedMesh; }
    public class ParticleRenderer : Renderer { }
    public class LineRenderer : Renderer
    {
        internal readonly List<Vector3> points = new List<Vector3>();
        public void SetVertexCount(int n) { while (points.Count < n) points.Add(Vector3.zero); while (points.Count > n) points.RemoveAt(points.Count - 1); }
        public void SetPosition(int i, Vector3 p) { if (i >= 0 && i < points.Count) points[i] = p; }
        public void SetWidth(float start, float end) { }
        public void SetColors(Color start, Color end) { }
        public bool useWorldSpace = true;
    }
    public class TrailRenderer : Renderer { public float time = 5f, startWidth = 1f, endWidth = 1f; }

    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }
    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }
    public class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public Color color = Color.white;
        public float intensity = 1f, range = 10f, spotAngle = 30f;
        public LightShadows shadows;
    }
    public class Flare : Object { }
    public class LensFlare : Behaviour
    {
        public float brightness = 1f;
        public Color color = Color.white;
        public Flare flare;
    }
    /// <summary>Unity's Halo component (reached by the type name "Halo").</summary>
    public class Halo : Behaviour { }

    public class ParticleSystem : Component
    {
        public float emissionRate = 10f, startSize = 1f, startSpeed = 5f, startLifetime = 5f, startDelay, playbackSpeed = 1f, duration = 5f, gravityModifier;
        public Color startColor = Color.white;
        public bool enableEmission = true, loop = true, playOnAwake = true;
        public int emitted;
        bool playing = true;
        public bool isPlaying { get { return playing; } }
        public bool isStopped { get { return !playing; } }
        public int particleCount { get { return emitted; } }
        public void Play() { playing = true; }
        public void Play(bool withChildren) { playing = true; }
        public void Stop() { playing = false; }
        public void Stop(bool withChildren) { playing = false; }
        public void Pause() { playing = false; }
        public void Clear() { emitted = 0; }
        public void Emit(int count) { emitted += count; }
        public bool IsAlive() { return playing || emitted > 0; }
    }

    public class ParticleEmitter : Component
    {
        public bool enabled = true;
        public bool emit = true, useWorldSpace = true;
        public float minSize = 0.1f, maxSize = 0.1f, minEnergy = 3f, maxEnergy = 3f, minEmission = 50f, maxEmission = 50f, emitterVelocityScale = 0.05f, angularVelocity, rndAngularVelocity;
        public Vector3 worldVelocity, localVelocity, rndVelocity;
        public int emitted;
        /// <summary>Positions of the particles emitted one by one.</summary>
        public List<Vector3> emittedAt = new List<Vector3>();
        public int particleCount { get { return emitted; } }
        public void Emit() { emitted += (int)((minEmission + maxEmission) * 0.5f); }
        public void Emit(int count) { emitted += count; }
        public void Emit(Vector3 pos, Vector3 velocity, float size, float energy, Color color)
        {
            emitted++;
            emittedAt.Add(pos);
            if (emittedAt.Count > 1000) emittedAt.RemoveAt(0);
        }
        public void Emit(Vector3 pos, Vector3 velocity, float size, float energy, Color color, float rotation, float angularVelocity) { Emit(pos, velocity, size, energy, color); }
        public void ClearParticles() { emitted = 0; emittedAt.Clear(); }
    }
    public class ParticleAnimator : Component { public bool autodestruct; public bool doesAnimateColor = true; }

    public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }
    public enum TextAlignment { Left = 0, Center = 1, Right = 2 }
    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }
    public class Font : Object { }

    public class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
        public int fontSize;
        public float characterSize = 1f, offsetZ, lineSpacing = 1f;
        public TextAnchor anchor;
        public TextAlignment alignment;
        public FontStyle fontStyle;
        public Font font;
    }

    public class GUIElement : Behaviour { }
    public class GUIText : GUIElement
    {
        public string text = "";
        public Material material;
        public Color color = Color.white;
        public TextAnchor anchor;
        public Vector2 pixelOffset;
        public int fontSize;
    }
    public class GUITexture : GUIElement
    {
        public Texture texture;
        public Color color = Color.white;
        public Rect pixelInset;
    }

    public class TerrainData : Object
    {
        public Vector3 size = new Vector3(1000f, 600f, 1000f);
        /// <summary>A plain flat terrain: the normal is up everywhere unless a normal is given.</summary>
        public Vector3 normal = Vector3.up;
        public Vector3 GetInterpolatedNormal(float x, float y) { return normal.normalized; }
        public float GetInterpolatedHeight(float x, float y) { return 0f; }
        public float GetHeight(int x, int y) { return 0f; }
    }
    public class Terrain : Behaviour
    {
        public TerrainData terrainData;
        public static Terrain activeTerrain { get { return Object.FindObjectOfType<Terrain>(); } }
        public float SampleHeight(Vector3 worldPosition) { return transform.position.y; }
    }

    public class AudioClip : Object
    {
        public float length;
        public AudioClip() { }
        public AudioClip(string name) { this.name = name; }
        public AudioClip(string name, float length) { this.name = name; this.length = length; }
    }
    public class AudioListener : Behaviour
    {
        public static float volume = 1f;
        public static bool pause;
    }
    public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f, pitch = 1f, minDistance = 1f, maxDistance = 500f, panLevel = 1f, time, dopplerLevel = 1f, spread;
        public bool loop, playOnAwake = true, mute, ignoreListenerVolume;
        public int priority = 128;
        public AudioRolloffMode rolloffMode;
        /// <summary>Every clip played, in order (Play and PlayOneShot).</summary>
        public List<AudioClip> played = new List<AudioClip>();
        /// <summary>The volume each played clip had, in the same order as played.</summary>
        public List<float> playedVolumes = new List<float>();
        bool playing;
        double startedAt;
        public bool isPlaying
        {
            get
            {
                if (!playing || clip == null) return false;
                if (loop || clip.length <= 0f) return true;
                return World.time - startedAt < clip.length / Math.Max(0.01f, Math.Abs(pitch));
            }
        }
        public void Play() { Play(0UL); }
        public void Play(ulong delay)
        {
            if (clip == null) return;
            playing = true; startedAt = World.time;
            played.Add(clip); playedVolumes.Add(volume);
        }
        public void PlayOneShot(AudioClip c) { PlayOneShot(c, 1f); }
        public void PlayOneShot(AudioClip c, float volumeScale)
        {
            if (c == null) return;
            played.Add(c); playedVolumes.Add(volume * volumeScale);
        }
        public void Stop() { playing = false; }
        public void Pause() { playing = false; }
        public static void PlayClipAtPoint(AudioClip c, Vector3 position) { PlayClipAtPoint(c, position, 1f); }
        public static void PlayClipAtPoint(AudioClip c, Vector3 position, float volume)
        {
            GameObject go = new GameObject("One shot audio");
            go.transform.position = position;
            AudioSource s = go.AddComponent<AudioSource>();
            s.clip = c; s.volume = volume; s.Play();
            Object.Destroy(go, c != null ? c.length : 0f);
        }
    }
}
