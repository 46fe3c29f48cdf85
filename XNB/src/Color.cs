using System.Runtime.InteropServices;

/// <summary>
/// An RGBA colour of four bytes, laid out like XNA's so arrays of it go straight to textures.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct Color
{
    public byte r;
    public byte g;
    public byte b;
    public byte a;

    public Color(byte pR, byte pG, byte pB, byte pA = 255)
    {
        r = pR;
        g = pG;
        b = pB;
        a = pA;
    }

    /// <summary>
    /// Components from 0 to 1; values outside are clamped.
    /// </summary>
    public Color(float pR, float pG, float pB, float pA = 1f)
    {
        r = ToByte(pR);
        g = ToByte(pG);
        b = ToByte(pB);
        a = ToByte(pA);
    }

    /// <summary>
    /// 0xRRGGBB, fully opaque.
    /// </summary>
    public Color(uint pHex)
    {
        r = (byte)(pHex >> 16);
        g = (byte)(pHex >> 8);
        b = (byte)pHex;
        a = 255;
    }

    private static byte ToByte(float v)
    {
        return (byte)(System.Math.Min(1f, System.Math.Max(0f, v)) * 255f + 0.5f);
    }

    public static implicit operator Color(uint pHex) { return new Color(pHex); }

    /// <summary>
    /// Scales all four components, as XNA does for premultiplied alpha.
    /// </summary>
    public static Color operator *(Color c, float f)
    {
        return new Color((byte)System.Math.Min(255f, c.r * f), (byte)System.Math.Min(255f, c.g * f), (byte)System.Math.Min(255f, c.b * f), (byte)System.Math.Min(255f, c.a * f));
    }

    public static Microsoft.Xna.Framework.Color ToXNA(Color c)
    {
        return new Microsoft.Xna.Framework.Color(c.r, c.g, c.b, c.a);
    }

    public static Color White { get { return new Color(255, 255, 255); } }
    public static Color Black { get { return new Color(0, 0, 0); } }
    public static Color Red { get { return new Color(255, 0, 0); } }
    public static Color Blue { get { return new Color(0, 0, 255); } }
    public static Color Gray { get { return new Color(128, 128, 128); } }
    public static Color LightBlue { get { return new Color(173, 216, 230); } }
    public static Color Purple { get { return new Color(128, 0, 128); } }
    public static Color Transparent { get { return new Color(0, 0, 0, 0); } }
}
