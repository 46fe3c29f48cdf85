/*
 * Draws sprite quads through XNA's user-indexed primitive path. Porting_Initialize caches the
 * default sprite effect's parameters and first pass, and Porting_PrepareToRender sets device
 * states and a screen-space projection. Batch items are appended to a vertex array four vertices
 * at a time and drawn by Porting_FlushVertexArray with a precomputed index array, which
 * Porting_EnsureArrayCapacity must size first. Texture application may switch blend and sampler
 * states; Porting_ReapplyDefaultShaderState restores them.
 */
using Microsoft.Xna.Framework.Graphics;

public class Platform_RendererXNA : Platform_Renderer
{
    private EffectParameter _matrixTransform;
    private EffectParameter _texture;
    private EffectPass _spritePass;

    private Matrix _projMatrix;
    private BlendState _blendState = BlendState.AlphaBlend;
    private SamplerState _samplerState = SamplerState.PointClamp;
    private DepthStencilState _depthStencilState = DepthStencilState.DepthRead;
    private RasterizerState _rasterizerState = RasterizerState.CullCounterClockwise;
    /// <summary>
    /// Created lazily on the first multiply-blended texture and shared by every renderer instance.
    /// </summary>
    static private BlendState _multiplyBlend = null;

    private short[] _triangleIndexArray;
    private VertexPositionColorTexture[] _vertexArray;

    public override void Porting_Initialize()
    {
        _matrixTransform = (defaultSpriteShader.nativeObject as Effect).Parameters["MatrixTransform"];
        _texture = (defaultSpriteShader.nativeObject as Effect).Parameters["Texture"];
        _spritePass = (defaultSpriteShader.nativeObject as Effect).CurrentTechnique.Passes[0];

        // A separate state object is built so scissor testing can be turned on alongside
        // counter-clockwise culling.
        _rasterizerState = new RasterizerState();

        _rasterizerState.CullMode = CullMode.CullCounterClockwiseFace;
        _rasterizerState.ScissorTestEnable = true;
    }

    public override void Porting_PrepareToRender()
    {
        Platform_GraphicsXNA.device.BlendState = _blendState;
        Platform_GraphicsXNA.device.DepthStencilState = _depthStencilState;
        Platform_GraphicsXNA.device.RasterizerState = _rasterizerState;
        Platform_GraphicsXNA.device.SamplerStates[0] = _samplerState;

        Viewport viewport = (Viewport)Platform_GraphicsXNA.device.Viewport;
        // Top is 0 and bottom is the viewport height, so pixel coordinates start at the top-left
        // and y grows downward; for an 800x600 viewport, (800,600) maps to the bottom-right
        // corner.
        Matrix.CreateOrthographicOffCenter(0, viewport.width, viewport.height, 0, 100000, -100000, out _projMatrix);

        Matrix result;

        Matrix.Multiply(ref viewMatrix, ref _projMatrix, out result);

        _matrixTransform.SetValue((Microsoft.Xna.Framework.Matrix)Matrix.ToXNA(result));

        (defaultSpriteShader.nativeObject as Effect).CurrentTechnique =
            (defaultSpriteShader.nativeObject as Effect).Techniques[0];

        (defaultSpriteShader.nativeObject as Effect).CurrentTechnique.Passes[0].Apply();

        _spritePass.Apply();
        // A custom shader's first pass is applied after the default sprite pass, so its settings
        // are the last ones set.
        if (shader != null)
        {
            (shader.nativeObject as Effect).CurrentTechnique = (shader.nativeObject as Effect).Techniques[0];
            (shader.nativeObject as Effect).CurrentTechnique.Passes[0].Apply();
        }
    }

