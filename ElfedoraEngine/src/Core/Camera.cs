/// <summary>
/// A view of the world: the area at (x, y) of width by height that fills the viewport. A
/// negative viewport size follows the game's viewport.
/// </summary>
public class Camera
{
    public float x { get; set; }
    public float y { get; set; }
    public float width { get; set; }
    public float height { get; set; }

    private float _viewportWidth;
    private float _viewportHeight;

    public Camera(float pX, float pY, float pWidth, float pHeight, float pViewportWidth, float pViewportHeight)
    {
        x = pX;
        y = pY;
        width = pWidth;
        height = pHeight;
        SetViewportSize(pViewportWidth, pViewportHeight);
    }

    public void SetViewportSize(float pWidth, float pHeight)
    {
        _viewportWidth = pWidth;
        _viewportHeight = pHeight;
    }

    private Vec2 viewportSize
    {
        get
        {
            if (_viewportWidth < 0 || _viewportHeight < 0)
                return Graphics.viewportSize.toVec2();
            return new Vec2(_viewportWidth, _viewportHeight);
        }
    }

    /// <summary>
    /// What a point of the screen is measured in: the window's pixels when the camera follows the
    /// game's viewport (the frame may be drawn smaller and scaled up), else its own viewport's.
    /// </summary>
    private Vec2 screenSize
    {
        get
        {
            if (_viewportWidth < 0 || _viewportHeight < 0)
                return Graphics.gameResolution.toVec2();
            return new Vec2(_viewportWidth, _viewportHeight);
        }
    }

    public Vec2 position
    {
        get { return new Vec2(x, y); }
        set { x = value.x; y = value.y; }
    }

    public Vec2 size
    {
        get { return new Vec2(width, height); }
        set { width = value.x; height = value.y; }
    }

    public Vec2 center
    {
        get { return position + size / 2f; }
        set { position = value - size / 2f; }
    }

    public Vec2 tl { get { return position; } }
    public Vec2 br { get { return position + size; } }

    /// <summary>
    /// World to viewport: move by -position, then scale the view size to the viewport size.
    /// </summary>
    public Matrix matrix
    {
        get
        {
            Vec2 v = viewportSize;
            return Matrix.CreateTranslation(new Vec3(-x, -y, 0)) * Matrix.CreateScale(v.x / width, v.y / height, 1);
        }
    }

    public static explicit operator Matrix(Camera c)
    {
        return c.matrix;
    }

    /// <summary>
    /// A point of the screen to the world point shown there.
    /// </summary>
    public Vec2 transformScreenVector(Vec2 v)
    {
        Vec2 s = screenSize;
        return new Vec2(v.x * width / s.x + x, v.y * height / s.y + y);
    }

    /// <summary>
    /// A world point to where it shows on the screen.
    /// </summary>
    public Vec2 transformWorldVector(Vec2 v)
    {
        Vec2 s = screenSize;
        return new Vec2((v.x - x) * s.x / width, (v.y - y) * s.y / height);
    }
}
