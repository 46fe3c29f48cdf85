/*
 * Abstract bases of the platform layer: graphics device, sprite renderer, textures, shaders,
 * input, sounds, content and engine. Each static Create or System_Create returns the XNA
 * implementation, so the engine codes against these types while the Porting_ methods do the
 * platform work. State shared across instances is static: the engine object, the graphics
 * instance, the keyboard text and the thread flags of Platform_Engine. Textures made here use
 * Platform_GraphicsXNA.device, so they need that device to exist first.
 */
using System.Collections.Generic;
using System.Threading;

/// <summary>
/// The platform's graphics device: window size, fullscreen and the screen quad. System_Create
/// makes the XNA one.
/// </summary>
public abstract class Platform_Graphics
{
    /// <summary>
    /// Shared by all graphics instances; inFocus casts it to an XNA Game, so the engine stored here
    /// must be one.
    /// </summary>
    protected static IPlatformEngine _engine;
    private static Platform_Graphics _instance;

    public Point monitorResolution;
    public Resolution resolution;
    protected Point actualResolution;
    public float aspect;
    public short[] screenRenderIndexBuffer;
    public Platform_Shader screenShader;
    protected Platform_RenderTex2D backBuffer;

    protected bool _fullscreen;
    protected FullscreenMode _fullscreenMode;
    /// <summary>
    /// Set by both setters even when the value is unchanged, so assigning the same value still
    /// marks the settings for an update.
    /// </summary>
    protected bool _screenSettingsDirty;

    /// <summary>
    /// A change takes effect at the next pre-update.
    /// </summary>
    public bool fullscreen
    {
        get { return _fullscreen; }
        set { _fullscreen = value; _screenSettingsDirty = true; }
    }

    public FullscreenMode fullscreenMode
    {
        get { return _fullscreenMode; }
        set { _fullscreenMode = value; _screenSettingsDirty = true; }
    }

    /// <summary>
    /// Always the XNA device; System_SetInstance stores the one in use.
    /// </summary>
    public static Platform_Graphics System_Create() { return new Platform_GraphicsXNA(); }

    public static void System_SetInstance(Platform_Graphics pInstance) { _instance = pInstance; }

    /// <summary>
    /// False until an engine is set; after that, XNA's IsActive, true while the game window has
    /// focus.
    /// </summary>
    public static bool inFocus { get { return _engine != null && ((Microsoft.Xna.Framework.Game)_engine).IsActive; } }

    public abstract void Porting_Startup(IPlatformEngine pEngineObject);
    public abstract void Porting_Initialize();
    public abstract void Porting_SetDevice();
    public abstract bool Porting_PreUpdate();
    public abstract void Porting_UpdateScreenSettings();
    public abstract void Porting_RenderStart();
    public abstract void Porting_RenderFinish();
    public abstract void Porting_SetRenderTarget(Platform_RenderTex2D pTarget);
    public abstract void Porting_Clear(Color pColor);
    public abstract Viewport Porting_GetViewport();
    public abstract void Porting_SetViewport(Viewport pViewport);
    public abstract Rectangle Porting_GetScreenDimensions();
    public abstract void Porting_SetScissor(Rectangle pRectangle);
    public abstract Rectangle Porting_GetScissor();
    public abstract void Porting_SetMouseVisible(bool pVisible);
    public abstract bool Porting_GetMouseVisible();
}

/// <summary>
/// The platform half of the sprite renderer: the batch lists and the vertex arrays.
/// </summary>
public abstract class Platform_Renderer
{
    public Matrix viewMatrix;
    public Platform_Shader defaultSpriteShader;
    public Platform_Shader shader;
    public List<SpriteRendererBatchItem> batchItemList;
    public Queue<SpriteRendererBatchItem> freeBatchItemQueue;
    public int vertexIndex;

    /// <summary>
    /// Always the XNA renderer.
    /// </summary>
    public static Platform_Renderer System_Create() { return new Platform_RendererXNA(); }

