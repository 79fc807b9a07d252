/// <summary>
/// Plain float three-vector and unsigned four-vector value types.
/// </summary>
public struct Vec3f
{
    public float x, y, z;

    public Vec3f(float x, float y, float z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }
}

public struct Vec4u
{
    public uint x, y, z, w;
}
