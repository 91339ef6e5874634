// Stand-in for the Unity engine (UnityEngine): rendering state only (Camera, Renderer, Material, Shader, Texture, Mesh, MeshFilter). Not the real engine.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        /// <summary>
        /// This property has no setter and always follows the screen, unlike Unity, where a
        /// camera's aspect can be set by a script.
        /// </summary>
        public float aspect { get { return (float)Screen.width / Screen.height; } }
        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();

        // One shader object per name, as the engine has.
        public static Shader Find(string name)
        {
            Shader s;
            // An unknown name creates and caches a new shader here, unlike Unity, where
            // Shader.Find returns null for a shader it cannot find.
            if (!s_shaders.TryGetValue(name, out s))
            {
                s = new Shader();
                s.name = name;
                s_shaders[name] = s;
            }
            return s;
        }
    }

    public class Material : Object
    {
        public Shader shader;
        public Texture mainTexture;
        public Vector2 mainTextureOffset;

        readonly Dictionary<string, object> m_properties = new Dictionary<string, object>();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }

        public Material(Material source)
        {
            shader = source.shader;
            mainTexture = source.mainTexture;
            mainTextureOffset = source.mainTextureOffset;
            m_properties = new Dictionary<string, object>(source.m_properties);
            name = source.name;
        }

        internal override Object CloneAsset()
        {
            Material m = new Material(this);
            m.name = name + " (Instance)";
            return m;
        }

        public void SetMatrix(string propertyName, Matrix4x4 matrix) { m_properties[propertyName] = matrix; }

        public Matrix4x4 GetMatrix(string propertyName)
        {
            object value;
            return m_properties.TryGetValue(propertyName, out value) ? (Matrix4x4)value : Matrix4x4.identity;
        }
    }

    public class Texture : Object
    {
        internal int m_width = 1;
        internal int m_height = 1;

        public Vector2 texelSize { get { return new Vector2(1f / m_width, 1f / m_height); } }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            m_width = width > 0 ? width : 1;
            m_height = height > 0 ? height : 1;
        }
    }

    public sealed class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Vector3[] normals = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public int[] triangles = new int[0];

        public void Clear()
        {
            vertices = new Vector3[0];
            normals = new Vector3[0];
            uv = new Vector2[0];
            triangles = new int[0];
        }

        /// <summary>
        /// The body is empty here. Unity recomputes the mesh's bounding volume from its vertices.
        /// </summary>
        public void RecalculateBounds() { }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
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

        void Instance()
        {
            if (m_instanced) return;
            for (int i = 0; i < m_sharedMaterials.Length; i++)
            {
                if (m_sharedMaterials[i] != null) m_sharedMaterials[i] = (Material)m_sharedMaterials[i].CloneAsset();
            }
            m_instanced = true;
        }
    }

    public class MeshRenderer : Renderer
    {
    }
}
