/// <summary>
/// Exposes one shared platform mouse through static members: button states, scroll, per-update
/// movement and the cursor position in window, UI-screen and UI-camera coordinates. The constructor
/// fills the static backend, so the static members depend on a Mouse having been built first.
/// System_Update advances it once per call, only while the window has focus.
/// </summary>
public class Mouse : InputDevice
{
    public Mouse() : base("Mouse", 0)
    {
        // The backend is static, so a second Mouse replaces it for all callers.
        _base = Platform_Mouse.Create();
    }

    public override void System_Update()
    {
        if (Graphics.inFocus)
        {
            // Recording the old position before Porting_Update makes xDelta and yDelta span
            // exactly one update; while unfocused, both stay as they were.
            _previousMousePosition = _base.mousePos;
            _base.Porting_Update();
        }
    }

    public override void System_UpdatePrev(bool pUI = false)
    {
        _base.Porting_UpdatePrev(pUI);
    }

    public static InputState left { get { return _base.Porting_GetLeftButtonState(); } }

    public static InputState middle { get { return _base.Porting_GetMiddleButtonState(); } }

    public static InputState right { get { return _base.Porting_GetRightButtonState(); } }

    public static float scroll { get { return _base.scroll; } }

    public static float xDelta
    {
        get
        {
            return _base.mousePos.x - _previousMousePosition.x;
        }
    }

    public static float yDelta
    {
        get
        {
            return _base.mousePos.y - _previousMousePosition.y;
        }
    }

    public static float xScreen
    {
        get
        {
            // Rescales from window pixels to UI camera units: a raw x of 640 with a 1280-wide
            // window and a 320-wide camera gives 160.
            return _base.mousePos.x / Graphics.width * Layer.UI.camera.width;
        }
    }

    public static float yScreen
    {
        get
        {
            return _base.mousePos.y / Graphics.height * Layer.UI.camera.height;
        }
    }

    public static float x { get { return position.x; } }

    public static float y { get { return position.y; } }

    public static Vec2 positionScreen
    {
        get
        {
            return new Vec2(xScreen, yScreen);
        }
        set
        {
            _base.position = value;
        }
    }

    public static Vec2 position
    {
        get
        {
            Vec2 v;
            v = Layer.UI.camera.transformScreenVector(_base.mousePos);
            // The casts truncate toward zero, so 3.9 becomes 3 and -2.7 becomes -2; the setter
            // truncates only after adding the draw offset.
            v.x = (int)v.x;
            v.y = (int)v.y;
            if (Draw.applyUIOffset && Draw.uistate != null)
                v -= Draw.uistate.drawOffset;
            return v;
        }
        set
        {
            Vec2 v;
            v = Layer.UI.camera.transformWorldVector(value);
            if (Draw.applyUIOffset && Draw.uistate != null)
                v += Draw.uistate.drawOffset;
            v.x = (int)v.x;
            v.y = (int)v.y;
            positionScreen = v;
        }
    }

    public static bool hoveringUI
    {
        get
        {
            return mouseUIHoverCount > 0;
        }
    }

    /// <summary>
    /// Strict bounds exclude every edge, unlike the overload below, which includes the top and left
    /// edges: with top-left (10,10), x = 10 fails here but passes there.
    /// </summary>
    public static bool Check(Vec2 pTL, Vec2 pSize)
    {
        return x > pTL.x && x < pTL.x + pSize.x && y > pTL.y && y < pTL.y + pSize.y;
    }

    public static bool Check(Vec2 pTL, Vec2 pSize, Vec2 pMouse)
    {
        return pMouse.x >= pTL.x && pMouse.x < pTL.x + pSize.x && pMouse.y >= pTL.y && pMouse.y < pTL.y + pSize.y;
    }

    private static Platform_Mouse _base;
    private static Vec2 _previousMousePosition;
    public static int mouseUIHoverCount;
}
