/*
 * Unity component holding a complex mesh asset and an optional triangle mesh.
 */
using UnityEngine;

public class WireframeData : MonoBehaviour
{
    public TextAsset complexMesh;
    public Mesh? triangleMesh;
}
