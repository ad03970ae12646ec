/*
 * Adds a method form that returns the vector's squared length, with no square root.
 */
using UnityEngine;

// Vector3 的辅助扩展
public static class Vector3Ex
{
    public static float SqrMagnitude(this Vector3 v)
    {
        return v.sqrMagnitude;
    }
}
