/*
 * Small value types for 2D and 3D math, all structs. Vec2 has component-wise arithmetic and exact
 * equality, and converts implicitly from a float and to Point. Point holds whole numbers and
 * converts back with toVec2.
 */
using System;

/// <summary>
/// A 2D vector of floats, copied by value.
/// </summary>
public struct Vec2
{
    public float x;
    public float y;

    public Vec2(float pX, float pY)
    {
        x = pX;
        y = pY;
    }

    public Vec2(float pXY)
    {
        x = pXY;
        y = pXY;
    }

    public static Vec2 Zero { get { return new Vec2(0, 0); } }
    public static Vec2 One { get { return new Vec2(1, 1); } }

    /// <summary>
    /// Euclidean length, e.g. (3, 4) gives 5.
    /// </summary>
    public float length { get { return (float)Math.Sqrt(x * x + y * y); } }

    public static Vec2 operator +(Vec2 a, Vec2 b) { return new Vec2(a.x + b.x, a.y + b.y); }
    public static Vec2 operator -(Vec2 a, Vec2 b) { return new Vec2(a.x - b.x, a.y - b.y); }
    /// <summary>
    /// Multiplies component by component, not a dot product: (2, 3) * (4, 5) gives (8, 15).
    /// </summary>
    public static Vec2 operator *(Vec2 a, Vec2 b) { return new Vec2(a.x * b.x, a.y * b.y); }
    public static Vec2 operator *(Vec2 a, float b) { return new Vec2(a.x * b, a.y * b); }
    public static Vec2 operator /(Vec2 a, float b) { return new Vec2(a.x / b, a.y / b); }
    /// <summary>
    /// Exact float comparison with no tolerance, so a NaN component makes a vector unequal to
    /// itself.
    /// </summary>
    public static bool operator ==(Vec2 a, Vec2 b) { return a.x == b.x && a.y == b.y; }
    public static bool operator !=(Vec2 a, Vec2 b) { return !(a == b); }

    /// <summary>
    /// A float fills both components, so 2f becomes (2, 2) wherever a Vec2 is expected.
    /// </summary>
    public static implicit operator Vec2(float v) { return new Vec2(v); }
    /// <summary>
    /// The int casts truncate toward zero: (1.7, -1.7) becomes (1, -1).
    /// </summary>
    public static implicit operator Point(Vec2 v) { return new Point((int)v.x, (int)v.y); }

    public override bool Equals(object obj) { return obj is Vec2 && (Vec2)obj == this; }
    public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() * 397); }
    public override string ToString() { return "(" + x + ", " + y + ")"; }
}

/// <summary>
/// A 3D vector of floats; Matrix builds from and decomposes into it.
/// </summary>
public struct Vec3
{
    public float x;
    public float y;
    public float z;

    public Vec3(float pX, float pY, float pZ)
    {
        x = pX;
        y = pY;
        z = pZ;
    }
}

/// <summary>
/// A rotation as Matrix.Decompose gives it.
/// </summary>
public struct Quaternion
{
    public float x;
    public float y;
    public float z;
    public float w;
}

/// <summary>
/// A point of whole numbers, copied by value.
/// </summary>
public struct Point
{
    public int x;
    public int y;

    public Point(int pX, int pY)
    {
        x = pX;
        y = pY;
    }

    public Vec2 toVec2() { return new Vec2(x, y); }

    public static Point operator +(Point a, Point b) { return new Point(a.x + b.x, a.y + b.y); }
    public static bool operator ==(Point a, Point b) { return a.x == b.x && a.y == b.y; }
    public static bool operator !=(Point a, Point b) { return !(a == b); }

    public override bool Equals(object obj) { return obj is Point && (Point)obj == this; }
    /// <summary>
    /// Multiplying y by 397 keeps swapped points apart under XOR: (1, 2) hashes to 795 and (2, 1)
    /// to 399.
    /// </summary>
    public override int GetHashCode() { return x ^ (y * 397); }
}
