/// <summary>
/// A draw layer that owns a Renderer, an optional off-screen RenderTex2D, a depth that orders it in
/// its level's LayerList, and a camera that falls back to the level's. System_BeginRendering and
/// System_EndRendering push and pop a static chain of current layers through _outerLayer, so layers
/// can nest. Beginning binds the target and installs this layer's renderer in Graphics. Ending
/// restores the enclosing layer's renderer, or the default one, then flushes the batch and restores
/// the old target. It can then draw the target onto the screen or into the enclosing layer.
/// </summary>
public class Layer
{
    public bool visible = true;

    protected bool _renderTargetToScreen = true;

    public static Layer Add(Layer pLayer)
    {
        return Level.AddLayer(pLayer);
    }

    private static Layer _currentRenderingLayer;
    public static Layer Current
    {
        get
        {
            return _currentRenderingLayer;
        }
    }

    public static Layer Background
    {
        get { return LayerList.current.layerBackground; }
        set { LayerList.current.layerBackground = value; }
    }

    public static Layer Game
    {
        get { return LayerList.current.layerGame; }
        set { LayerList.current.layerGame = value; }
    }

    public static Layer Foreground
    {
        get { return LayerList.current.layerForeground; }
        set { LayerList.current.layerForeground = value; }
    }

    public static Layer UI
    {
        get { return LayerList.current.layerUI; }
        set { LayerList.current.layerUI = value; }
    }

    private LayerList _list;

    private float _depth;
    public float depth
    {
        get { return _depth; }
        // Marks the owning list dirty, so LayerList re-sorts by depth the next time its layers are
        // read.
        set { _depth = value; if (_list != null) _list.System_MakeDirty(); }
    }

    private Camera _camera;
    public Camera camera
    {
        get
        {
            // With no camera of its own, the layer uses its list's level camera, or null when it
            // belongs to no list; BeginRendering, width and height dereference the result, so they
            // need one of the two.
            if (_camera == null)
            {
                if (_list == null)
                    return null;
                return _list.level.camera;
            }
            return _camera;
        }
        set
        {
            _camera = value;
            // An assigned camera gets its viewport sized to the layer's target, or to
            // Graphics.viewportSize when the layer draws straight to the screen;
            // SetCameraWithoutViewport skips this sizing.
            if (_camera != null)
            {
                if (_target != null)
                {
                    _camera.SetViewportSize(_target.w, _target.h);

                }
                else
                {
                    _camera.SetViewportSize((int)Graphics.viewportSize.x, (int)Graphics.viewportSize.y);
                }
            }
        }
    }

    public void SetCameraWithoutViewport(Camera pCamera)
    {
        _camera = pCamera;
    }

    public float width
    {
        get { return camera.width; }
        set { camera.width = value; }
    }

    public float height
    {
        get { return camera.height; }
        set { camera.height = value; }
    }

    public bool renderTargetToScreen
    {
        get { return _renderTargetToScreen; }
        set { _renderTargetToScreen = value; }
    }

    private Color _color = Color.Transparent;
    public Color color
    {
        get { return _color; }
        set { _color = value; }
    }

    private Renderer _renderer = new Renderer();

    private RenderTex2D _target;
    public RenderTex2D target
    {
        get { return _target; }
    }

    private Vec2 _targetOffset;
    public Vec2 targetOffset
    {
        get { return _targetOffset; }
        set { _targetOffset = value; }
    }

    private Vec2 _targetScale;
    public Vec2 targetScale
    {
        get { return _targetScale; }
        set { _targetScale = value; }
    }

    public Layer(string pName, float pDepth, Camera pCamera = null, RenderTex2D pTarget = null, Vec2 pTargetOffset = default(Vec2), Vec2 pTargetScale = default(Vec2))
    {
        // A layer built while no level is loaded has no list, so it falls back to no camera and
        // depth changes mark nothing dirty.
        if (Level.current != null)
            _list = Level.current.layers;
        _target = pTarget;
        _targetOffset = pTargetOffset;
        // A scale left at its default becomes Vec2.One.
        if (pTargetScale == default(Vec2))
        {
            _targetScale = Vec2.One;
        }
        else
        {
            _targetScale = pTargetScale;
        }
        _depth = pDepth;
        _name = pName;
        // Assigned last and through the property, so _target is already set when the camera's
        // viewport is sized.
        camera = pCamera;
    }

