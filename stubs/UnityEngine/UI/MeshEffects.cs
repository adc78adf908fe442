// Stand-in for UnityEngine.UI.BaseMeshEffect, UnityEngine.UI.VertexHelper and UnityEngine.UIVertex
// (Unity engine), written for this project's stand-in engine.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    /// <summary>
    /// One vertex of a UI mesh.
    /// </summary>
    public struct UIVertex
    {
        public Vector3 normal;
        public Vector4 tangent;
        public Vector4 uv1;
    }
}

namespace UnityEngine.UI
{
    /// <summary>
    /// The vertices of a graphic's mesh while a mesh effect changes them.
    /// </summary>
    public class VertexHelper
    {
        private readonly List<UIVertex> Vertices = new List<UIVertex>();

        public int currentVertCount => Vertices.Count;

        public void PopulateUIVertex(ref UIVertex vertex, int i) => vertex = Vertices[i];

        public void SetUIVertex(UIVertex vertex, int i) => Vertices[i] = vertex;
    }

    /// <summary>
    /// A component that changes the mesh of the graphic beside it when the mesh is built. The
    /// stand-in builds no meshes (it draws nothing), so effects keep their settings only.
    /// </summary>
    public abstract class BaseMeshEffect : UIBehaviour
    {
        public abstract void ModifyMesh(VertexHelper vh);
    }
}