    public override void Porting_ApplyTexture(int pTextureIndex, Platform_Tex2D pTexture)
    {
        Platform_GraphicsXNA.device.Textures[pTextureIndex] = 
            ((Microsoft.Xna.Framework.Graphics.Texture2D)pTexture.GetNativeObject());
        // The chosen sampler is also stored, so Porting_ReapplyDefaultShaderState keeps it,
        // whereas the blend state chosen below is reset there to _blendState.
        Platform_GraphicsXNA.device.SamplerStates[0] = _samplerState = 
            (pTexture.wrap ? SamplerState.PointWrap : SamplerState.PointClamp);
        if (pTexture.blend == Blend.Alpha)
        {
            Platform_GraphicsXNA.device.BlendState = BlendState.AlphaBlend;
            return;
        }
        if (pTexture.blend == Blend.Additive)
        {
            Platform_GraphicsXNA.device.BlendState = BlendState.Additive;
            return;
        }
        // Multiply blending gives result = src*dst + dst*0, so a white texel leaves the scene
        // unchanged and a black one darkens it to black. A blend value matching none of these
        // branches leaves the device blend state as it was.
        if (pTexture.blend == Blend.Multiply)
        {
            if (_multiplyBlend == null)
            {
                _multiplyBlend = new BlendState();
                _multiplyBlend.ColorBlendFunction = BlendFunction.Add;
                _multiplyBlend.ColorSourceBlend = Microsoft.Xna.Framework.Graphics.Blend.DestinationColor;
                _multiplyBlend.ColorDestinationBlend = Microsoft.Xna.Framework.Graphics.Blend.Zero;
            }
            Platform_GraphicsXNA.device.BlendState = _multiplyBlend;
        }
    }

    public override void Porting_ReapplyDefaultShaderState()
    {
        Platform_GraphicsXNA.device.BlendState = _blendState;
        Platform_GraphicsXNA.device.DepthStencilState = _depthStencilState;
        Platform_GraphicsXNA.device.RasterizerState = _rasterizerState;
        Platform_GraphicsXNA.device.SamplerStates[0] = _samplerState;
        _spritePass.Apply();
        if (shader != null)
            shader.Apply();
    }

    public override void Porting_ApplyBatchItemData(SpriteRendererBatchItem pItem, bool pApplyStates)
    {
        // Vertices are appended at the running vertexIndex in top-left, top-right, bottom-left,
        // bottom-right order, which the index pattern in Porting_EnsureArrayCapacity relies on.
        _vertexArray[vertexIndex++] = pItem.vertexTL;
        _vertexArray[vertexIndex++] = pItem.vertexTR;
        _vertexArray[vertexIndex++] = pItem.vertexBL;
        _vertexArray[vertexIndex++] = pItem.vertexBR;
    }

    public override void Porting_FlushVertexArray(int start, int end)
    {
        if (start == end)
        {
            return;
        }

        // Each quad is 4 vertices and 2 triangles, so 8 vertices draw 4 triangles.
        int vertexCount = end - start;
        // The triangle count comes from whole quads; for example, 12 vertices give 12 / 4 * 2 = 6
        // triangles.
        Platform_GraphicsXNA.device.DrawUserIndexedPrimitives<VertexPositionColorTexture>(PrimitiveType.TriangleList, _vertexArray, 0, vertexCount, _triangleIndexArray, 0, vertexCount / 4 * 2, 
            VertexPositionColorTexture.VertexDeclaration);
    }

    public override void Porting_EnsureArrayCapacity(int numBatchItems)
    {
        int indexCount = 6 * numBatchItems;
        // The arrays only grow; a request that fits the current index array returns without
        // touching either array.
        if (_triangleIndexArray != null && indexCount <= _triangleIndexArray.Length)
        {
            return;
        }

        short[] indices = new short[indexCount];
        int firstNewItem = 0;
        if (_triangleIndexArray != null)
        {
            _triangleIndexArray.CopyTo(indices, 0);
            firstNewItem = _triangleIndexArray.Length / 6;
        }
        // Only items beyond those already indexed are filled. Each quad uses triangles (0,1,2) and
        // (1,3,2), that is TL-TR-BL and TR-BR-BL; growing from 2 to 3 items fills entries 12 to 17
        // with 8, 9, 10, 9, 11, 10. Indices are shorts, so values stay in range only up to 8192
        // items.
        for (int i = firstNewItem; i < numBatchItems; i++)
        {
            indices[i * 6] = (short)(i * 4);
            indices[i * 6 + 1] = (short)(i * 4 + 1);
            indices[i * 6 + 2] = (short)(i * 4 + 2);
            indices[i * 6 + 3] = (short)(i * 4 + 1);
            indices[i * 6 + 4] = (short)(i * 4 + 3);
            indices[i * 6 + 5] = (short)(i * 4 + 2);
        }
        _triangleIndexArray = indices;
        // The vertex array is replaced without copying, so any vertices already added are lost;
        // capacity has to be ensured before a batch is filled.
        _vertexArray = new VertexPositionColorTexture[4 * numBatchItems];
    }
}
