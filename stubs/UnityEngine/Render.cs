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
        public float aspect { get { return (float)Screen.width / Math.Max(1, Screen.height); } }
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
    }
    public class Material : Object
    {
        public Color color = Color.white;
        public Texture mainTexture;
        public Material() { }
        public Material(Material source) { name = source.name; color = source.color; mainTexture = source.mainTexture; }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        /// <summary>
        /// SetPixels and Apply do nothing in this stub, unlike Unity, which stores the pixel colors
        /// and uploads the texture.
        /// </summary>
        public void SetPixels(Color[] colors) { }
        public void Apply() { }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Vector3[] normals = new Vector3[0];
        public Vector4[] tangents = new Vector4[0];
        public Color[] colors = new Color[0];
        public Vector2[] uv = new Vector2[0];
        public int[] triangles = new int[0];
        public void Clear() { vertices = new Vector3[0]; normals = new Vector3[0]; tangents = new Vector4[0]; colors = new Color[0]; uv = new Vector2[0]; triangles = new int[0]; }
    }

    public class MeshFilter : Component
    {
        Mesh _mesh;
        public Mesh mesh { get { if (_mesh == null) _mesh = new Mesh(); return _mesh; } set { _mesh = value; } }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        Material[] mats = new Material[0];
        bool instanced;
        public Material material
        {
            // This getter returns the shared first material as it is, unlike Unity, where reading
            // material gives the renderer its own copy first.
            get { return mats.Length > 0 ? mats[0] : null; }
            set { Material[] m = mats.Length == 0 ? new Material[1] : (Material[])mats.Clone(); m[0] = value; mats = m; }
        }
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
    }
    public class MeshRenderer : Renderer { }
    public class Light : Behaviour { }
    public class LensFlare : Behaviour { }
    /// <summary>Unity's Halo component (reached by the type name "Halo").</summary>
    public class Halo : Behaviour { }

    public class ParticleSystem : Component
    {
        public float emissionRate = 10f, startSize = 1f, startSpeed = 5f;
    }

    public class ParticleEmitter : Component
    {
        public float minSize = 0.1f, maxSize = 0.1f, minEnergy = 3f, maxEnergy = 3f, minEmission = 50f, maxEmission = 50f;
        public Vector3 worldVelocity, localVelocity;
        public int emitted;
        /// <summary>Positions of the particles emitted one by one.</summary>
        public List<Vector3> emittedAt = new List<Vector3>();
        /// <summary>
        /// Emit only counts the call and records the position, keeping the newest 1000; velocity,
        /// size, energy and color are ignored, whereas Unity's legacy emitter spawns a particle
        /// with them.
        /// </summary>
        public void Emit(Vector3 pos, Vector3 velocity, float size, float energy, Color color)
        {
            emitted++;
            emittedAt.Add(pos);
            if (emittedAt.Count > 1000) emittedAt.RemoveAt(0);
        }
    }

    /// <summary>
    /// Only two of Unity's nine text anchors are defined here.
    /// </summary>
    public enum TextAnchor { UpperLeft = 0, UpperCenter = 1 }

    public class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
    }

    public class TerrainData : Object
    {
        public Vector3 size = new Vector3(1000f, 600f, 1000f);
        /// <summary>A plain flat terrain: the normal is up everywhere unless a normal is given.</summary>
        public Vector3 normal = Vector3.up;
        /// <summary>
        /// The x and y arguments are ignored, and the same normal comes back at every point, unlike
        /// Unity, which interpolates normals from the heightmap.
        /// </summary>
        public Vector3 GetInterpolatedNormal(float x, float y) { return normal.normalized; }
    }
    public class Terrain : Behaviour
    {
        public TerrainData terrainData;
    }

    public class AudioClip : Object
    {
        public float length;
        public AudioClip(string name) { this.name = name; }
        public AudioClip(string name, float length) { this.name = name; this.length = length; }
    }
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f, pitch = 1f;
        public bool loop;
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
        public void Play()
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
    }
}
