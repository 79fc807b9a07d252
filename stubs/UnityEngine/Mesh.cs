// Stand-in for the Unity engine (not the engine itself): a mesh keeps the vertex data, index data and
// sub-meshes that it is handed; nothing uploads them to a GPU.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum MeshTopology { Triangles }

    public class Mesh : Object
    {
        private Array vertexData;
        private int[] indexData = new int[0];
        private SubMeshDescriptor[] subMeshes = new SubMeshDescriptor[1];

        public Vector3[] vertices { get; private set; } = new Vector3[0];
        public int vertexCount { get; private set; }

        public int subMeshCount
        {
            get => subMeshes.Length;
            set => Array.Resize(ref subMeshes, value);
        }

        public void SetVertices(List<Vector3> inVertices)
        {
            vertices = inVertices.ToArray();
            vertexCount = vertices.Length;
        }

        public void SetIndices(List<int> indices, MeshTopology topology, int submesh, bool calculateBounds = true, int baseVertex = 0)
        {
            // The whole index array is replaced, so setting one sub-mesh wipes the indices of the
            // others, and baseVertex is ignored; in Unity each sub-mesh keeps its own indices.
            indexData = indices.ToArray();
            subMeshes[submesh] = new SubMeshDescriptor(0, indexData.Length, topology);
        }

        public int[] GetIndices(int submesh)
        {
            var d = subMeshes[submesh];
            return indexData.Skip(d.indexStart).Take(d.indexCount).ToArray();
        }

        public void SetVertexBufferParams(int vertexCount, params VertexAttributeDescriptor[] attributes)
        {
            // The attribute layout is ignored here; Unity builds the vertex buffer's layout from
            // these descriptors.
            this.vertexCount = vertexCount;
            vertexData = null;
        }

        public void SetVertexBufferData<T>(List<T> data, int dataStart, int meshBufferStart, int count, int stream = 0, MeshUpdateFlags flags = MeshUpdateFlags.Default) where T : struct
        {
            var buffer = vertexData as T[] ?? new T[vertexCount];
            data.CopyTo(dataStart, buffer, meshBufferStart, count);
            vertexData = buffer;
        }

        public void SetIndexBufferParams(int indexCount, IndexFormat format)
        {
            indexData = new int[indexCount];
        }

        public void SetIndexBufferData<T>(List<T> data, int dataStart, int meshBufferStart, int count, MeshUpdateFlags flags = MeshUpdateFlags.Default) where T : struct
        {
            for (int i = 0; i < count; i++)
                indexData[meshBufferStart + i] = Convert.ToInt32(data[dataStart + i]);
        }

        public void SetSubMesh(int index, SubMeshDescriptor desc, MeshUpdateFlags flags = MeshUpdateFlags.Default)
        {
            subMeshes[index] = desc;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum VertexAttribute { TexCoord0, TexCoord1, TexCoord2, TexCoord3 }

    public enum VertexAttributeFormat { Float32, UInt32 }

    public enum IndexFormat { UInt16, UInt32 }

    [Flags]
    public enum MeshUpdateFlags
    {
        Default = 0,
        DontValidateIndices = 1,
        DontResetBoneBounds = 2,
        DontNotifyMeshUsers = 4,
        DontRecalculateBounds = 8,
    }

    public struct VertexAttributeDescriptor
    {
        public VertexAttribute attribute;
        public VertexAttributeFormat format;
        public int dimension;

        public VertexAttributeDescriptor(VertexAttribute attribute, VertexAttributeFormat format, int dimension)
        {
            this.attribute = attribute;
            this.format = format;
            this.dimension = dimension;
        }
    }

    public struct SubMeshDescriptor
    {
        public int indexStart;
        public int indexCount;
        public MeshTopology topology;

        public SubMeshDescriptor(int indexStart, int indexCount, MeshTopology topology = MeshTopology.Triangles)
        {
            this.indexStart = indexStart;
            this.indexCount = indexCount;
            this.topology = topology;
        }
    }
}
