// Plain stand-in for Unity's engine: renderers, materials, textures, sprites, camera, canvas and the UI Image (nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width;
        public int height;
    }

    /// <summary>
    /// Only the size is kept: there is no pixel data, unlike Unity's Texture2D.
    /// </summary>
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture;
    }

    public class Material : Object
    {
        [System.NonSerialized] readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        [System.NonSerialized] readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        [System.NonSerialized] readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        /// <summary>
        /// Unity builds a Material from a shader or from another material; this stub also allows
        /// one with no shader at all.
        /// </summary>
        public Material() => name = "New Material";

        public Material(Material source)
        {
            name = source.name;
            foreach (var p in source.textures) textures[p.Key] = p.Value;
            foreach (var p in source.colors) colors[p.Key] = p.Value;
            foreach (var p in source.floats) floats[p.Key] = p.Value;
        }

        public Texture mainTexture
        {
            get => GetTexture("_MainTex");
            set => SetTexture("_MainTex", value);
        }

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        public void SetTexture(string name, Texture value) => textures[name] = value;
        public Texture GetTexture(string name) => textures.TryGetValue(name, out var t) ? t : null;
        public void SetColor(string name, Color value) => colors[name] = value;
        public Color GetColor(string name) => colors.TryGetValue(name, out var c) ? c : Color.white;
        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out var f) ? f : 0f;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        [SerializeField] Material _sharedMaterial;
        [System.NonSerialized] Material _instance;

        public Material sharedMaterial
        {
            get => _sharedMaterial;
            set => _sharedMaterial = value;
        }

        /// <summary>As in Unity: the first read clones the shared material into this renderer's own instance.</summary>
        public Material material
        {
            get
            {
                if (_instance == null || _instance != _sharedMaterial)
                {
                    _instance = _sharedMaterial != null ? new Material(_sharedMaterial) { name = _sharedMaterial.name + " (Instance)" } : new Material();
                    _sharedMaterial = _instance;
                }
                return _instance;
            }
            set
            {
                _sharedMaterial = value;
                _instance = null;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class Camera : Behaviour
    {

        public static Camera main
        {
            get
            {
                foreach (var c in FindObjectsOfType<Camera>())
                    if (c.enabled && c.CompareTag("MainCamera"))
                        return c;
                return null;
            }
        }
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;

        public RectTransform rectTransform => gameObject.ToRectTransform();
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }
}
