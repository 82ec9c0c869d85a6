// Stand-in for UnityEngine's rendering side: cameras, renderers, sprites, textures, materials, particles and
// animators. There is no drawing: each holds the state the game sets and reads.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width, height;
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        /// <summary>Reads the size of a PNG image (pixels are not kept: nothing is drawn here).</summary>
        public bool LoadImage(byte[] data)
        {
            // Only PNG is accepted here, so JPG data returns false; Unity's LoadImage also loads
            // JPG and replaces the texture's pixels as well as its size.
            if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
            width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
            height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            return true;
        }
    }

    public sealed class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture != null ? texture.name : "" };
        }
    }

    public sealed class Shader : Object
    {
        /// <summary>
        /// Any name gives a new Shader here, unlike Unity's Shader.Find, which returns null when no
        /// shader has that name.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        public Shader shader;
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; properties = new Dictionary<string, object>(source.properties); }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public void SetFloat(string name, float v) { properties[name] = v; }
        public float GetFloat(string name) { object v; return properties.TryGetValue(name, out v) ? (float)v : 0f; }
        public void SetColor(string name, Color v) { properties[name] = v; }
        public Color GetColor(string name) { object v; return properties.TryGetValue(name, out v) ? (Color)v : Color.white; }
        public void SetTexture(string name, Texture v) { properties[name] = v; }
        public Texture GetTexture(string name) { object v; return properties.TryGetValue(name, out v) ? (Texture)v : null; }
        public void SetTextureScale(string name, Vector2 scale) { properties[name + "_ST"] = scale; }
    }

    public sealed class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public int[] triangles = new int[0];
    }

    public static class Graphics
    {
        /// <summary>Copies source into dest through the material; records the material used (nothing is drawn).</summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat) { lastBlitMaterial = mat; }
        public static Material lastBlitMaterial { get; private set; }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public int sortingOrder;
        public string sortingLayerName = "Default";
        Material mat;
        public Material material { get { return mat ?? (mat = new Material((Shader)null)); } set { mat = value; } }
        /// <summary>
        /// The getter returns an array with one material only, and the setter keeps only the first
        /// element; in Unity these cover every material slot on the renderer.
        /// </summary>
        public Material[] materials { get { return new[] { material }; } set { if (value.Length > 0) mat = value[0]; } }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class LineRenderer : Renderer
    {
        public Vector3[] positions = new Vector3[0];
        public void SetVertexCount(int count) { Array.Resize(ref positions, count); }
        public void SetPosition(int index, Vector3 position) { positions[index] = position; }
    }


    public sealed class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
        public int fontSize;
    }

    public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2 }

    public sealed class Camera : Behaviour
    {
        public DepthTextureMode depthTextureMode;
        public float orthographicSize = 5f;
        public static Camera main
        {
            get { foreach (var c in FindObjectsOfType<Camera>()) if (c.CompareTag("MainCamera") && c.enabled) return c; return null; }
        }
        public float aspect { get { return (float)Screen.width / Screen.height; } }
        internal override void OnEngineAwake() { Engine.endOfFrame += Render; }
        internal override void OnEngineDestroy() { Engine.endOfFrame -= Render; }
        /// <summary>Renders as the frame ends: image effects on its object get OnRenderImage(source, dest = the screen).</summary>
        void Render()
        {
            if (!isActiveAndEnabled) return;
            foreach (var mb in GetComponents<MonoBehaviour>())
                if (mb.live) Engine.Message(mb, "OnRenderImage", new RenderTexture(Screen.width, Screen.height, 24), null);
        }

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            float h = orthographicSize, w = h * aspect;
            // The camera is treated as orthographic and unrotated, and p.z is added to the
            // camera's z. Unity uses the camera's projection and rotation, and reads z as a
            // distance in front of the camera.
            return transform.position + new Vector3((p.x / Screen.width * 2 - 1) * w, (p.y / Screen.height * 2 - 1) * h, p.z);
        }
        public Ray ScreenPointToRay(Vector3 p) { var o = ScreenToWorldPoint(p); o.z = transform.position.z; return new Ray(o, transform.forward); }
    }

    public sealed class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 position, velocity;
            public float lifetime;
        }
        readonly List<Particle> alive = new List<Particle>();
        public bool isPlaying { get; private set; }
        public bool playOnAwake = true;
        public bool enableEmission = true;
        public int particleCount { get { return alive.Count; } }

        internal override void OnEngineAwake() { if (playOnAwake) Play(); }
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void Clear() { alive.Clear(); }
        /// <summary>
        /// Particles here never move, age or die on their own: the list changes only through Emit,
        /// Clear and SetParticles. Unity simulates them each frame while playing.
        /// </summary>
        public void Emit(int count)
        {
            for (int i = 0; i < count; i++)
                alive.Add(new Particle { position = transform.position, lifetime = 1f });
        }
        public int GetParticles(Particle[] particles)
        {
            int n = Math.Min(particles.Length, alive.Count);
            alive.CopyTo(0, particles, 0, n);
            return n;
        }
        public void SetParticles(Particle[] particles, int size)
        {
            alive.Clear();
            for (int i = 0; i < size; i++) if (particles[i].lifetime > 0) alive.Add(particles[i]);
        }
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips = new AnimationClip[0];
    }

    public sealed class AnimatorOverrideController : RuntimeAnimatorController
    {
        readonly Dictionary<string, AnimationClip> overrides = new Dictionary<string, AnimationClip>();
        public RuntimeAnimatorController runtimeAnimatorController;
        public AnimationClip this[string name]
        {
            get { AnimationClip c; return overrides.TryGetValue(name, out c) ? c : null; }
            set { overrides[name] = value; }
        }
        public AnimationClip this[AnimationClip clip] { get { return this[clip.name]; } set { this[clip.name] = value; } }
        public AnimationClipPair[] clips
        {
            get
            {
                var clips = runtimeAnimatorController != null ? runtimeAnimatorController.animationClips : new AnimationClip[0];
                return Array.ConvertAll(clips, c => new AnimationClipPair { originalClip = c, overrideClip = this[c.name] });
            }
        }
    }

    public sealed class AnimationClipPair
    {
        public AnimationClip originalClip, overrideClip;
    }

    public sealed class AnimationClip : Object
    {
        public float length;
    }

    public sealed class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        public RuntimeAnimatorController runtimeAnimatorController;
        public float speed = 1f;
        public void SetInteger(string name, int value) { parameters[name] = value; }
        public int GetInteger(string name) { object v; return parameters.TryGetValue(name, out v) ? (int)v : 0; }
        public void SetFloat(string name, float value) { parameters[name] = value; }
        public void Play(string state) { parameters["state"] = state; }
    }

    public sealed class Animation : Behaviour
    {
        public AnimationClip clip;
        public bool isPlaying { get; private set; }
        public bool Play() { isPlaying = true; return true; }
        /// <summary>
        /// Returns true for any name, even one with no clip, whereas Unity's Animation.Play returns
        /// false when there is no animation to play.
        /// </summary>
        public bool Play(string name) { isPlaying = true; return true; }
        public void Stop() { isPlaying = false; }
    }

    public static class Resources
    {
        /// <summary>Loads an asset from assets/Resources; audio clips (WAV, MP3, Ogg) and PNG textures are read from file.</summary>
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object Load(string path, Type type)
        {
            var dir = Path.Combine(Application.dataPath, "Resources");
            var file = Directory.Exists(dir) ? Array.Find(Directory.GetFiles(dir, "*", SearchOption.AllDirectories),
                f => Path.ChangeExtension(Path.GetRelativePath(dir, f), null).Replace('\\', '/') == path) : null;
            if (file == null) return null;
            if (type == typeof(AudioClip)) return AudioDecoder.Decode(File.ReadAllBytes(file), Path.GetFileNameWithoutExtension(file), AudioDecoder.TypeOf(file));
            if (type == typeof(Texture2D)) { var t = new Texture2D(1, 1) { name = Path.GetFileNameWithoutExtension(file) }; t.LoadImage(File.ReadAllBytes(file)); return t; }
            // Any type other than AudioClip or Texture2D gives null here, even when the file
            // exists; Unity loads any asset type from Resources.
            return null;
        }
    }
}
