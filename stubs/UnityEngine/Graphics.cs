// Stand-in for the Unity engine (not the engine itself): materials, shaders and GPU buffers keep what they
// are handed so that it can be read back; the renderer and the shaders' GPU code are not rebuilt.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, int> propertyIds = new Dictionary<string, int>();

        public string name;

        /// <summary>
        /// Always returns a new Shader, even for a name no shader has; Unity returns null for a
        /// shader it cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };

        public static int PropertyToID(string name)
        {
            lock (propertyIds)
            {
                if (!propertyIds.TryGetValue(name, out var id))
                    propertyIds[name] = id = propertyIds.Count + 1;
                return id;
            }
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        private readonly Dictionary<int, GraphicsBuffer> buffers = new Dictionary<int, GraphicsBuffer>();

        public Shader shader;

        public Material(Shader shader) { this.shader = shader; }

        public void SetFloat(int nameID, float value) => floats[nameID] = value;
        public float GetFloat(int nameID) => floats.TryGetValue(nameID, out var value) ? value : 0;
        public void SetBuffer(int nameID, GraphicsBuffer value) => buffers[nameID] = value;
    }

    public class GraphicsBuffer : IDisposable
    {
        public enum Target { IndirectArguments, Structured }

        public struct IndirectDrawIndexedArgs
        {
            public uint indexCountPerInstance;
            public uint instanceCount;
            public uint startIndex;
            public uint baseVertexIndex;
            public uint startInstance;
        }

        private readonly int count;
        private Array contents;

        public GraphicsBuffer(Target target, int count, int stride)
        {
            // Target and stride are dropped and no GPU memory is made; Unity allocates the buffer
            // from them.
            this.count = count;
        }

        public void SetData(Array data)
        {
            contents = Array.CreateInstance(data.GetType().GetElementType(), count);
            Array.Copy(data, contents, Math.Min(data.Length, count));
        }

        public void SetData<T>(List<T> data, int managedBufferStartIndex, int graphicsBufferStartIndex, int count) where T : struct
        {
            var buffer = contents as T[] ?? new T[this.count];
            data.CopyTo(managedBufferStartIndex, buffer, graphicsBufferStartIndex, count);
            contents = buffer;
        }

        public void GetData(Array data) => Array.Copy(contents, data, data.Length);

        public void Dispose() => contents = null;
    }
}
