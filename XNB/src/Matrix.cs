using XNA = Microsoft.Xna.Framework;

/// <summary>
/// A 4x4 transform matrix, kept as XNA's so the platform can hand it straight to effects.
/// </summary>
public struct Matrix
{
    private XNA.Matrix _m;

    private Matrix(XNA.Matrix m)
    {
        _m = m;
    }

    public static Matrix CreateScale(float x, float y, float z) { return new Matrix(XNA.Matrix.CreateScale(x, y, z)); }

    public static Matrix CreateTranslation(Vec3 v) { return new Matrix(XNA.Matrix.CreateTranslation(v.x, v.y, v.z)); }

    public static void CreateOrthographicOffCenter(float left, float right, float bottom, float top, float zNear, float zFar, out Matrix result)
    {
        result = new Matrix(XNA.Matrix.CreateOrthographicOffCenter(left, right, bottom, top, zNear, zFar));
    }

    public static void Multiply(ref Matrix a, ref Matrix b, out Matrix result) { result = a * b; }

    public static Matrix operator *(Matrix a, Matrix b) { return new Matrix(a._m * b._m); }

    public bool Decompose(out Vec3 scale, out Quaternion rotation, out Vec3 translation)
    {
        XNA.Vector3 s, t;
        XNA.Quaternion q;
        bool ok = _m.Decompose(out s, out q, out t);
        scale = new Vec3(s.X, s.Y, s.Z);
        rotation = new Quaternion { x = q.X, y = q.Y, z = q.Z, w = q.W };
        translation = new Vec3(t.X, t.Y, t.Z);
        return ok;
    }

    public static XNA.Matrix ToXNA(Matrix m) { return m._m; }
}

/// <summary>
/// The area of the render target that drawing goes to.
/// </summary>
public struct Viewport
{
    public int x;
    public int y;
    public int width;
    public int height;
    public float depthMin;
    public float depthMax;

    public Rectangle bounds { get { return new Rectangle(x, y, width, height); } }

    public static explicit operator Viewport(XNA.Graphics.Viewport v)
    {
        return new Viewport { x = v.X, y = v.Y, width = v.Width, height = v.Height, depthMin = v.MinDepth, depthMax = v.MaxDepth };
    }

    public static explicit operator XNA.Graphics.Viewport(Viewport v)
    {
        return new XNA.Graphics.Viewport(v.x, v.y, v.width, v.height) { MinDepth = v.depthMin, MaxDepth = v.depthMax };
    }
}

/// <summary>
/// The game's size in pixels and the factor it is shown at.
/// </summary>
public class Resolution
{
    public Point size { get; private set; }
    public Point scaledSize { get; private set; }
    /// <summary>
    /// The size of the frame that is rendered: the window's with high fidelity, else the game's.
    /// </summary>
    public Point viewportSize { get { return highFidelity ? scaledSize : size; } }
    public bool highFidelity { get; private set; }

    public Resolution(Point pSize, float pScaleFactor, bool pHighFidelity)
    {
        size = pSize;
        scaledSize = new Point((int)(pSize.x * pScaleFactor), (int)(pSize.y * pScaleFactor));
        highFidelity = pHighFidelity;
    }
}
