/*
 * Holds the engine's small shared value types and markers: four-float vectors, HSV and HSL colours
 * with conversions to and from the RGB Color, a composable Transform, editor and engine
 * interfaces, class attributes, and input, cursor and sorting enums. Colour conversion goes both
 * ways through ColorConversion. HSVColor.ToRGB and HSLColor.ToRGB each work out a chroma and a
 * smallest channel and pass them to FromChroma. ToHSV and ToHSL share Hue, which also returns the
 * largest and smallest channel for them to derive saturation and value or luminosity.
 */
using System;
using XKeys = Microsoft.Xna.Framework.Input.Keys;

public struct Vec4
{
    public float x;
    public float y;
    public float z;
    public float w;

    public Vec4(float pX, float pY, float pZ, float pW)
    {
        x = pX;
        y = pY;
        z = pZ;
        w = pW;
    }
}

/// <summary>
/// Shader-language stand-in, like float2.
/// </summary>
public struct float4
{
    public float x;
    public float y;
    public float z;
    public float w;

    public float4(float pX, float pY, float pZ, float pW)
    {
        x = pX;
        y = pY;
        z = pZ;
        w = pW;
    }
}

/// <summary>
/// Hue in degrees (0 to 360), saturation and value from 0 to 1.
/// </summary>
public struct HSVColor
{
    public double hue;
    public double saturation;
    public double value;

    public HSVColor(double pHue, double pSaturation, double pValue)
    {
        hue = pHue;
        saturation = pSaturation;
        value = pValue;
    }

    public Color ToRGB()
    {
        // Chroma is the spread between the largest and smallest channel, and value is the largest
        // channel, so the smallest is value minus chroma. For example, hue 0, saturation 1 and
        // value 1 give c = 1 and a smallest channel of 0, which is pure red.
        double c = value * saturation;
        return ColorConversion.FromChroma(hue, c, value - c);
    }
}

/// <summary>
/// Hue in degrees (0 to 360), saturation and luminosity from 0 to 1.
/// </summary>
public struct HSLColor
{
    public double hue;
    public double saturation;
    public double luminosity;

    public HSLColor(double pHue, double pSaturation, double pLuminosity)
    {
        hue = pHue;
        saturation = pSaturation;
        luminosity = pLuminosity;
    }

    public Color ToRGB()
    {
        // The HSL chroma peaks at luminosity 0.5 and falls to 0 at 0 and 1, and the smallest
        // channel sits half a chroma below luminosity. For example, L 0.5 and S 1 give c = 1 and a
        // smallest channel of 0; L 0.75 and S 1 give c = 0.5 and a smallest channel of 0.5.
        double c = (1 - System.Math.Abs(2 * luminosity - 1)) * saturation;
        return ColorConversion.FromChroma(hue, c, luminosity - c / 2);
    }
}

public static class ColorConversion
{
    internal static Color FromChroma(double pHue, double pChroma, double pMin)
    {
        // Wraps any hue, negative ones included, into [0, 360) and turns it into a sector from 0
        // up to but not including 6. For example, -60 gives (-60 % 360 + 360) % 360 = 300, and h =
        // 5.
        double h = ((pHue % 360) + 360) % 360 / 60;
        // This is the middle channel, which rises and falls inside each sector. For example, h =
        // 0.5 gives x = c * (1 - |0.5 - 1|) = 0.5c.
        double x = pChroma * (1 - System.Math.Abs(h % 2 - 1));
        double r = 0, g = 0, b = 0;
        // Each 60 degree sector chooses which channel gets the full chroma, which gets x, and
        // which stays at 0.
        if (h < 1) { r = pChroma; g = x; }
        else if (h < 2) { r = x; g = pChroma; }
        else if (h < 3) { g = pChroma; b = x; }
        else if (h < 4) { g = x; b = pChroma; }
        else if (h < 5) { r = x; b = pChroma; }
        else { r = pChroma; b = x; }
        // Raises every channel by the smallest channel, so the chroma spread is kept. The result
        // is always opaque.
        return new Color((float)(r + pMin), (float)(g + pMin), (float)(b + pMin), 1f);
    }

    /// <summary>
    /// Scales the byte channels to 0 to 1 and hands the largest and smallest back through the out
    /// parameters, because both callers need them. A grey colour, where the largest equals the
    /// smallest, gets hue 0.
    /// </summary>
    private static double Hue(Color c, out double pMax, out double pMin)
    {
        double r = c.r / 255.0, g = c.g / 255.0, b = c.b / 255.0;
        pMax = System.Math.Max(r, System.Math.Max(g, b));
        pMin = System.Math.Min(r, System.Math.Min(g, b));
        double d = pMax - pMin;
        if (d == 0)
            return 0;
        double h;
        // On the red branch the remainder can be negative. Adding 360 before the last remainder
        // puts the result back in range. For example, r 1, g 0 and b 0.5 give d = 1 and h = -0.5,
        // which becomes -30 and then 330.
        if (pMax == r) h = (g - b) / d % 6;
        else if (pMax == g) h = (b - r) / d + 2;
        else h = (r - g) / d + 4;
        return (h * 60 + 360) % 360;
    }

    public static HSVColor ToHSV(this Color c)
    {
        double max, min;
        double h = Hue(c, out max, out min);
        // Black has a largest channel of 0, so its saturation is set to 0 rather than divided by
        // zero.
        return new HSVColor(h, max == 0 ? 0 : (max - min) / max, max);
    }

