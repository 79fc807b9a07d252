/*
 * Checks that a wireframe box batch records nothing when empty and draws every added instance with
 * one indirect draw, read back from the stub command buffer's draw list.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.RenderGraphModule;
using Xunit;

public class WireframeBatchTests
{
    [Fact]
    public void aBoxBatchDrawsEveryInstanceInOneCall()
    {
        using var batch = new WireframeBatch();
        batch.setMeshFromPropBounds(new PropBounds { xMin = -1, xMax = 1, yMin = 0, yMax = 2, zMin = -1, zMax = 1 });
        var context = new RasterGraphContext { cmd = new RasterCommandBuffer() };
        batch.start();
        batch.end(context);
        Assert.Empty(context.cmd.draws);

        batch.add(new PropHandle(), new Matrix4x4(), new Color32(255, 0, 0, 255), new Color32(0, 0, 0, 255));
        batch.add(new PropHandle(), new Matrix4x4(), new Color32(0, 255, 0, 255), new Color32(0, 0, 0, 255));
        batch.end(context);

        var (mesh, material, bufferWithArgs) = Assert.Single(context.cmd.draws);
        // The expected mesh holds 24 strokes of 4 vertices plus the box's 8 corners, 104 vertices,
        // and 24 strokes of 6 indices plus 36 box indices, 180 indices.
        Assert.Equal(24 * 4 + 8, mesh.vertexCount);
        var indices = mesh.GetIndices(0);
        Assert.Equal(24 * 6 + 36, indices.Length);
        Assert.All(indices[144..], i => Assert.InRange(i, 96, 103)); // the box's triangles use the 8 corners after the strokes
        var args = new GraphicsBuffer.IndirectDrawIndexedArgs[1];
        bufferWithArgs.GetData(args);
        // Two adds give an instance count of 2, and each instance uses all 144 + 36 = 180 indices.
        Assert.Equal((2u, 180u), (args[0].instanceCount, args[0].indexCountPerInstance));
        Assert.Equal(5f, material.GetFloat(Shader.PropertyToID("_lineWidthInPx")));
    }
}
