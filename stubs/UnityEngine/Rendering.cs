// Stand-in for the Unity engine (UnityEngine): rendering state only (Camera with pinhole math, Renderer, Material, Shader, Texture, Mesh, MeshFilter). Not the real engine.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public float depth;
        public int cullingMask = -1;
        public bool orthographic;
        public float orthographicSize = 5f;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        public Rect rect = new Rect(0f, 0f, 1f, 1f);

        public float aspect { get { return (float)Screen.width / Screen.height; } set { } }
        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }
        public Rect pixelRect { get { return new Rect(0f, 0f, Screen.width, Screen.height); } }

        // The first enabled camera tagged MainCamera on an active object.
        public static Camera main
        {
            get
            {
                foreach (GameObject go in Runtime.Snapshot())
                {
                    if (go.tag != "MainCamera" || !go.activeInHierarchy) continue;
                    Camera c = go.GetComponent<Camera>();
                    if (c != null && c.enabled) return c;
                }
                return null;
            }
        }

        public static Camera[] allCameras
        {
            get
            {
                List<Camera> list = new List<Camera>();
                foreach (GameObject go in Runtime.Snapshot())
                {
                    if (!go.activeInHierarchy) continue;
                    Camera c = go.GetComponent<Camera>();
                    if (c != null && c.enabled) list.Add(c);
                }
                return list.ToArray();
            }
        }

        float FocalPixels { get { return Screen.height * 0.5f / Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }

        // Pixels from the bottom-left; z is the distance in front of the camera.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 p = transform.InverseTransformDirection(position - transform.position);
            if (orthographic)
            {
                float s = Screen.height * 0.5f / orthographicSize;
                return new Vector3(Screen.width * 0.5f + p.x * s, Screen.height * 0.5f + p.y * s, p.z);
            }
            float z = p.z == 0f ? 1e-5f : p.z;
            float f = FocalPixels;
            return new Vector3(Screen.width * 0.5f + p.x * f / z, Screen.height * 0.5f + p.y * f / z, p.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float x = position.x - Screen.width * 0.5f, y = position.y - Screen.height * 0.5f;
            Vector3 local;
            if (orthographic)
            {
                float s = orthographicSize / (Screen.height * 0.5f);
                local = new Vector3(x * s, y * s, position.z);
            }
            else
            {
                float f = FocalPixels;
                local = new Vector3(x * position.z / f, y * position.z / f, position.z);
            }
            return transform.position + transform.TransformDirection(local);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 s = WorldToScreenPoint(position);
            return new Vector3(s.x / Screen.width, s.y / Screen.height, s.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            return ScreenToWorldPoint(new Vector3(position.x * Screen.width, position.y * Screen.height, position.z));
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 far = ScreenToWorldPoint(new Vector3(position.x, position.y, 1f));
            Vector3 origin = orthographic ? ScreenToWorldPoint(new Vector3(position.x, position.y, 0f)) : transform.position;
            return new Ray(origin, far - origin);
        }

        public void Render() { }
    }

    public class Shader : Object
    {
        public static Shader Find(string name)
        {
            Shader s = new Shader();
            s.name = name;
            return s;
        }
    }

    public class Material : Object
    {
        public Shader shader;
        public Color color = Color.white;
        public Texture mainTexture;
        public Vector2 mainTextureOffset;
        public Vector2 mainTextureScale = Vector2.one;
        public int renderQueue = 2000;

        readonly Dictionary<string, object> m_properties = new Dictionary<string, object>();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }

        public Material(Material source)
        {
            shader = source.shader;
            color = source.color;
            mainTexture = source.mainTexture;
            mainTextureOffset = source.mainTextureOffset;
            mainTextureScale = source.mainTextureScale;
            renderQueue = source.renderQueue;
            m_properties = new Dictionary<string, object>(source.m_properties);
            name = source.name;
        }

        internal override Object CloneAsset()
        {
            Material m = new Material(this);
            m.name = name + " (Instance)";
            return m;
        }

        public bool HasProperty(string propertyName) { return propertyName == "_MainTex" || propertyName == "_Color" || m_properties.ContainsKey(propertyName); }

        public void SetMatrix(string propertyName, Matrix4x4 matrix) { m_properties[propertyName] = matrix; }
        public Matrix4x4 GetMatrix(string propertyName) { return m_properties.TryGetValue(propertyName, out object v) && v is Matrix4x4 ? (Matrix4x4)v : Matrix4x4.identity; }
        public void SetFloat(string propertyName, float value) { m_properties[propertyName] = value; }
        public float GetFloat(string propertyName) { return m_properties.TryGetValue(propertyName, out object v) && v is float ? (float)v : 0f; }
        public void SetVector(string propertyName, Vector4 value) { m_properties[propertyName] = value; }
        public Vector4 GetVector(string propertyName) { return m_properties.TryGetValue(propertyName, out object v) && v is Vector4 ? (Vector4)v : Vector4.zero; }

        public void SetColor(string propertyName, Color value)
        {
            if (propertyName == "_Color") color = value;
            else m_properties[propertyName] = value;
        }

        public Color GetColor(string propertyName)
        {
            if (propertyName == "_Color") return color;
            return m_properties.TryGetValue(propertyName, out object v) && v is Color ? (Color)v : Color.black;
        }

        public void SetTexture(string propertyName, Texture texture)
        {
            if (propertyName == "_MainTex") mainTexture = texture;
            else m_properties[propertyName] = texture;
        }

        public Texture GetTexture(string propertyName)
        {
            if (propertyName == "_MainTex") return mainTexture;
            return m_properties.TryGetValue(propertyName, out object v) ? v as Texture : null;
        }

        public void SetTextureOffset(string propertyName, Vector2 offset) { if (propertyName == "_MainTex") mainTextureOffset = offset; else m_properties[propertyName + "_ST_Offset"] = offset; }
        public void SetTextureScale(string propertyName, Vector2 scale) { if (propertyName == "_MainTex") mainTextureScale = scale; else m_properties[propertyName + "_ST_Scale"] = scale; }
    }

    public class Texture : Object
    {
        internal int m_width = 1;
        internal int m_height = 1;

        public int width { get { return m_width; } set { m_width = value; } }
        public int height { get { return m_height; } set { m_height = value; } }
        public Vector2 texelSize { get { return new Vector2(1f / m_width, 1f / m_height); } }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            m_width = width > 0 ? width : 1;
            m_height = height > 0 ? height : 1;
        }

        public void Apply() { }
    }

    public sealed class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Vector3[] normals = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public Color[] colors = new Color[0];
        public int[] triangles = new int[0];
        Bounds m_bounds;

        public Mesh() { }

        public int vertexCount { get { return vertices != null ? vertices.Length : 0; } }

        public Bounds bounds
        {
            get { return m_bounds; }
            set { m_bounds = value; }
        }

        public void Clear()
        {
            vertices = new Vector3[0];
            normals = new Vector3[0];
            uv = new Vector2[0];
            colors = new Color[0];
            triangles = new int[0];
            m_bounds = new Bounds();
        }

        public void RecalculateBounds()
        {
            if (vertexCount == 0)
            {
                m_bounds = new Bounds();
                return;
            }
            Bounds b = new Bounds(vertices[0], Vector3.zero);
            foreach (Vector3 v in vertices) b.Encapsulate(v);
            m_bounds = b;
        }

        public void RecalculateNormals()
        {
            normals = new Vector3[vertexCount];
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                int a = triangles[i], b = triangles[i + 1], c = triangles[i + 2];
                Vector3 n = Vector3.Cross(vertices[b] - vertices[a], vertices[c] - vertices[a]);
                normals[a] += n;
                normals[b] += n;
                normals[c] += n;
            }
            for (int i = 0; i < normals.Length; i++) normals[i] = normals[i].normalized;
        }

        public void MarkDynamic() { }
    }

    public sealed class MeshFilter : Component
    {
        Mesh m_mesh;
        public Mesh sharedMesh;

        // The engine gives the filter its own copy on first access.
        public Mesh mesh
        {
            get
            {
                if (m_mesh == null)
                {
                    m_mesh = sharedMesh != null ? (Mesh)sharedMesh.CloneAsset() : new Mesh();
                    sharedMesh = m_mesh;
                }
                return m_mesh;
            }
            set
            {
                m_mesh = value;
                sharedMesh = value;
            }
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public bool castShadows = true;
        public bool receiveShadows = true;
        Material[] m_sharedMaterials = new Material[0];
        bool m_instanced;

        public Material sharedMaterial
        {
            get { return m_sharedMaterials.Length > 0 ? m_sharedMaterials[0] : null; }
            set
            {
                if (m_sharedMaterials.Length == 0) m_sharedMaterials = new Material[1];
                m_sharedMaterials[0] = value;
                m_instanced = false;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_sharedMaterials.Clone(); }
            set
            {
                m_sharedMaterials = value != null ? (Material[])value.Clone() : new Material[0];
                m_instanced = false;
            }
        }

        // The first access gives this renderer its own copies of the materials, as the engine does.
        public Material material
        {
            get
            {
                if (m_sharedMaterials.Length == 0) m_sharedMaterials = new Material[] { new Material((Shader)null) };
                Instance();
                return m_sharedMaterials[0];
            }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get
            {
                Instance();
                return (Material[])m_sharedMaterials.Clone();
            }
            set { sharedMaterials = value; }
        }

        void Instance()
        {
            if (m_instanced) return;
            for (int i = 0; i < m_sharedMaterials.Length; i++)
            {
                if (m_sharedMaterials[i] != null) m_sharedMaterials[i] = (Material)m_sharedMaterials[i].CloneAsset();
            }
            m_instanced = true;
        }

        public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }

        public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
    }
}
