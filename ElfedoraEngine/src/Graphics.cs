/*
 * Static front for the platform graphics object kept in _base. Most members forward to it, and the
 * rest keep engine-side state: the screen camera, the renderers, the render target and the last
 * viewport. System_CoreStartup creates and registers _base. System_CoreInitialize then builds the
 * default renderer, applies the resolution and loads the screen shader. Because the forwarding
 * members dereference _base, startup has to run first. Each frame System_Render clears the back
 * buffer and hands off to the program, while layers switch targets and renderers through
 * SetRenderTarget and the renderer property.
 */
using DuckGame;
using System;

/// <summary>
/// The hardware interface, used for drawing images, starting the graphics device, and more.
/// </summary>
public static class Graphics
{
    /// <summary>
    /// Created in System_CoreStartup and null until then; every member that forwards to the
    /// platform goes through it.
    /// </summary>
    private static Platform_Graphics _base;
    
    public static string gameName
    {
        get
        {
            // Read and written on the main program's platform object rather than on _base.
            return WindowsMain.main.platformObject.gameName;
        }
        set
        {
            WindowsMain.main.platformObject.gameName = value;
        }
    }

    /// <summary>
    /// Returns the current resolution of the monitor, which will vary depending on the hardware.
    /// </summary>
    public static Point monitorResolution
    {
        get { return _base.monitorResolution; }
    }

    /// <summary>
    /// Returns the current size of the game, in pixels.
    /// </summary>
    public static Point gameSize
    {
        get { return _base.resolution.size; }
    }

    /// <summary>
    /// Returns the current size of the game after being multiplied by the resolution factor.
    /// </summary>
    public static Point gameResolution
    {
        // ApplyResolutionSettings builds screenCamera from this scaled size, so the camera spans
        // the scaled game area rather than gameSize.
        get { return _base.resolution.scaledSize; }
    }

    public static Point viewportSize
    {
        get { return _base.resolution.viewportSize; }
    }

    /// <summary>
    /// Sets or gets whether the game is in fullscreen or not.
    /// </summary>
    public static bool fullscreen
    {
        get
        {
            return _base.fullscreen;
        }
        set
        {
            _base.fullscreen = value;
        }
    }

    /// <summary>
    /// Sets or gets the fullscreen mode.
    /// </summary>
    public static FullscreenMode fullscreenMode
    {
        get
        {
            return _base.fullscreenMode;
        }
        set
        {
            _base.fullscreenMode = value;
        }
    }

    /// <summary>
    /// Creates the platform graphics object, registers it as the platform instance and starts it
    /// with the game's platform object; it must run before System_CoreInitialize, which stores
    /// buffers and the shader on _base.
    /// </summary>
    internal static void System_CoreStartup(EngineMain pGameObject)
    {
        _base = Platform_Graphics.System_Create();
        Platform_Graphics.System_SetInstance(_base);
        _base.Porting_Startup(pGameObject.platformObject);
        int resolutionX = 1280;
        if (resolutionX > _base.monitorResolution.x)
            resolutionX = 1024;
        if (resolutionX > _base.monitorResolution.x)
            resolutionX = 640;
        if (resolutionX > _base.monitorResolution.x)
            resolutionX = 320;
        if (_base.monitorResolution.x > 1920)
            resolutionX = 1920;

        // Height over width of the monitor. Below 0.56 the monitor is wider than 16:9, and its
        // stored height is reset to width * 9/16. For 3440x1440 the ratio is about 0.419, so y
        // becomes (int)(3440 * 0.5625) = 1935. For 1920x1080 the ratio is 0.5625, so it is left as
        // is.
        float aspectRatio = ((float)_base.monitorResolution.y / _base.monitorResolution.x);
        if (aspectRatio < 0.56f)
        {
            aspectRatio = (9f / 16f);
            _base.monitorResolution.y = (int)(_base.monitorResolution.x * aspectRatio);
        }
    }

    private static Camera _screenCamera;
    public static Camera screenCamera
    {
        get { return _screenCamera; }
    }

    public static int width
    {
        get { return gameSize.x; }
    }

    public static int height
    {
        get { return gameSize.y; }
    }

    public static float aspect
    {
        get { return _base.aspect; }
    }

    public static bool inFocus
    {
        get { return Platform_Graphics.inFocus; }
    }

    private static Renderer _defaultRenderer;
    private static Renderer _renderer;

    public static Renderer defaultRenderer
    {
        get { return _defaultRenderer; }
    }

    public static Renderer renderer
    {
        // A null override falls back to the default renderer, so assigning null restores it;
        // Layer.System_EndRendering relies on this when no enclosing layer is rendering.
        get { return _renderer == null ? _defaultRenderer : _renderer; }
        set { _renderer = value; }
    }

    public static void ApplyResolutionSettings(Resolution pResolution)
    {
        // The platform applies the new resolution before the screen camera is rebuilt from its
        // scaledSize, so the camera always matches the settings just applied.
        _base.resolution = pResolution;

        _base.Porting_UpdateScreenSettings();

        _screenCamera = new Camera(0, 0, _base.resolution.scaledSize.x, _base.resolution.scaledSize.y, -1, -1) { };

        currentResolutionSettings = pResolution;
    }

    public static Tex2D blankWhiteSquare;
    public static Resolution defaultResolutionSettings;
    public static Resolution currentResolutionSettings;