    public abstract void Porting_Initialize();
    public abstract void Porting_PrepareToRender();
    public abstract void Porting_ApplyTexture(int pTextureIndex, Platform_Tex2D pTexture);
    public abstract void Porting_ReapplyDefaultShaderState();
    public abstract void Porting_ApplyBatchItemData(SpriteRendererBatchItem pItem, bool pApplyStates);
    public abstract void Porting_FlushVertexArray(int start, int end);
    public abstract void Porting_EnsureArrayCapacity(int numBatchItems);
}

public abstract class Platform_Tex2D
{
    public Blend blend { get; set; }
    public bool wrap { get; set; }
    public bool flipH { get; set; }
    public bool flipV { get; set; }
    public string textureName { get; protected set; }
    public bool IsDisposed { get; protected set; }

    public abstract int width { get; }
    public abstract int height { get; }
    public abstract object GetNativeObject();
    public abstract Color[] GetData();
    public abstract void SetData(Color[] colors);
    public abstract void Dispose();

    /// <summary>
    /// Wraps a native texture, or makes a blank one of the given size when it is null.
    /// </summary>
    public static Platform_Tex2D Create(object pNativeObject, int pWidth, int pHeight) { return Platform_Tex2DXNA.Create(pNativeObject, pWidth, pHeight); }

    public static Platform_Tex2D CreateFromStream(System.IO.Stream pStream)
    {
        // The size arguments are 0 because a native texture is given, so Create wraps it instead
        // of making a blank one.
        return Create(Microsoft.Xna.Framework.Graphics.Texture2D.FromStream(Platform_GraphicsXNA.device, pStream), 0, 0);
    }

    public static string ToString(Platform_Tex2D pTexture) { return Platform_Tex2DXNA.Platform_TextureToString(pTexture); }
}

/// <summary>
/// A texture that can be drawn into.
/// </summary>
public class Platform_RenderTex2D : Platform_Tex2DXNA
{
    /// <summary>
    /// One mip level, colour format, 24-bit depth or none, no multisampling; PreserveContents keeps
    /// what was drawn when the target is set again, DiscardContents lets the device drop it.
    /// </summary>
    public Platform_RenderTex2D(int pWidth, int pHeight, bool pDepth, bool pPreserveContents)
        : base(new Microsoft.Xna.Framework.Graphics.RenderTarget2D(Platform_GraphicsXNA.device, pWidth, pHeight, false,
            Microsoft.Xna.Framework.Graphics.SurfaceFormat.Color,
            pDepth ? Microsoft.Xna.Framework.Graphics.DepthFormat.Depth24 : Microsoft.Xna.Framework.Graphics.DepthFormat.None, 0,
            pPreserveContents ? Microsoft.Xna.Framework.Graphics.RenderTargetUsage.PreserveContents : Microsoft.Xna.Framework.Graphics.RenderTargetUsage.DiscardContents))
    {
    }

    public static Platform_RenderTex2D Create(int pWidth, int pHeight, bool pDepth, bool pPreserveContents)
    {
        return new Platform_RenderTex2D(pWidth, pHeight, pDepth, pPreserveContents);
    }
}

public abstract class Platform_Shader
{
    protected List<ShaderBinding> bindings = new List<ShaderBinding>();

    public object nativeObject { get; private set; }
    public object boundObject { get; set; }

    protected Platform_Shader(object pNativeObject)
    {
        nativeObject = pNativeObject;
    }

    /// <summary>
    /// pBoundObject becomes boundObject, which Apply passes to Porting_Apply in place of the shader
    /// itself.
    /// </summary>
    public static Platform_Shader Create(object pNativeObject, object pBoundObject) { return new Platform_ShaderXNA(pNativeObject, pBoundObject); }

    /// <summary>
    /// Applies the shader with the values of its bound object, or of itself when none is bound.
    /// </summary>
    public void Apply() { Porting_Apply(boundObject ?? this); }

