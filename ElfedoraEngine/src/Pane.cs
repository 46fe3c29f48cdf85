/*
 * An editor pane whose screen rectangle comes from up to four neighbouring dividers, with its own
 * camera for panning and zooming. System_Initialize must run first to build that camera. After
 * that, System_Update handles input each frame and System_Render draws the tray, a tiled grid and
 * the subclass's content, clipped to the pane. Subclasses hook in through Initialize, Update,
 * Render and UIRender, and each hook is called after the base work.
 */
using System;

public class Pane : DataChunk
{
    public HorizontalDivision north;
    public HorizontalDivision south;
    public VerticalDivision west;
    public VerticalDivision east;
    /// <summary>
    /// The rectangle is recomputed on every read, so moving a divider resizes the pane at once. A
    /// missing divider leaves that side at the matching screen edge.
    /// </summary>
    public Rectangle rectangle
    {
        get
        {
            Rectangle r = new Rectangle
            {

            };
            if (north != null)
                r.top = north.y;
            else
                r.top = LevelEditorNew.screenTop;

            if (south != null)
                r.bottom = south.y;
            else
                r.bottom = LevelEditorNew.screenBottom;

            if (west != null)
                r.left = west.x;
            else
                r.left = LevelEditorNew.screenLeft;

            if (east != null)
                r.right = east.x;
            else
                r.right = LevelEditorNew.screenRight;

            return r;
        }
    }
    protected Camera _camera;

