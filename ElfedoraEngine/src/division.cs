/// <summary>
/// Horizontal and vertical divisions link to each other so that each red guide line stretches
/// between its neighbours on the UI layer. A horizontal division spans from its left vertical
/// division's x to its right one's x, and a vertical division spans from its top horizontal
/// division's y to its bottom one's y. An unlinked end falls back to the layer edge: 0 on the near
/// side, and the UI layer's width or height on the far side. The base Render draws nothing.
/// </summary>
public class Division
{
    public virtual void Render()
    {

    }
}

public class HorizontalDivision : Division
{
    public VerticalDivision leftDivision;
    public VerticalDivision rightDivision;
    public int y;

    public HorizontalDivision(int pY)
    {
        y = pY;
    }

    public int left
    {
        get
        {
            if (leftDivision != null)
                return leftDivision.x;
            return 0;
        }
    }

    public int right
    {
        get
        {
            if (rightDivision != null)
                return rightDivision.x;
            return (int)Layer.UI.width;
        }
    }

    public override void Render()
    {
        // The ends are read from the linked divisions on every call, so changing a neighbour's x
        // changes this line's length on the next render.
        Draw.Line(new Vec2(left, y), new Vec2(right, y), Color.Red, 1, 0);
    }
}

public class VerticalDivision : Division
{
    public HorizontalDivision topDivision;
    public HorizontalDivision bottomDivision;
    public int x;

    public VerticalDivision(int pX)
    {
        x = pX;
    }

    public int top
    {
        get
        {
            if (topDivision != null)
                return topDivision.y;
            return 0;
        }
    }

    public int bottom
    {
        get
        {
            if (bottomDivision != null)
                return bottomDivision.y;
            return (int)Layer.UI.height;
        }
    }
    
    public override void Render()
    {
        Draw.Line(new Vec2(x, top), new Vec2(x, bottom), Color.Red, 1, 0);
    }
}
