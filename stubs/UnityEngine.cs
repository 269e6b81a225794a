// Stand-in for the Unity engine: objects, components, materials, textures and scenes with only
// the members the plug-in calls, plus Engine.RunFrame, with which a host runs one frame.
// Images are decoded for real by StbImageSharp.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using StbImageSharp;

namespace UnityEngine
{
    public enum HideFlags { None = 0, DontUnloadUnusedAsset = 32 }
    public enum TextureFormat { RGBA32 = 4 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

    public class Object
    {
        private static int _nextId;
        internal static readonly List<Object> All = new List<Object>();
        private readonly int _id = --_nextId;

        public Object() => All.Add(this);

        public virtual string name { get; set; }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => _id;
        /// <summary>
        /// Only drops the object from the list that FindObjectsOfTypeAll reads, and does so at
        /// once; Unity destroys it after the frame's update, together with a game object's
        /// components and children.
        /// </summary>
        public static void Destroy(Object obj) => All.Remove(obj);
    }

    public class ScriptableObject : Object { }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.All.OfType<T>().ToArray();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }
        public int layer { get; set; }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            Components.Add(component);
            if (component is MonoBehaviour behaviour) Engine.Added(behaviour);
            return component;
        }

        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// includeInactive is ignored: nothing here can be inactive, so every child's components
        /// are returned.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            Components.OfType<T>().Concat(transform.Children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var found = t.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> Children = new List<Transform>();

        public Transform parent { get; private set; }

        public void SetParent(Transform newParent)
        {
            parent?.Children.Remove(this);
            parent = newParent;
            newParent?.Children.Add(this);
        }
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // The routine is only queued, and its first step runs on the next RunFrame, whereas
            // Unity runs it up to its first yield at once. Yielded values are never read, so each
            // frame advances every routine by exactly one step.
            Engine.Coroutines.Add(routine);
            return new Coroutine();
        }
    }

    public sealed class Coroutine { }

    /// <summary>The host's side of the engine: each added MonoBehaviour is woken at once and
    /// started on the next frame, as Unity does.</summary>
    public static class Engine
    {
        private static readonly List<MonoBehaviour> NotStarted = new List<MonoBehaviour>();
        internal static readonly List<IEnumerator> Coroutines = new List<IEnumerator>();

        internal static void Added(MonoBehaviour behaviour)
        {
            Call(behaviour, "Awake");
            NotStarted.Add(behaviour);
        }

        /// <summary>Start on each component not yet started, then one step of each running coroutine.</summary>
        public static void RunFrame()
        {
            var starting = NotStarted.ToArray();
            NotStarted.Clear();
            foreach (var behaviour in starting) Call(behaviour, "Start");
            foreach (var routine in Coroutines.ToArray())
                if (!routine.MoveNext()) Coroutines.Remove(routine);
        }

        private static void Call(object target, string method)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var m = type.GetMethod(method, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
                if (m == null) continue;
                m.Invoke(target, null);
                return;
            }
        }
    }

    public class Renderer : Component
    {
        private Material[] _materials = new Material[0];

        public Material[] sharedMaterials
        {
            get => (Material[])_materials.Clone();
            set => _materials = (Material[])value.Clone();
        }
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }

    public class Shader : Object
    {
        internal readonly string[] Properties;

        public Shader(string name, params string[] properties)
        {
            this.name = name;
            Properties = properties;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Texture2D> _textures = new Dictionary<string, Texture2D>();
        private readonly Dictionary<string, Vector2> _scales = new Dictionary<string, Vector2>();
        private readonly Dictionary<string, Vector2> _offsets = new Dictionary<string, Vector2>();
        private readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();

        public Material(Shader shader) => this.shader = shader;

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            _textures = new Dictionary<string, Texture2D>(source._textures);
            _scales = new Dictionary<string, Vector2>(source._scales);
            _offsets = new Dictionary<string, Vector2>(source._offsets);
            _colors = new Dictionary<string, Color>(source._colors);
        }

        public Shader shader { get; set; }

        public bool HasProperty(string name) => shader != null && shader.Properties.Contains(name);

        public void SetTexture(string name, Texture2D value) => _textures[name] = value;
        public Texture2D GetTexture(string name) => _textures.TryGetValue(name, out var t) ? t : null;
        public void SetTextureScale(string name, Vector2 value) => _scales[name] = value;
        public Vector2 GetTextureScale(string name) => _scales.TryGetValue(name, out var v) ? v : new Vector2(1, 1);
        public void SetTextureOffset(string name, Vector2 value) => _offsets[name] = value;
        public void SetColor(string name, Color value) => _colors[name] = value;
        /// <summary>
        /// An unset color reads as all zeros here, whereas Unity gives the shader's default value.
        /// </summary>
        public Color GetColor(string name) => _colors.TryGetValue(name, out var c) ? c : default;
    }

    public class Texture2D : Object
    {
        /// <summary>
        /// Format and mip chain are ignored and no pixels are kept, only the size.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; internal set; }
        public int height { get; internal set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; }
        public int anisoLevel { get; set; }
    }

    public static class ImageConversion
    {
        /// <summary>Decodes PNG or JPEG bytes into the texture; false for bytes that are no image.</summary>
        public static bool LoadImage(Texture2D tex, byte[] data, bool markNonReadable)
        {
            ImageResult image;
            // Keeps only width and height and ignores markNonReadable; on bad bytes the texture is
            // left as it was, whereas Unity replaces it with a small question-mark image.
            try { image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            tex.width = image.Width;
            tex.height = image.Height;
            return true;
        }
    }

    public static class LayerMask
    {
        private static readonly string[] Layers = { "Default", "TransparentFX", "Ignore Raycast", "Player", "Water", "UI", "Props", "Enemies", "MapRadar" };

        public static int NameToLayer(string layerName) => Array.IndexOf(Layers, layerName);
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0, 0);
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1, 1, 1);
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static event Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>
        /// Loads nothing and raises sceneLoaded before returning, whereas Unity loads the scene on
        /// the next frame.
        /// </summary>
        public static void LoadScene(string sceneName) => sceneLoaded?.Invoke(new Scene { name = sceneName }, LoadSceneMode.Single);
    }
}