    internal static void System_CoreInitialize(int pGameWidth, int pGameHeight, float pScaleFactor, bool pHighFidelity)
    {
        // Made first, since the renderer property falls back to it whenever no layer's renderer is
        // installed.
        _defaultRenderer = new Renderer();

        defaultResolutionSettings = new Resolution(new Point(pGameWidth, pGameHeight), pScaleFactor, pHighFidelity);

        ApplyResolutionSettings(defaultResolutionSettings);

        blankWhiteSquare = new Tex2D(1, 1);
        blankWhiteSquare.SetData(new Color[] { Color.White });

        // Six indices describe one quad as two triangles, (0,1,2) and (1,3,2), sharing vertices 1
        // and 2 among four corners.
        _base.screenRenderIndexBuffer = new short[6];
        _base.screenRenderIndexBuffer[0] = 0;
        _base.screenRenderIndexBuffer[1] = 1;
        _base.screenRenderIndexBuffer[2] = 2;
        _base.screenRenderIndexBuffer[3] = 1;
        _base.screenRenderIndexBuffer[4] = 3;
        _base.screenRenderIndexBuffer[5] = 2;

        _base.screenShader = (Platform_Shader)Assets.Load<Shader>("SpriteEffect");

        // Runs last, after the index buffer and the screen shader are set on _base.
        _base.Porting_Initialize();
    }

    public static void System_InitializeDevice()
    {
        _base.Porting_SetDevice();
    }

    internal static bool System_PreUpdate()
    {
        return _base.Porting_PreUpdate();
    }

    private static int hoverCount;

    public static void System_Render(Program pProgram)
    {
        // Porting_RenderStart and Porting_RenderFinish bracket the frame; between them the thread
        // spins while the content-loading lock is set, both before and after the scene renders.
        _base.Porting_RenderStart();
        while (Platform_Engine.contentLoadingLock) { }

        // Snapshot of the UI hover count. If rendering leaves the count unchanged, it is reset to
        // 0 afterwards, so a nonzero count survives only when this frame's render changed it.
        hoverCount = Mouse.mouseUIHoverCount;
        System_Run_Render(pProgram);

        while (Platform_Engine.contentLoadingLock) { }

        if (Mouse.mouseUIHoverCount == hoverCount)
            Mouse.mouseUIHoverCount = 0;

        _base.Porting_RenderFinish();
    }

    private static void System_Run_Render(Program pProgram)
    {
        // Every frame starts on the back buffer, cleared to the current level's background colour,
        // or to black when no level is loaded.
        SetRenderTarget(null);

        if (Level.current != null)
        {
            Clear(Level.current.backgroundColor);
        }
        else
        {
            Clear(Color.Black);
        }

        if (pProgram != null)
            pProgram.System_Do_Main_Render();
    }

    private static RenderTex2D _currentRenderTarget;
    public static RenderTex2D currentRenderTarget
    {
        get
        {
            return _currentRenderTarget;
        }
    }

    public static void SetRenderTarget(RenderTex2D t)
    {
        // A disposed target is ignored outright: the device target, currentRenderTarget and the
        // recorded viewport all stay as they were. Null selects the back buffer.
        if (t != null && t.IsDisposed)
            return;

        _base.Porting_SetRenderTarget(t != null ? t.platformObject : null);

        // Records the viewport the device reports after the switch; the viewport setter compares
        // new requests against it.
        _lastViewport = viewport;

        _currentRenderTarget = t;
    }

    public static void Clear(Color c)
    {
        _base.Porting_Clear(c);
    }

    private static Viewport _lastViewport;
    private static bool _lastViewportSet = false;
    public static Viewport viewport
    {
        get
        {
            // Asks the platform every time, so it reflects whatever target is currently bound.
            return _base.Porting_GetViewport();
        }
        set
        {
            // The first assignment ever seeds the record with the requested value itself.
            if (!_lastViewportSet)
            {
                _lastViewport = value;
                _lastViewportSet = true;
            }
            // If the device viewport's width or height differs from the recorded one, the request
            // is dropped without any change.
            if (viewport.width != _lastViewport.width || viewport.height != _lastViewport.height)
            {
                return;
            }
            Rectangle bounds = value.bounds;

            // bounds goes to Math.ClipRectangle with the active target's size, or with the screen
            // dimensions when drawing to the back buffer; its fields are then copied back into
            // value as ints.
            if (_currentRenderTarget != null)
                Math.ClipRectangle(bounds, new Rectangle(0, 0, _currentRenderTarget.width, _currentRenderTarget.height));
            else
            Math.ClipRectangle(bounds, _base.Porting_GetScreenDimensions());
            value.x = (int)bounds.x;
            value.y = (int)bounds.y;
            value.width = (int)bounds.width;
            value.height = (int)bounds.height;

            // A platform failure is rethrown as ArgumentException naming the attempted rectangle,
            // so _lastViewport is updated only on success.
            try
            {
                _base.Porting_SetViewport(value);
            }
            catch (Exception)
            {
                throw new ArgumentException("Error: Invalid Viewport (x = " + value.x + ", y = " + value.y + ", w = " + value.width + ", h = " + value.height + ")");
            }

            _lastViewport = value;
        }
    }

    public static Rectangle scissor
    {
        get
        {
            return _base.Porting_GetScissor();
        }
        set
        {
            // The current layer's batch ends first, so sprites already queued draw under the old
            // scissor, and then it restarts; Layer.Current must be non-null when this is set.
            Layer.Current.EndRendering();
            _base.Porting_SetScissor(value);
            Layer.Current.BeginRendering();
        }
    }
}
