// Stand-in for the Easy Decal asset's runtime types that RuntimeDecalCombiner uses, written from
// that caller; not the asset's code. DynamicMesh does the real merging.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ch.sycoforge.Decal
{
    public enum SourceMode
    {
        Projector,
        Mesh
    }

    public enum RecreationMode
    {
        Full
    }

    public class DecalTextureAtlas : ScriptableObject
    {
        public Material Material;
    }

    /// <summary>
    /// The geometry a projector decal has cast.
    /// </summary>
    public class DecalProjector
    {
        public Mesh Mesh;
    }

    public class DecalBase : MonoBehaviour
    {
        public static Transform DecalRoot;
    }

    public class EasyDecal : DecalBase
    {
        public SourceMode Source;
        public DecalProjector Projector;
        public DecalTextureAtlas Atlas;

        public Matrix4x4 LocalToWorldMatrix => transform.localToWorldMatrix;
    }
}

namespace ch.sycoforge.Decal.Projectors.Geometry
{
    /// <summary>
    /// Gathers meshes into one.
    /// </summary>
    public class DynamicMesh
    {
        readonly List<Vector3> vertices = new List<Vector3>();
        readonly List<int> triangles = new List<int>();

        public DynamicMesh(Transform root, RecreationMode mode)
        {
        }

        /// <summary>
        /// Appends the mesh's vertices moved by both matrices, and its triangles offset by the
        /// vertices already held.
        /// </summary>
        public void Add(Mesh mesh, Matrix4x4 localToWorld, Matrix4x4 worldToLocal)
        {
            int offset = vertices.Count;
            vertices.AddRange(mesh.vertices.Select(v => worldToLocal.MultiplyPoint3x4(localToWorld.MultiplyPoint3x4(v))));
            triangles.AddRange(mesh.triangles.Select(t => t + offset));
        }

        public Mesh ConvertToMesh(Mesh mesh)
        {
            return new Mesh { vertices = vertices.ToArray(), triangles = triangles.ToArray() };
        }
    }
}
