using UnityEngine;

public static class Utils
{
    public static bool areColinear(Vector3 a, Vector3 b, Vector3 c, float epsilon)
    {
        // the cross product of (b - a) and (c - a) vanishes when the three points lie on one line
        float ux = b.x - a.x, uy = b.y - a.y, uz = b.z - a.z;
        float vx = c.x - a.x, vy = c.y - a.y, vz = c.z - a.z;
        float cx = uy * vz - uz * vy, cy = uz * vx - ux * vz, cz = ux * vy - uy * vx;
        return cx * cx + cy * cy + cz * cz <= epsilon * epsilon;
    }
}