    public abstract void Porting_Apply(object pBind);
}

public abstract class Platform_Mouse
{
    public Vec2 mousePos;

    /// <summary>
    /// Always the XNA mouse, as the keyboard and gamepad factories below return XNA ones.
    /// </summary>
    public static Platform_Mouse Create() { return new Platform_MouseXNA(); }

    public abstract Vec2 position { get; set; }
    public abstract float scroll { get; }
    public abstract void Porting_Update();
    public abstract void Porting_UpdatePrev(bool pUI);
    public abstract InputState Porting_GetLeftButtonState();
    public abstract InputState Porting_GetMiddleButtonState();
    public abstract InputState Porting_GetRightButtonState();
}

public abstract class Platform_Keyboard
{
    /// <summary>
    /// The characters typed since a text entry last set it.
    /// </summary>
    public static string input { get; set; } = "";
    public static bool repeat { get; set; }

    public static Platform_Keyboard Create() { return new Platform_KeyboardXNA(); }

    public abstract void Porting_Update();
    public abstract void Porting_UpdateKeyboardString();
    public abstract bool Porting_Pressed(int pMapping);
    public abstract bool Porting_Released(int pMapping);
    public abstract bool Porting_Down(int pMapping);
}

public abstract class Platform_Gamepad
{
    public static Platform_Gamepad Create() { return new Platform_GamepadXNA(); }

    public abstract GamepadState Porting_GetState(int index);
    public abstract void Porting_SetRumble(int pIndex, float pLeft, float pRight);
}

public abstract class Platform_Sound
{
    protected float _volume;

    public abstract float pitch { get; set; }
    public abstract float pan { get; set; }
    public abstract bool isLooped { get; set; }
    public abstract SoundState state { get; }
    public abstract float volume { get; set; }

    public abstract void Porting_Initialize(object pNativeObject, float pVolume, float pPitch, float pPan, bool pLooped);
    public abstract void Porting_Play(float pVolumeMultiplier);
    public abstract void Porting_Pause();
    public abstract void Porting_Stop();
}

/// <summary>
/// A sound whose samples the hook submits whenever the platform asks for more.
/// </summary>
public abstract class Platform_DynamicSound : Platform_Sound
{
    protected IDynamicSoundHook _hook;
    protected bool iSaidStop;
    public bool gettingBuffer;
    public bool valid = true;
    /// <summary>
    /// Filled on each data request; the tests read it as interleaved 16-bit stereo frames, four
    /// bytes each.
    /// </summary>
    public byte[] buffer;
    public float[] floatBuffer;

    /// <summary>
    /// The hook is set in the initializer so the sound can call OnSoundDataRequested on it whenever
    /// it needs samples.
    /// </summary>
    public static Platform_DynamicSound Create(IDynamicSoundHook pHook) { return new Platform_DynamicSoundXNA { _hook = pHook }; }

    public abstract void Porting_Resume();
    public abstract void Porting_SubmitBuffer(byte[] pBuffer, int pOffset, int pCount);
    public abstract void Porting_Terminate();
}

public abstract class Platform_Assets
{
    public object contentManager { get; protected set; }

    /// <summary>
    /// Porting_Load returns the loaded asset as object, so callers cast it to the type they asked
    /// for.
    /// </summary>
    public static Platform_Assets Create(object pContentManager) { return new Platform_AssetsXNA(pContentManager); }

    public abstract object Porting_Load<T>(string pName);
}

public static class Platform_Engine
{
    public static Thread mainThread;
    /// <summary>
    /// These flags are read and written from several threads; volatile makes each read see the
    /// latest write instead of a cached value.
    /// </summary>
    public static volatile bool closing;
    public static volatile bool contentLoadLockLoop;
    public static volatile bool contentLoadingLock;

    /// <summary>
    /// Always the XNA engine.
    /// </summary>
    public static IPlatformEngine Create() { return new Platform_EngineXNA(); }
}