    /// <summary>
    /// The screen mouse is made relative to the pane's top-left and then mapped through the camera.
    /// This reads _camera, so it only works after System_Initialize.
    /// </summary>
    public Vec2 mouse
    {
        get
        {
            return _camera.transformScreenVector(Mouse.position - rectangle.tl);
        }
    }
    public void System_Initialize()
    {
        Rectangle r = rectangle;
        _camera = new Camera(0, 0, r.width, r.height, r.width, r.height);
        Initialize();
    }
    protected virtual void Initialize()
    {

    }
    public void System_Serialize()
    {

    }
    public void System_Update()
    {
        Rectangle r = rectangle;
        // The comparisons are strict, so a mouse exactly on a border counts as outside. Focused UI
        // also blocks all input to the pane.
        if (Mouse.x > r.tl.x && Mouse.x < r.br.x && Mouse.y > r.tl.y && Mouse.y < r.br.y && !Draw.uiFocused)
        {
            if (Keyboard.Down(Keys.LeftControl) || Keyboard.Down(Keys.RightControl))
            {
                // Ctrl+R recentres the camera on the pane and restores its full size. It leaves
                // _zoomLevel as it was, so the next scroll steps from the old level.
                if (Keyboard.Pressed(Keys.R))
                {
                    _camera.center = (r.tl + r.br) / 2;
                    _camera.size = new Vec2(r.width, r.height);
                }
            }

            if (Keyboard.Down(Keys.Left))
                _camera.x -= 4;

            if (Keyboard.Down(Keys.Right))
                _camera.x += 4;

            if (Keyboard.Down(Keys.Up))
                _camera.y -= 4;

            if (Keyboard.Down(Keys.Down))
                _camera.y += 4;

            float prev = Mouse.scroll;
            if (Mouse.scroll != 0)
            {
                _camera.SetViewportSize(r.width, r.height);
                int sign = Math.Sign(prev);
                Vec2 viewportSize = new Vec2(_camera.width, _camera.height);
                Vec2 mousePoint = mouse;
                // Each scroll event moves one zoom step whatever its size, clamped to the range 1
                // to 4. The camera then shows 1/8, 1/4, 1/2 or all of the pane; for example, an
                // 800-wide pane at level 2 shows 200 units.
                _zoomLevel += sign;
                if (_zoomLevel < 1)
                    _zoomLevel = 1;
                if (_zoomLevel > 4)
                    _zoomLevel = 4;
                if (_zoomLevel == 1)
                {
                    _camera.width = r.width / 8;
                    _camera.height = r.height / 8;
                }
                else if (_zoomLevel == 2)
                {
                    _camera.width = r.width / 4;
                    _camera.height = r.height / 4;
                }
                else if (_zoomLevel == 3)
                {
                    _camera.width = r.width / 2;
                    _camera.height = r.height / 2;
                }
                else if (_zoomLevel == 4)
                {
                    _camera.width = r.width;
                    _camera.height = r.height;
                }

                Vec2 realPos = _camera.position;
                Matrix transformMatrix = Matrix.CreateTranslation(new Vec3(realPos.x, realPos.y, 0)) *
                    Matrix.CreateTranslation(new Vec3(-mousePoint.x, -mousePoint.y, 0)) *
                    Matrix.CreateScale(_camera.width / viewportSize.x, _camera.height / viewportSize.y, 1) *
                    Matrix.CreateTranslation(new Vec3(mousePoint.x, mousePoint.y, 0));

                Vec3 pos = default(Vec3);
                Vec3 scale = default(Vec3);
                Quaternion rot = default(Quaternion);
                transformMatrix.Decompose(out pos, out rot, out scale);
                Math.Snap(new Vec2(scale.x, scale.y), 1, 1);
                _camera.position = new Vec2(scale.x, scale.y);
            }

            if (Keyboard.Down(Keys.Space))
            {
                EditorBase.cursor = EditorCursor.Hand;
                _spacePan = true;
            }

            if (Mouse.middle == InputState.Pressed || (_spacePan && Mouse.left == InputState.Pressed))
                _panAnchor = Mouse.position;

            if (Mouse.middle == InputState.Held || (_spacePan && Mouse.left == InputState.Held))
            {
                Vec2 diff = Mouse.position - _panAnchor;
                _panAnchor = Mouse.position;

                // This scales mouse movement by the zoom. At level 2 the factor is 1. On an
                // 800-wide pane at level 4 it is 800 / 200 = 4, so a 10-pixel drag moves the
                // camera 40.
                float distMul = _camera.width / (r.width / 4);

                if (diff.length > 0.01)
                    _didPan = true;

                _camera.x -= diff.x * distMul;
                _camera.y -= diff.y * distMul;
                EditorBase.cursor = EditorCursor.HandGrab;
                Draw.uiLocked = true;
            }

            if (Mouse.middle == InputState.Released || (_spacePan && Mouse.left == InputState.Released))
            {
                _didPan = false;
            }
        }

        // Space panning ends only once space is up and the left button is idle, so a drag started
        // with space keeps panning after space is let go. This check runs even when the mouse is
        // outside the pane.
        if (Mouse.left == InputState.None && !Keyboard.Down(Keys.Space))
            _spacePan = false;

        if (_spacePan)
            Draw.uiLocked = true;

        Update();
    }
    protected virtual void Update()
    {

    }
    public void System_Render()
    {
        Rectangle r = rectangle;
        Draw.UIBox("engine/editor/genericTray", r.tl + new Vec2(1, 1), r.br + new Vec2(-1, -1), true, -150);
        r.x += 3;
        r.y += 3;
        r.width -= 5;
        r.height -= 5;

        // The pane's camera shows its view in the pane's part of the screen: as a camera of the
        // whole screen, that is one moved and widened by the pane's place and size.
        Rectangle full = rectangle;
        // For example, a pane at x 100 and 400 wide with a 200-wide camera gives sx 0.5, so the
        // full-screen camera starts at the camera's x minus 50.
        float sx = _camera.width / full.width, sy = _camera.height / full.height;
        Layer.Current.SetCameraWithoutViewport(new Camera(_camera.x - full.x * sx, _camera.y - full.y * sy, Layer.UI.width * sx, Layer.UI.height * sy, -1, -1));
        Graphics.scissor = r * 4;
        int xtiles = 100;
        int ytiles = 100;
        int sq_width = (int)_gridWidth;
        int sq_height = (int)_gridHeight;

        Vec2 size = new Vec2(xtiles * sq_width, ytiles * sq_height);
        Vec2 realPos = _camera.position;
        // This rounds the camera position toward zero to a multiple of two grid cells. For
        // example, x 50 with 20-unit cells gives 50 % 40 = 10 and a base of 40. C# % keeps the
        // sign, so -50 gives a base of -40.
        realPos.x = realPos.x % (sq_width * 2);
        realPos.y = realPos.y % (sq_height * 2);
        realPos = _camera.position - realPos;

        Vec2 origin = (new Vec2(-(sq_width * 2), -(sq_height * 2)) + realPos);
        Draw.Repeating("engine/leveleditor/levelGrid", origin, size, Color.White, 0, Vec2.Zero, (int)(size.x / sq_width) / 2, (int)(size.y / sq_height) / 2, -100);

        Render();

        // The camera and scissor are cleared before UIRender, so that hook draws in screen space
        // over the whole viewport.
        Layer.Current.camera = null;
        Graphics.scissor = Graphics.viewport.bounds;
        UIRender();
    }
    protected int _zoomLevel = 2;
    protected float _gridWidth = 20f;
    protected float _gridHeight = 20f;
    protected virtual void Render()
    {

    }
    protected virtual void UIRender()
    {

    }
    protected Vec2 _panAnchor;
    protected bool _didPan;
    protected bool _spacePan;
}
