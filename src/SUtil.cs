/*
 * Assertion helpers that throw System.Exception, plus an in-place Fisher-Yates shuffle.
 */
using System;

public static class SUtil
{
    public static void ReleaseAssert(bool condition, string message)
    {
        if (!condition) throw new Exception(message);
    }

    public static void ReleaseAssert(bool condition) => ReleaseAssert(condition, "assertion failed");

    /// <summary>
    /// Calls, including evaluation of their arguments, are removed in builds without DEBUG.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG")]
    public static void DebugAssert(bool condition) => ReleaseAssert(condition);

    public static void shuffle<T>(T[] array, System.Random random) // Fisher-Yates
    {
        for (int i = array.Length - 1; i > 0; i--)
        {
            // j runs from 0 to i inclusive, so an element may stay in place.
            int j = random.Next(i + 1);
            (array[i], array[j]) = (array[j], array[i]);
        }
    }
}
