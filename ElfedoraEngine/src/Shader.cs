/*
 * Shader wraps a platform shader object and converts to and from it through the base class's
 * _platformMap and _platformMapReverse. Its constructors either wrap a given native object, build
 * a new platform shader from a loaded asset's native object, pair a native object with a bound
 * object, or look the native object up by the runtime type of a C# shader subclass. Apply hands
 * the platform object either the shader or its bound object as the source of parameter values. The
 * static members stand in for shader-language intrinsics, so shader code written in C#
 * type-checks; most narrow their double arguments to float and forward to Math.
 */
using System;
using System.Collections.Generic;


/// <summary>
/// Contains a shader script and constant variable values associated with it
/// </summary>
public class Shader : PlatformClass<Shader, Platform_Shader>
{
    public static implicit operator Shader(Platform_Shader pPlatformObject)
    {
        // Converts through the platform maps; objects missing from the maps convert to null.
        if (pPlatformObject == null)
            return null;
        Shader r;
        _platformMap.TryGetValue(pPlatformObject, out r);
        return r;
    }

    public static implicit operator Platform_Shader(Shader pEngineObject)
    {
        if (pEngineObject == null)
            return null;
        Platform_Shader r;
        _platformMapReverse.TryGetValue(pEngineObject, out r);
        return r;
    }

    internal static void System_CompileShaders()
    {
        Code.System_CompileShaders();
    }

    public string path
    {
        get { return _path; }
    }
    
    /// <summary>
    /// Kept on the platform object, not in this wrapper; only the constructor taking pBoundObject
    /// supplies a value, through Platform_Shader.Create.
    /// </summary>
    private object boundObject { get { return _base.boundObject; } set { _base.boundObject = value; } }

    public Shader(Platform_Shader pNativeObject, string pPath) : base(pNativeObject)
    {
        _path = pPath;
    }

    /// <summary>
    /// Builds a separate platform shader from the loaded asset's native object.
    /// </summary>
    public Shader(string pPath) : base(Platform_Shader.Create(Assets.Load<Shader>(pPath).platformObject, null))
    {
        _path = pPath;
    }

    /// <summary>
    /// No path is given here, so path stays the empty string from the field initializer.
    /// </summary>
    public Shader(object pNativeObject, object pBoundObject) : base(Platform_Shader.Create(pNativeObject, pBoundObject))
    {

    }

    public Shader() : base(null)
    {
        // Parameterless shaders come from a C# shader class, whose native object is looked up by
        // type.
        LateConstruction(Platform_Shader.Create(Code.System_ShaderGetNativeObject(this.GetType()), null));
    }

    //List of bindings to apply. 
    private List<ShaderBinding> _bindings = new List<ShaderBinding>();

    private string _path = "";

    /// <summary>
    /// Renderer.End calls this when a batch item's shader differs from the previous one, after the
    /// new texture has been bound.
    /// </summary>
    public void Apply()
    {
        object applyObject = this;
        // A bound object, when present, supplies the parameter values instead of this shader.
        if (boundObject != null)
            applyObject = boundObject;
        _base.Porting_Apply(applyObject);
    }

    //Shader-language stand-ins so that shader code still compiles
    public void Compile(string sourceFilePath = "")
    {

    }

    public static float4 float4(float x, float y, float z, float w)
    {
        return new float4(x, y, z, w);
    }

    /// <summary>
    /// Both tex2D overloads return an all-zero float4 and read no texture data.
    /// </summary>
    public static float4 tex2D(sampler texture, float2 uv)
    {
        return default(float4);
    }

    public static float4 tex2D(Sprite texture, float2 uv)
    {
        return default(float4);
    }

    public static void abort()
    {

    }

    /// <summary>
    /// Takes degrees and returns radians, e.g. 180 gives about 3.14159.
    /// </summary>
    public static float radians(double val)
    {
        return Math.DegToRad((float)val);
    }

    public static float pow(double x, double y)
    {
        return Math.Pow((float)x, (float)y);
    }

    public static float sqrt(double val)
    {
        return Math.Sqrt((float)val);
    }

    public static float rsqrt(double val)
    {
        // Zero input gives infinity.
        return 1f / Math.Sqrt((float)val);
    }

    public static float abs(double val)
    {
        return Math.Abs((float)val);
    }

    /// <summary>
    /// min and max take a double first and a float second; the double is narrowed to float before
    /// the comparison, so precision beyond float is lost.
    /// </summary>
    public static float min(double x, float y)
    {
        return Math.Min((float)x, y);
    }

    public static float max(double x, float y)
    {
        return Math.Max((float)x, y);
    }

    public static float sign(double val)
    {
        return Math.Sign((float)val);
    }

    public static float round(double val)
    {
        return Math.Round((float)val);
    }

    public static float ceil(double val)
    {
        return Math.Ceiling((float)val);
    }

    public static float floor(double val)
    {
        return Math.Floor((float)val);
    }

    public static float sin(double val)
    {
        return Math.Sin((float)val);
    }

    public static float cos(double val)
    {
        return Math.Cos((float)val);
    }

    public static float tan(double val)
    {
        return Math.Tan((float)val);
    }

    public static float asin(double val)
    {
        return Math.Asin((float)val);
    }

    public static float acos(double val)
    {
        return Math.Acos((float)val);
    }

    public static float atan(double val)
    {
        return Math.Atan((float)val);
    }

    public static float sinh(double val)
    {
        return Math.Sinh((float)val);
    }

    public static float cosh(double val)
    {
        return Math.Cosh((float)val);
    }

    public static float tanh(double val)
    {
        return Math.Tanh((float)val);
    }
}

/// <summary>
/// Has no members; it only serves as the parameter type of the first tex2D overload.
/// </summary>
public class sampler
{
}
