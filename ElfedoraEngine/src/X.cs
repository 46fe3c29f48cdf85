/*
 * Builds typed draw parameters through factory methods, each with a short alias, and lets drawing
 * code find one in a parameter array by its type. Parse keeps a static type-to-parameter map for
 * the last array it was given. It rebuilds that map only when a different array instance arrives,
 * so repeated lookups on one array each cost a single dictionary probe.
 */
using System;
using System.Collections.Generic;

public static class X
{
    public static T Parse<T>(DrawParameter[] pParameters, object pDefaultValue = null) where T : DrawParameter
    {
        Type type = typeof(T);
        // Arrays are compared by reference, so editing the same array in place does not refresh
        // the map.
        if (pParameters != _currentParameters)
        {
            _currentParameters = pParameters;
            _parameterMap.Clear();
            foreach (DrawParameter param in pParameters)
            {
                // Keyed by exact runtime type; if two entries share a type, the later one wins.
                _parameterMap[param.GetType()] = param;
            }
        }
        DrawParameter defParam = null;
        // T must be the concrete struct, because a lookup by an interface type finds nothing.
        if (_parameterMap.TryGetValue(type, out defParam))
            return (T)defParam;
        if (pDefaultValue != null)
        {
            // For the struct parameter types, default(T) is boxed into defParam, so Set writes the
            // boxed copy and the cast unboxes it with the new value. pDefaultValue must match
            // Set's cast, such as a Vec2 for DrawScale, or an InvalidCastException is thrown.
            defParam = default(T);
            defParam.Set(pDefaultValue);
            return (T)defParam;
        }
        else return default(T);
    }

    /// <summary>
    /// The one- and two-letter names alias the longer factories and have identical bodies.
    /// </summary>
    public static DrawScale Scale(Vec2 pScale) { return new DrawScale() { value = pScale }; }
    public static DrawScale Scale(float pX, float pY) { return new DrawScale() { value = new Vec2(pX, pY) }; }
    public static DrawScale Scale(float pScale) { return new DrawScale() { value = new Vec2(pScale) }; }
    public static DrawScale S(Vec2 pScale) { return new DrawScale() { value = pScale }; }
    public static DrawScale S(float pX, float pY) { return new DrawScale() { value = new Vec2(pX, pY) }; }
    public static DrawScale S(float pScale) { return new DrawScale() { value = new Vec2(pScale) }; }

    public static DrawPosition Position(Vec2 pPosition) { return new DrawPosition() { value = pPosition }; }
    public static DrawPosition Position(float pX, float pY) { return new DrawPosition() { value = new Vec2(pX, pY) }; }
    public static DrawPosition P(Vec2 pPosition) { return new DrawPosition() { value = pPosition }; }
    public static DrawPosition P(float pX, float pY) { return new DrawPosition() { value = new Vec2(pX, pY) }; }

    public static DrawColor Color(Color pColor) { return new DrawColor() { value = pColor }; }
    public static DrawColor Color(float pR, float pG, float pB, float pA = 1f) { return new DrawColor() { value = new Color(pR, pG, pB, pA) }; }
    public static DrawColor Color(byte pR, byte pG, byte pB, byte pA = 255) { return new DrawColor() { value = new Color(pR, pG, pB, pA) }; }
    public static DrawColor Color(uint pHex) { return new DrawColor() { value = new Color(pHex) }; }
    public static DrawColor C(Color pColor) { return new DrawColor() { value = pColor }; }
    public static DrawColor C(float pR, float pG, float pB, float pA = 1f) { return new DrawColor() { value = new Color(pR, pG, pB, pA) }; }
    public static DrawColor C(byte pR, byte pG, byte pB, byte pA = 255) { return new DrawColor() { value = new Color(pR, pG, pB, pA) }; }
    public static DrawColor C(uint pHex) { return new DrawColor() { value = new Color(pHex) }; }

    public static DrawDepth Depth(int pDepth) { return new DrawDepth() { value = pDepth }; }
    public static DrawDepth D(int pDepth) { return new DrawDepth() { value = pDepth }; }

    public static DrawFont Font(Font pFont) { return new DrawFont() { value = pFont }; }
    public static DrawFont Font(string pFont) { return new DrawFont() { value = new Font(pFont) }; }

    /// <summary>
    /// Cache state for Parse: the last array seen and its map, shared by all callers.
    /// </summary>
    static DrawParameter[] _currentParameters = null;
    static Dictionary<Type, DrawParameter> _parameterMap = new Dictionary<Type, DrawParameter>();

}

/// <summary>
/// Set unboxes its argument, so it accepts only a boxed Vec2; the other parameter structs below
/// follow the same pattern with their own value type.
/// </summary>
public struct DrawScale : DrawParameter
{
    public Vec2 value;

    public void Set(object pValue)
    {
        value = (Vec2)pValue;
    }
}

public struct DrawPosition : DrawParameter
{
    public Vec2 value;

    public void Set(object pValue)
    {
        value = (Vec2)pValue;
    }
}

public struct DrawColor : DrawParameter
{
    public Color value;

    public void Set(object pValue)
    {
        value = (Color)pValue;
    }
}

public struct DrawDepth : DrawParameter
{
    public int value;

    public void Set(object pValue)
    {
        value = (int)pValue;
    }
}

public struct DrawFont : DrawParameter
{
    public Font value;

    public void Set(object pValue)
    {
        value = (Font)pValue;
    }
}
