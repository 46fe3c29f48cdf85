/// <summary>
/// Two-component float vector in shader style, used for values such as LCDShader's uv. x and y
/// double as r and g, and two-letter swizzle properties read or write the components in a chosen
/// order. A float converts implicitly to both components, and the operators work component by
/// component. Being a struct, each operator changes its by-value parameter copy and returns it,
/// leaving the caller's values untouched.
/// </summary>
public struct float2
{
    public float x;
    public float y;

    public float2(float pX, float pY)
    {
        x = pX;
        y = pY;
    }

    public float r { get { return x; } set { x = value; } }
    public float g { get { return y; } set { y = value; } }

    public float2(float value)
    {
        this.x = value;
        this.y = value;
    }

    /// <summary>
    /// Splats the scalar: 2f becomes (2, 2), so adding a float2 and 1f adds 1 to both components.
    /// </summary>
    public static implicit operator float2(float vec)
    {
        return new float2(vec, vec);
    }

    public float2 rr { get { return new float2(x, x); } set { this.x = value.x; this.x = value.y; } }
    public float2 xx { get { return new float2(x, x); } set { this.x = value.x; this.x = value.y; } }
    /// <summary>
    /// This setter writes value.x into y and value.y into x, so gr = (1, 2) gives x = 2 and y = 1.
    /// </summary>
    public float2 gr { get { return new float2(y, x); } set { this.y = value.x; this.x = value.y; } }
    public float2 yx { get { return new float2(y, x); } set { this.y = value.x; this.x = value.y; } }
    public float2 rg { get { return new float2(x, y); } set { this.x = value.x; this.y = value.y; } }
    public float2 xy { get { return new float2(x, y); } set { this.x = value.x; this.y = value.y; } }
    public float2 gg { get { return new float2(y, y); } set { this.y = value.x; this.y = value.y; } }
    public float2 yy { get { return new float2(y, y); } set { this.y = value.x; this.y = value.y; } }

    #region Public static methods

    // Negation
    public static float2 operator -(float2 value)
    {
        value.x = -value.x;
        value.y = -value.y;
        return value;
    }

    // Equality
    public static bool operator ==(float2 value1, float2 value2)
    {
        // Exact float comparison: a NaN component makes == false and != true.
        return value1.x == value2.x && value1.y == value2.y;
    }

    public static bool operator !=(float2 value1, float2 value2)
    {
        return value1.x != value2.x || value1.y != value2.y;
    }

    // Maths: Addition
    public static float2 operator +(float2 value1, float2 value2)
    {
        value1.x += value2.x;
        value1.y += value2.y;
        return value1;
    }

    // Maths: Subtraction
    public static float2 operator -(float2 value1, float2 value2)
    {
        value1.x -= value2.x;
        value1.y -= value2.y;
        return value1;
    }

    // Maths: Multiplication
    public static float2 operator *(float2 value1, float2 value2)
    {
        value1.x *= value2.x;
        value1.y *= value2.y;
        return value1;
    }

    public static float2 operator *(float2 value1, float scaleFactor)
    {
        value1.x *= scaleFactor;
        value1.y *= scaleFactor;
        return value1;
    }

    public static float2 operator *(float scaleFactor, float2 value1)
    {
        value1.x *= scaleFactor;
        value1.y *= scaleFactor;
        return value1;
    }

    // Maths: Division
    public static float2 operator /(float2 value1, float2 value2)
    {
        value1.x /= value2.x;
        value1.y /= value2.y;
        return value1;
    }

    public static float2 operator /(float2 value1, float divider)
    {
        // Divides by multiplying with 1/divider, so (4, 6) / 2 gives (2, 3); a divider of 0 makes
        // nonzero components infinite and zero components NaN.
        float reciprocal = 1f / divider;
        value1.x *= reciprocal;
        value1.y *= reciprocal;
        return value1;
    }

    #endregion
}
