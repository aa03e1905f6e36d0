// Stand-in for the Unity engine (not Unity's code): materials, renderers, meshes, particles, the
// animator and the camera keep the values they are given; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object { }
    public class Sprite : Object { }

    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader in this stub, unlike Unity, which returns null for a shader
        /// it cannot find.
        /// </summary>
        public static Shader Find(string shaderName) => new Shader { name = shaderName };
    }

    public class Material : Object
    {
        public Shader shader;
        public Color color = Color.white;
        public Texture mainTexture;
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }

        public Material(Material source)
        {
            shader = source.shader; color = source.color; mainTexture = source.mainTexture; name = source.name;
            properties = new Dictionary<string, object>(source.properties);
        }

        public void SetColor(string property, Color value) => properties[property] = value;
        public Color GetColor(string property) => properties.TryGetValue(property, out object v) ? (Color)v : Color.clear;
        public void SetVector(string property, Vector4 value) => properties[property] = value;
        public Vector4 GetVector(string property) => properties.TryGetValue(property, out object v) ? (Vector4)v : default;
    }

    public class MaterialPropertyBlock
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        public void SetColor(string property, Color value) => colors[property] = value;
        public Color GetColor(string property) => colors.TryGetValue(property, out Color c) ? c : Color.clear;
        internal void CopyFrom(MaterialPropertyBlock other) { colors.Clear(); foreach (var p in other.colors) colors[p.Key] = p.Value; }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        /// <summary>
        /// A plain shared field here, while Unity's renderer.material getter hands back a
        /// per-renderer copy of the material.
        /// </summary>
        public Material material;
        [NonSerialized] MaterialPropertyBlock block = new MaterialPropertyBlock();

        /// <summary>
        /// materialIndex is ignored and every renderer keeps a single block, unlike Unity, where
        /// each material slot can have its own block.
        /// </summary>
        public void GetPropertyBlock(MaterialPropertyBlock properties, int materialIndex) => properties.CopyFrom(block);
        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex) => block.CopyFrom(properties);
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }
    public class SpriteRenderer : Renderer { public Sprite sprite; }

    public class LineRenderer : Renderer
    {
        public Vector3[] positions = new Vector3[2];
        public void SetPosition(int index, Vector3 position) => positions[index] = position;
        public Vector3 GetPosition(int index) => positions[index];
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Bounds bounds;

        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = default; return; }
            Vector3 lo = vertices[0], hi = vertices[0];
            foreach (Vector3 v in vertices)
            {
                lo = new Vector3(Math.Min(lo.x, v.x), Math.Min(lo.y, v.y), Math.Min(lo.z, v.z));
                hi = new Vector3(Math.Max(hi.x, v.x), Math.Max(hi.y, v.y), Math.Max(hi.z, v.z));
            }
            bounds = new Bounds((lo + hi) / 2, hi - lo);
        }
    }

    public class MeshFilter : Component { public Mesh mesh; }

    public class ParticleSystem : Component
    {
        internal Color color = Color.white;
        public MainModule main => new MainModule(this);

        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) => this.system = system;
            public Color startColor { get => system.color; set => system.color = value; }
        }
    }

    /// <summary>Keeps parameters and layer weights; animation events are wired by the host, as the clips would fire them.</summary>
    public class Animator : Behaviour
    {
        [NonSerialized] readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        [NonSerialized] readonly Dictionary<int, float> weights = new Dictionary<int, float>();
        List<(string parameter, object value, string method, float delay)> events = new List<(string, object, string, float)>();
        [NonSerialized] readonly List<(float at, string method)> due = new List<(float, string)>();
        public bool applyRootMotion;

        /// <summary>Host call: when the trigger is set (value null) or the bool changes to value, send method at once or, after
        /// a delay, in the animation step that follows Update.</summary>
        public void WireEvent(string parameter, object value, string method, float delay = 0) => events.Add((parameter, value, method, delay));

        void Set(string name, object value)
        {
            // An unset parameter holds its type's default, as the controller's parameters start.
            object old = parameters.TryGetValue(name, out object current) ? current : Activator.CreateInstance(value.GetType());
            parameters[name] = value;
            foreach (var e in events.ToArray())
                if (e.parameter == name && (e.value == null || (Equals(e.value, value) && !Equals(old, value))))
                {
                    if (e.delay > 0) due.Add((Time.time + e.delay, e.method));
                    else SendMessage(e.method);
                }
        }

        internal void Tick()
        {
            for (int i = 0; i < due.Count; i++)
            {
                if (due[i].at > Time.time) continue;
                string method = due[i].method;
                due.RemoveAt(i);
                SendMessage(method);
                i = -1;
            }
        }

        public void SetFloat(string name, float value) => Set(name, value);
        public void SetBool(string name, bool value) => Set(name, value);
        public void SetInteger(string name, int value) => Set(name, value);
        /// <summary>
        /// The trigger stays true for good, so GetBool reads true afterwards, unlike Unity, where a
        /// transition consumes the trigger.
        /// </summary>
        public void SetTrigger(string name) => Set(name, true);
        public bool GetBool(string name) => parameters.TryGetValue(name, out object v) && (bool)v;
        public int GetInteger(string name) => parameters.TryGetValue(name, out object v) ? (int)v : 0;
        public void SetLayerWeight(int layer, float weight) => weights[layer] = weight;
        /// <summary>
        /// Every unset layer reads 0 here, including layer 0, while Unity's base layer weight is
        /// always 1.
        /// </summary>
        public float GetLayerWeight(int layer) => weights.TryGetValue(layer, out float w) ? w : 0;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60;

        public static Camera main
        {
            get
            {
                foreach (GameObject g in GameObject.FindGameObjectsWithTag("MainCamera"))
                    if (g.GetComponent<Camera>() is Camera c && c.enabled) return c;
                return null;
            }
        }

        public Ray ViewportPointToRay(Vector3 viewport)
        {
            // The ray starts at the camera position, while Unity's ray starts on the near clip
            // plane.
            float h = (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2), aspect = (float)Screen.width / Screen.height;
            Vector3 local = new Vector3((viewport.x - 0.5f) * 2 * h * aspect, (viewport.y - 0.5f) * 2 * h, 1);
            return new Ray(transform.position, transform.rotation * local);
        }
    }
}
