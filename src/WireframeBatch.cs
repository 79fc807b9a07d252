/*
 * Draws many copies of one wireframe mesh with a single indirect instanced draw. setMesh, or
 * setMeshFromPropBounds, builds the shared mesh out of stroked edge quads plus optional plain
 * triangles, and stores its index count in the indirect arguments. Each frame, start clears the
 * instance list, add appends a matrix and packed per-instance data, and end uploads that list to a
 * structured buffer and issues DrawMeshInstancedIndirect on the render-graph command buffer. The
 * mesh should be set before end runs, or the recorded index count stays zero. Dispose releases the
 * mesh, the material and both graphics buffers.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.RenderGraphModule; // for RasterGraphContext

public class WireframeBatch: IDisposable
{
    private Mesh mesh;
    private Material material;
    /// <summary>
    /// One indirect-arguments entry. setMesh fills indexCountPerInstance and end fills
    /// instanceCount; the other fields keep their default of zero.
    /// </summary>
    private GraphicsBuffer bufferWithArgs;
    private GraphicsBuffer.IndirectDrawIndexedArgs[] bufferWithArgsData;
    /// <summary>
    /// Tracks how many elements perInstanceBuffer holds, so end can tell when it needs a larger
    /// one.
    /// </summary>
    private int perInstanceBufferCapacity = 0;
    private GraphicsBuffer? perInstanceBuffer;

    /// <summary>
    /// The field order and sizes must match wireframeVertexAttributes, because the list of these
    /// structs is uploaded to the vertex buffer as-is.
    /// </summary>
    private struct WireframeVertex // only used when filling the mesh data
    {
        public Vector4 f0; // per-triangle data for the first vertex
        public Vector4 f1; // per-triangle data for the second vertex
        public Vector4 f2; // per-triangle data for the third vertex
        public uint u0; // per-vertex integer data

        /// <summary>
        /// Builds a stroke vertex: A and B are the edge endpoints, C is a third point on the face,
        /// and the pixel width rides in f1.w. In u0, bit 0 set marks a stroke, bit 1 is sign and
        /// bit 2 is selectAB.
        /// </summary>
        public WireframeVertex(Vector3 posA, Vector3 posB, Vector3 posC, bool selectAB, bool sign, float widthInPx, Color color) {
            f0 = new Vector4(posA.x, posA.y, posA.z, 0.0f);
            f1 = new Vector4(posB.x, posB.y, posB.z, widthInPx);
            f2 = new Vector4(posC.x, posC.y, posC.z, 0.0f);

            uint flagSelectAB = (uint)((selectAB ? 1 : 0) << 2);
            uint flagSign = (uint)((sign ? 1 : 0) << 1);
            // For example, selectAB true and sign false give 4 | 0 | 1 = 5.
            uint flags = flagSelectAB | flagSign | 1;

            // Color channels are expected in 0..1 and end up in the top three bytes. r=1, g=0.5,
            // b=0 gives 255<<24 | 127<<16 | 0<<8, since 127.5 truncates to 127, with the flags in
            // the low byte.
            u0 = (uint)(color.r * 255) << 24 |
                (uint)(color.g * 255) << 16 |
                (uint)(color.b * 255) << 8 |
                flags;
        }

        /// <summary>
        /// Flags stay 0, with bit 0 clear, which marks a plain triangle vertex. f1 and f2 are
        /// zeroed because only the position is used.
        /// </summary>
        public WireframeVertex(Vector3 pos, Color color) { // constructor for normal triangle
            f0 = new Vector4(pos.x, pos.y, pos.z, 0.0f);
            f1 = Vector4.zero;
            f2 = Vector4.zero;

            uint flags = 0;
            u0 = (uint)(color.r * 255) << 24 |
                (uint)(color.g * 255) << 16 |
                (uint)(color.b * 255) << 8 |
                flags;
        }
    }

    /// <summary>
    /// Three float4 attributes and one uint32, matching f0, f1, f2 and u0 in that order.
    /// </summary>
    private static readonly VertexAttributeDescriptor[] wireframeVertexAttributes = new[]
    {
        new VertexAttributeDescriptor(VertexAttribute.TexCoord0, VertexAttributeFormat.Float32, 4),
        new VertexAttributeDescriptor(VertexAttribute.TexCoord1, VertexAttributeFormat.Float32, 4),
        new VertexAttributeDescriptor(VertexAttribute.TexCoord2, VertexAttributeFormat.Float32, 4),
        new VertexAttributeDescriptor(VertexAttribute.TexCoord3, VertexAttributeFormat.UInt32, 1),
    };

    /// <summary>
    /// The stride of the structured buffer is taken from Marshal.SizeOf of this struct, so adding
    /// fields changes the upload layout.
    /// </summary>
    struct PerInstanceData // only used when filling the metadata buffer
    {
        public Matrix4x4 objectMatrix;
        public Vec4u extra;
    }

    List<PerInstanceData> perInstanceDataList = new List<PerInstanceData>();
    /// <summary>
    /// Starts at -1 so the first end always pushes lineWidthInPx to the material.
    /// </summary>
    private float currentLineWidthInPx = -1;
    /// <summary>
    /// Changes take effect on the next end, which sends the width only when it differs from the
    /// last one sent.
    /// </summary>
    public float lineWidthInPx = 5;

    private readonly int lineWidthInPxShaderId = Shader.PropertyToID("_lineWidthInPx");
    private readonly int perInstanceDataShaderId = Shader.PropertyToID("_PerInstanceData");

    public WireframeBatch()
    {
        mesh = new Mesh();
        var shader = Shader.Find("Custom/InstancedWireframe");
        material = new Material(shader);

        // Five uints is the size of one indexed indirect-args record: index count, instance count,
        // start index, base vertex and start instance.
        bufferWithArgs = new GraphicsBuffer(GraphicsBuffer.Target.IndirectArguments, 1, 5 * sizeof(uint));
        bufferWithArgsData = new GraphicsBuffer.IndirectDrawIndexedArgs[1];
    }

    /// <summary>
    /// Call once per frame before any add, so instances from the previous frame are not drawn
    /// again.
    /// </summary>
    public void start() {
        perInstanceDataList.Clear();
    }

    public void add(PropHandle propHandle, Matrix4x4 objectMatrix, Color32 fillColor, Color32 lineColor) {
        // Alpha is dropped and the low byte stays zero, so only RGB goes through.
        uint fillUint = (uint)fillColor.r << 24 | (uint)fillColor.g << 16 | (uint)fillColor.b << 8;
        uint lineUint = (uint)lineColor.r << 24 | (uint)lineColor.g << 16 | (uint)lineColor.b << 8;

        var extra = new Vec4u { x = (uint)propHandle.real.v, y = propHandle.real.generation, z = fillUint, w = lineUint };

        perInstanceDataList.Add(new PerInstanceData { objectMatrix = objectMatrix, extra = extra });
    }

    /// <summary>
    /// With no instances it returns before touching any buffer or issuing a draw.
    /// </summary>
    public void end(RasterGraphContext context) {
        if(perInstanceDataList.Count == 0)
            return;

        if(currentLineWidthInPx != lineWidthInPx) {
            material.SetFloat(lineWidthInPxShaderId, lineWidthInPx);
            currentLineWidthInPx = lineWidthInPx;
        }

        // The buffer is sized to the list's Capacity rather than its Count, so it is rebuilt only
        // when the list's backing array grows. A new buffer must then be bound to the material
        // again.
        if(perInstanceBufferCapacity < perInstanceDataList.Capacity) {
            perInstanceBuffer?.Dispose();
            perInstanceBuffer = new GraphicsBuffer(GraphicsBuffer.Target.Structured, perInstanceDataList.Capacity, Marshal.SizeOf(typeof(PerInstanceData)));
            perInstanceBufferCapacity = perInstanceDataList.Capacity;
            material.SetBuffer(perInstanceDataShaderId, perInstanceBuffer);
        }
        // Uploads only the Count live entries, even though the buffer may be larger.
        perInstanceBuffer.SetData(perInstanceDataList, 0, 0, perInstanceDataList.Count);

        // Only instanceCount changes here. indexCountPerInstance keeps the value setMesh stored in
        // the same array.
        bufferWithArgsData[0].instanceCount = (uint)perInstanceDataList.Count;
        bufferWithArgs.SetData(bufferWithArgsData);
        context.cmd.DrawMeshInstancedIndirect(mesh, 0, material, 0, bufferWithArgs, 0);
    }

    /// <summary>
    /// Replaces the whole mesh: stroke quads for every face edge of complex come first, then, if it
    /// is given, triangleMesh copied in as plain black triangles.
    /// </summary>
    public void setMesh(ComplexPolygonMesh complex, Mesh? triangleMesh) {
        var verticesList = new List<WireframeVertex>();
        var indicesList = new List<UInt32>();

        { // complex wireframe mesh
            // Each edge becomes four vertices that differ only in the selectAB and sign flags,
            // joined into a quad of two triangles.
            void strokeLine(Vector3 a, Vector3 u, Vector3 v, float widthInPx, Color color) {
                UInt32 i = (UInt32)verticesList.Count;
                verticesList.Add(new WireframeVertex(a, u, v, false, true, widthInPx, color));
                verticesList.Add(new WireframeVertex(a, u, v, false, false, widthInPx, color));
                verticesList.Add(new WireframeVertex(a, u, v, true, true, widthInPx, color));
                verticesList.Add(new WireframeVertex(a, u, v, true, false, widthInPx, color));
                // The triangles are (0,1,2) and (1,3,2), sharing the 1–2 diagonal.
                indicesList.Add(i + 0);
                indicesList.Add(i + 1);
                indicesList.Add(i + 2);
                indicesList.Add(i + 1);
                indicesList.Add(i + 3);
                indicesList.Add(i + 2);
            }

            foreach (var face in complex.faces) {
                // Walks each face as a closed loop, so the last vertex connects back to the first.
                for (int i = 0; i < face.Count; i++) {
                    Vector3 a = complex.vertices[face[i]];
                    Vector3 b = complex.vertices[face[(i + 1) % face.Count]];
                    Vector3 c = default;
                    // Looks for the first face vertex after b that is not colinear with a and b.
                    // If none qualifies, the final step, j = Count-1, lands on b itself, and c
                    // ends as b.
                    for (int j = 0; j < face.Count; j++) {
                        c = complex.vertices[face[(i + 2 + j) % face.Count]];
                        if (!Utils.areColinear(a, b, c, 0.000001f)) {
                            break;
                        }
                    }

                    // The width of 5 and the cyan color are fixed here, separate from
                    // lineWidthInPx and from the per-instance colors.
                    strokeLine(a, b, c, 5, Color.cyan);
                }
            }
        }

        if(triangleMesh != null) { // triangle mesh
            // The triangle vertices come after the stroke vertices, so their indices are shifted.
            // For a box, 24 edges × 4 = 96 stroke vertices, so triangle vertex 0 becomes index 96.
            int vertexOffset = verticesList.Count;
            foreach (var v in triangleMesh.vertices) {
                verticesList.Add(new WireframeVertex(v, Color.black));
            }
            // Only submesh 0 of triangleMesh is copied.
            foreach (int i in triangleMesh.GetIndices(0)) {
                indicesList.Add((UInt32)(vertexOffset + i));
            }
        }

        mesh.SetVertexBufferParams(verticesList.Count, wireframeVertexAttributes);
        // 32-bit indices, matching the UInt32 list.
        mesh.SetIndexBufferParams(indicesList.Count, UnityEngine.Rendering.IndexFormat.UInt32);

        // These flags skip bounds recalculation and index validation, so the mesh's bounds are not
        // updated by this upload.
        var flags = MeshUpdateFlags.DontNotifyMeshUsers | MeshUpdateFlags.DontResetBoneBounds | MeshUpdateFlags.DontRecalculateBounds | MeshUpdateFlags.DontValidateIndices | MeshUpdateFlags.DontNotifyMeshUsers;
        mesh.SetVertexBufferData(verticesList, 0, 0, verticesList.Count, 0, flags);
        mesh.SetIndexBufferData(indicesList, 0, 0, indicesList.Count, flags);
        mesh.subMeshCount = 1;
        mesh.SetSubMesh(0, new UnityEngine.Rendering.SubMeshDescriptor(0, indicesList.Count), flags);

        // Saved for the indirect draw. The buffer itself is written in end.
        bufferWithArgsData[0].indexCountPerInstance = (uint)indicesList.Count;
    }

    /// <summary>
    /// Builds a box from the bounds. In the _xyz names, a first digit of 0 means xMax and 1 means
    /// xMin, while for y and z 0 means Min and 1 means Max.
    /// </summary>
    public void setMeshFromPropBounds(PropBounds b) {
        var _000 = new Vector3(b.xMax, b.yMin, b.zMin);
        var _001 = new Vector3(b.xMax, b.yMin, b.zMax);
        var _010 = new Vector3(b.xMax, b.yMax, b.zMin);
        var _011 = new Vector3(b.xMax, b.yMax, b.zMax);
        var _100 = new Vector3(b.xMin, b.yMin, b.zMin);
        var _101 = new Vector3(b.xMin, b.yMin, b.zMax);
        var _110 = new Vector3(b.xMin, b.yMax, b.zMin);
        var _111 = new Vector3(b.xMin, b.yMax, b.zMax);
        // Six quad faces, each a loop of four indices into the eight corners, giving 24 stroked
        // edges.
        var complex = new ComplexPolygonMesh {
            vertices = {
                _000,
                _001,
                _010,
                _011,
                _100,
                _101,
                _110,
                _111,
            },
            faces = {
                new List<short> { 3, 2, 0, 1 },
                new List<short> { 5, 7, 3, 1 },
                new List<short> { 4, 6, 7, 5 },
                new List<short> { 2, 6, 4, 0 },
                new List<short> { 6, 2, 3, 7 },
                new List<short> { 4, 5, 1, 0 },
            }
        };
        // The same eight corners, with 36 indices forming two triangles per face.
        var triangleMesh = new Mesh();
        var verts = new List<Vector3>();
        var triangles = new List<int>();
        verts.Add(_000);
        verts.Add(_001);
        verts.Add(_010);
        verts.Add(_011);
        verts.Add(_100);
        verts.Add(_101);
        verts.Add(_110);
        verts.Add(_111);
        triangles.Add(2);
        triangles.Add(3);
        triangles.Add(0);
        triangles.Add(0);
        triangles.Add(3);
        triangles.Add(1);
        triangles.Add(0);
        triangles.Add(1);
        triangles.Add(5);
        triangles.Add(5);
        triangles.Add(4);
        triangles.Add(0);
        triangles.Add(0);
        triangles.Add(4);
        triangles.Add(6);
        triangles.Add(6);
        triangles.Add(2);
        triangles.Add(0);
        triangles.Add(6);
        triangles.Add(4);
        triangles.Add(5);
        triangles.Add(5);
        triangles.Add(7);
        triangles.Add(6);
        triangles.Add(5);
        triangles.Add(1);
        triangles.Add(3);
        triangles.Add(3);
        triangles.Add(7);
        triangles.Add(5);
        triangles.Add(2);
        triangles.Add(6);
        triangles.Add(3);
        triangles.Add(3);
        triangles.Add(6);
        triangles.Add(7);
        triangleMesh.SetVertices(verts);
        triangleMesh.SetIndices(triangles, MeshTopology.Triangles, 0, true, 0);

        setMesh(complex, triangleMesh);
    }

    /// <summary>
    /// Destroys the mesh and material and disposes both graphics buffers; perInstanceBuffer may
    /// still be null if end never drew anything.
    /// </summary>
    public void Dispose() {
        GameObject.Destroy(mesh);
        GameObject.Destroy(material);
        bufferWithArgs.Dispose();
        perInstanceBuffer?.Dispose();
    }
}