    public static HSLColor ToHSL(this Color c)
    {
        double max, min;
        double h = Hue(c, out max, out min);
        double l = (max + min) / 2;
        double d = max - min;
        // This is nonzero only when the channels differ. In that case luminosity lies strictly
        // between 0 and 1, so the divisor 1 - |2l - 1| is above 0.
        return new HSLColor(h, d == 0 ? 0 : d / (1 - System.Math.Abs(2 * l - 1)), l);
    }
}

/// <summary>
/// Position, pivot, scale, angle (degrees), depth and colour of a drawable.
/// </summary>
public class Transform
{
    public Vec2 position;
    public Vec2 center;
    /// <summary>
    /// With these defaults, a new Transform placed on the left of + hands back the right-hand
    /// side's values unchanged.
    /// </summary>
    public Vec2 scale = Vec2.One;
    public float angle;
    public int depth;
    public float alpha = 1f;
    public Color color = Color.White;

    /// <summary>
    /// b placed inside a: b's position is scaled and turned by a, angles and depths add, scales,
    /// alphas and colours multiply; the pivot is b's.
    /// </summary>
    public static Transform operator +(Transform a, Transform b)
    {
        // Rotates b's offset, already scaled by a, by a's angle before adding a's position. For
        // example, a at (10, 0) turned 90 degrees with scale 1, and b at (1, 0), gives (10, 1).
        // The colour channels multiply as fractions of 255, so 255 and 128 give 128.
        float rad = Math.DegToRad(a.angle);
        Vec2 p = b.position * a.scale;
        return new Transform
        {
            position = a.position + new Vec2(p.x * Math.Cos(rad) - p.y * Math.Sin(rad), p.x * Math.Sin(rad) + p.y * Math.Cos(rad)),
            center = b.center,
            scale = a.scale * b.scale,
            angle = a.angle + b.angle,
            depth = a.depth + b.depth,
            alpha = a.alpha * b.alpha,
            color = new Color((byte)(a.color.r * b.color.r / 255), (byte)(a.color.g * b.color.g / 255), (byte)(a.color.b * b.color.b / 255), (byte)(a.color.a * b.color.a / 255))
        };
    }
}

public interface DrawParameter
{
    void Set(object pValue);
}

public interface IEngineObject
{
}

/// <summary>
/// Found by reflection at start; its static System_Initialize and System_Update are called.
/// </summary>
public interface IEngineSystem
{
}

public interface IEditorAction
{
    void Run();
    void Undo();
}

[AttributeUsage(AttributeTargets.Class)]
public class MagicNumberAttribute : Attribute
{
    public ulong value;

    public MagicNumberAttribute(ulong pValue)
    {
        value = pValue;
    }
}

[AttributeUsage(AttributeTargets.Class)]
public class ChunkVersionAttribute : Attribute
{
    public ushort value;

    public ChunkVersionAttribute(ushort pValue)
    {
        value = pValue;
    }
}

/// <summary>
/// The same values as XNA's keys, so the platform keyboard takes them as they are.
/// </summary>
public enum Keys
{
    A = XKeys.A, B = XKeys.B, C = XKeys.C, D = XKeys.D, E = XKeys.E, F = XKeys.F, G = XKeys.G,
    H = XKeys.H, I = XKeys.I, J = XKeys.J, M = XKeys.M, N = XKeys.N, O = XKeys.O, P = XKeys.P,
    Q = XKeys.Q, R = XKeys.R, S = XKeys.S, T = XKeys.T, U = XKeys.U, V = XKeys.V, W = XKeys.W,
    X = XKeys.X, Y = XKeys.Y, Z = XKeys.Z,
    Num0 = XKeys.D0, Num2 = XKeys.D2, Num3 = XKeys.D3, Num5 = XKeys.D5, Num6 = XKeys.D6,
    Num7 = XKeys.D7, Num9 = XKeys.D9,
    Left = XKeys.Left, Right = XKeys.Right, Up = XKeys.Up, Down = XKeys.Down,
    Space = XKeys.Space, Escape = XKeys.Escape, ENTER = XKeys.Enter,
    /// <summary>
    /// Each alias shares the value of the key it names, so either spelling matches the same key.
    /// </summary>
    Delete = XKeys.Delete, DELETE = Delete,
    F4 = XKeys.F4, F5 = XKeys.F5, F12 = XKeys.F12,
    LeftControl = XKeys.LeftControl, RightControl = XKeys.RightControl,
    /// <summary>
    /// These names are aliases too and compare equal to the left and right control keys.
    /// </summary>
    ControlLeftKey = LeftControl, ControlRightKey = RightControl,
    LeftShift = XKeys.LeftShift, RightShift = XKeys.RightShift,
    ShiftLeft = LeftShift, ShiftRight = RightShift,
    LeftAlt = XKeys.LeftAlt, RightAlt = XKeys.RightAlt
}

public enum GamepadType
{
    XInput
}

public enum ImpactedFrom
{
}

/// <summary>
/// In the order of the frames of the cursor sheet.
/// </summary>
public enum EditorCursor
{
    Normal,
    Hand,
    HandGrab,
    EyeDropper,
    HorizontalResize,
    VerticalResize,
    EditText
}

public enum SpriteSortMode
{
    Immediate,
    Texture,
    BackToFront,
    FrontToBack
}

namespace ElfEngine
{
    /// <summary>
    /// The engine's version, under the namespace that the game's files import.
    /// </summary>
    public static class EngineInfo
    {
        public static string version { get { return DuckGame.EngineMain.version; } }
    }
}
