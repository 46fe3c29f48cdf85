/// <summary>
/// Float versions of System.Math, plus the engine's own helpers.
/// </summary>
public static class Math
{
    public static float Abs(float v) { return System.Math.Abs(v); }
    public static float Min(float a, float b) { return System.Math.Min(a, b); }
    public static float Max(float a, float b) { return System.Math.Max(a, b); }
    public static float Clamp(float v, float min, float max) { return System.Math.Min(max, System.Math.Max(min, v)); }
    public static int Sign(float v) { return System.Math.Sign(v); }
    public static int Round(float v) { return (int)System.Math.Round(v); }
    public static int Ceiling(float v) { return (int)System.Math.Ceiling(v); }
    public static float Floor(float v) { return (float)System.Math.Floor(v); }
    public static float Sqrt(float v) { return (float)System.Math.Sqrt(v); }
    public static float Pow(float x, float y) { return (float)System.Math.Pow(x, y); }
    public static double Pow(double x, double y) { return System.Math.Pow(x, y); }
    public static float Exp(float v) { return (float)System.Math.Exp(v); }
    public static float Sin(float v) { return (float)System.Math.Sin(v); }
    public static double Sin(double v) { return System.Math.Sin(v); }
    public static float Cos(float v) { return (float)System.Math.Cos(v); }
    public static float Tan(float v) { return (float)System.Math.Tan(v); }
    public static float Asin(float v) { return (float)System.Math.Asin(v); }
    public static float Acos(float v) { return (float)System.Math.Acos(v); }
    public static float Atan(float v) { return (float)System.Math.Atan(v); }
    public static float Sinh(float v) { return (float)System.Math.Sinh(v); }
    public static float Cosh(float v) { return (float)System.Math.Cosh(v); }
    public static float Tanh(float v) { return (float)System.Math.Tanh(v); }
    public static float DegToRad(float deg) { return deg * (float)System.Math.PI / 180f; }
    public static float RadToDeg(float rad) { return rad * 180f / (float)System.Math.PI; }

    /// <summary>
    /// Where v lies between min and max, as 0 to 1 (outside that range it goes beyond).
    /// </summary>
    public static float Normalize(float v, float min, float max) { return (v - min) / (max - min); }

    /// <summary>
    /// The grid corner at or before v: snapping (37, -5) to 16x16 gives (32, -16).
    /// </summary>
    public static Vec2 Snap(Vec2 v, float gridX, float gridY)
    {
        return new Vec2(Floor(v.x / gridX) * gridX, Floor(v.y / gridY) * gridY);
    }

    /// <summary>
    /// The part of r inside clip; an empty rectangle when they do not meet.
    /// </summary>
    public static Rectangle ClipRectangle(Rectangle r, Rectangle clip)
    {
        float left = Max(r.x, clip.x), top = Max(r.y, clip.y);
        float right = Min(r.right, clip.right), bottom = Min(r.bottom, clip.bottom);
        return new Rectangle(left, top, Max(0, right - left), Max(0, bottom - top));
    }
}

public static class Collision
{
    /// <summary>
    /// Inside or on the top and left edges.
    /// </summary>
    public static bool Point(Vec2 p, Rectangle r)
    {
        return p.x >= r.x && p.x < r.x + r.width && p.y >= r.y && p.y < r.y + r.height;
    }

    /// <summary>
    /// True when the rectangles overlap; touching edges do not count.
    /// </summary>
    public static bool Rect(Rectangle a, Rectangle b)
    {
        return a.x < b.x + b.width && b.x < a.x + a.width && a.y < b.y + b.height && b.y < a.y + a.height;
    }
}

public static class Lerp
{
    /// <summary>
    /// Moves current toward target by at most amount, never past it.
    /// </summary>
    public static float Value(float current, float target, float amount)
    {
        if (current < target)
            return Math.Min(current + amount, target);
        return Math.Max(current - amount, target);
    }

    public static Vec2 Value(Vec2 current, Vec2 target, float amount)
    {
        Vec2 diff = target - current;
        float length = diff.length;
        if (length <= amount)
            return target;
        return current + diff * (amount / length);
    }
}

public static class Curve
{
    /// <summary>
    /// The point at t (0 to 1) of the Bezier curve through the control points; segments is the
    /// number of steps the caller draws it in.
    /// </summary>
    public static Vec2 Calculate(float t, int segments, Vec2[] points)
    {
        Vec2[] p = (Vec2[])points.Clone();
        for (int n = p.Length - 1; n > 0; n--)
            for (int i = 0; i < n; i++)
                p[i] = p[i] * (1 - t) + p[i + 1] * t;
        return p[0];
    }
}
