// Stand-in for the Unity engine (not the engine itself): a command buffer records the draws it is asked
// for, so a caller can see what was drawn; nothing is rendered.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public class RasterCommandBuffer
    {
        public readonly List<(Mesh mesh, Material material, GraphicsBuffer bufferWithArgs)> draws = new List<(Mesh, Material, GraphicsBuffer)>();

        public void DrawMeshInstancedIndirect(Mesh mesh, int submeshIndex, Material material, int shaderPass, GraphicsBuffer bufferWithArgs, int argsOffset)
        {
            draws.Add((mesh, material, bufferWithArgs));
        }
    }
}

namespace UnityEngine.Rendering.RenderGraphModule
{
    public struct RasterGraphContext
    {
        public RasterCommandBuffer cmd;
    }
}
