/*
 * Data holders: vertex positions with faces as lists of shorts, and per-axis min/max extents.
 */
using System.Collections.Generic;
using UnityEngine;

public class ComplexPolygonMesh
{
    public List<Vector3> vertices = new List<Vector3>();
    public List<List<short>> faces = new List<List<short>>();
}

public struct PropBounds
{
    public float xMin, xMax, yMin, yMax, zMin, zMax;
}