    public Layer(string pName, float pDepth, LayerList pList, Camera pCamera = null, RenderTex2D pTarget = null, Vec2 pTargetOffset = default(Vec2), Vec2 pTargetScale = default(Vec2))
    {
        _list = pList;
        _target = pTarget;
        _targetOffset = pTargetOffset;
        if (pTargetScale == default(Vec2))
        {
            _targetScale = Vec2.One;
        }
        else
        {
            _targetScale = pTargetScale;
        }
        _depth = pDepth;
        _name = pName;
        camera = pCamera;
    }

    public void System_Initialize()
    {
    }

    public void System_Update()
    {
        this.Update();
    }

    public virtual void Update()
    {
    }

    private string _name;

    private RenderTex2D _oldTarget;
    private Layer _outerLayer;

    internal void System_BeginRendering()
    {
        // Saves the layer that was rendering so System_EndRendering can hand control back to it;
        // each layer's _outerLayer links into a stack.
        _outerLayer = _currentRenderingLayer;
        _currentRenderingLayer = this;
        BeginRendering();
    }

    public virtual void BeginRendering()
    {
        if (_target != null)
        {
            _oldTarget = Graphics.currentRenderTarget;
            Graphics.SetRenderTarget(_target);

            // Without preserveContents the target is cleared to the layer's color, which is
            // transparent unless set.
            if (!_target.preserveContents)
                Graphics.Clear(_color);
        }

        Graphics.renderer = _renderer;
        // The batch begins with the camera's matrix, so the camera must resolve to non-null here.
        _renderer.Begin(camera.matrix);
    }

    internal void System_EndRendering()
    {
        // Talk draws into the UI layer's batch before that batch ends.
        if (this == Layer.UI)
        {
            Talk.System_Render();
        }

        // Reset first so RenderTargetToScreen sees the default renderer, or, while an enclosing
        // layer is still rendering, that layer's renderer and camera.
        Graphics.renderer = _outerLayer != null ? _outerLayer._renderer : null;
        _currentRenderingLayer = _outerLayer;

        // By now Layer.Current and Graphics.renderer already point at the enclosing layer, or at
        // none.
        EndRendering();
    }

    public virtual void EndRendering()
    {
        // The batch flushes while this layer's target is still bound, so queued sprites land on
        // the target before the previous target is restored.
        _renderer.End();

        if (_target != null)
        {
            Graphics.SetRenderTarget(_oldTarget);

            if (_renderTargetToScreen)
                RenderTargetToScreen();
        }
    }

    public void RenderTargetToScreen(int pDepth = 0)
    {
        // With no enclosing layer, the renderer is the default one, so this layer's renderer
        // redraws the target in its own batch using the screen camera's matrix.
        if (Graphics.renderer == Graphics.defaultRenderer)
        {
            Graphics.renderer = _renderer;
            _renderer.Begin((Matrix)Graphics.screenCamera);
            Draw.Tex2D((Tex2D)_target, _targetOffset, null, Color.White, 0f, Vec2.Zero, _targetScale, pDepth);
            _renderer.End();
        }
        else
        {
            // Inside an enclosing layer, Layer.Current is that outer layer and the draw joins its
            // batch. Offset and scale are multiplied by its camera width over the screen camera
            // width. For widths 320 and 1280 the factor is 0.25, so an offset of (100, 40) becomes
            // (25, 10).
            Draw.Tex2D((Tex2D)_target, _targetOffset * (Layer.Current.camera.width / Graphics.screenCamera.width), null, Color.White, 0f, Vec2.Zero, _targetScale * (Layer.Current.camera.width / Graphics.screenCamera.width), pDepth);
        }
    }
}
