/*
 * Row-major grid of unmanaged values in AllocHGlobal memory, which starts uninitialised, so
 * zeroMemory must run before any read.
 */
using System;
using System.Runtime.InteropServices;

// Unmanaged memory, so the pointers that get returns stay put until Dispose.
public unsafe class UnManagedArray2D<T> : IDisposable where T : unmanaged
{
    public readonly int width;
    public readonly int height;
    private T* data;

    public UnManagedArray2D(int width, int height)
    {
        this.width = width;
        this.height = height;
        data = (T*)Marshal.AllocHGlobal(width * height * sizeof(T));
    }

    public void zeroMemory()
    {
        new Span<T>(data, width * height).Clear();
    }

    public T* get(int x, int y)
    {
        SUtil.DebugAssert(isPointValid(x, y));
        // Example: in a 64 by 1 array, (5, 0) is element 5; bounds are checked only in DEBUG
        // builds.
        return data + y * width + x;
    }

    public bool isPointValid(int x, int y)
    {
        return x >= 0 && y >= 0 && x < width && y < height;
    }

    public void Dispose()
    {
        Marshal.FreeHGlobal((IntPtr)data);
        data = null;
    }
}
