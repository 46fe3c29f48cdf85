/// <summary>
/// Pixel shader that shifts each sample sideways by a sine of its vertical position, scaled by
/// wibbleWobble, and then samples sprite at the shifted point.
/// </summary>
public class LCDShader : Shader
{
    public sampler sprite; //Tex2D
    public sampler blur; //Tex2D
    public float wibbleWobble;

    public float screenHeight = 86f;

    public float4 PixelShader(float2 uv, float4 color, float4 position)
    {
        // Eight waves span uv.y: at uv.y = 0.03125 the phase is 0.25, and sin(π/2) = 1 gives the
        // full wibbleWobble shift.
        uv.x += wibbleWobble * sin(uv.y * 8f % 1 * 6.28318);

        return SpecialFunction(uv);
    }

    public float4 ExtraSpecialFunction(float2 input)
    {
        return tex2D(sprite, input);
    }

    public float4 SpecialFunction(float2 input)
    {
        return ExtraSpecialFunction(input);
    }
}
