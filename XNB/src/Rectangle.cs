/// <summary>
/// A rectangle of floats: position and size.
/// </summary>
public struct Rectangle
{
    public float x;
    public float y;
    public float width;
    public float height;

    public Rectangle(float pX, float pY, float pWidth, float pHeight)
    {
        x = pX;
        y = pY;
        width = pWidth;
        height = pHeight;
    }

    /// <summary>
    /// Top-left corner and size.
    /// </summary>
    public Rectangle(Vec2 pTL, Vec2 pSize) : this(pTL.x, pTL.y, pSize.x, pSize.y) { }

    public Vec2 tl { get { return new Vec2(x, y); } }
    public Vec2 tr { get { return new Vec2(x + width, y); } }
    public Vec2 br { get { return new Vec2(x + width, y + height); } }

    /// <summary>
    /// Setting an edge moves only that edge; the opposite one stays.
    /// </summary>
    public float left { get { return x; } set { width += x - value; x = value; } }
    public float top { get { return y; } set { height += y - value; y = value; } }
    public float right { get { return x + width; } set { width = value - x; } }
    public float bottom { get { return y + height; } set { height = value - y; } }

    public static Rectangle operator *(Rectangle r, float f) { return new Rectangle(r.x * f, r.y * f, r.width * f, r.height * f); }

    public static Rectangle FromXNA(Microsoft.Xna.Framework.Rectangle r) { return new Rectangle(r.X, r.Y, r.Width, r.Height); }
}
