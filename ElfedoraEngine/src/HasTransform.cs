/// <summary>
/// Gives an object one Transform and exposes its position, center, depth, angle, scale, alpha and
/// color as flat properties that read and write straight through to it. Every property goes through
/// the protected _transform field, so assigning a new Transform via transform redirects all of them
/// at once, and subclasses can use the same field directly.
/// </summary>
public class HasTransform : IEngineObject
{
    /// <summary>
    /// Stores the given reference as is; after assigning null, every other property here would
    /// dereference null.
    /// </summary>
    public Transform transform
    {
        get
        {
            return _transform;
        }
        set
        {
            _transform = value;
        }
    }

    public Vec2 position
    {
        get
        {
            return _transform.position;
        }
        set
        {
            _transform.position = value;
        }
    }

    public float x
    {
        get
        {
            return _transform.position.x;
        }
        set
        {
            _transform.position.x = value;
        }
    }

    public float y
    {
        get
        {
            return _transform.position.y;
        }
        set
        {
            _transform.position.y = value;
        }
    }

    public int depth
    {
        get
        {
            return _transform.depth;
        }
        set
        {
            _transform.depth = value;
        }
    }

    /// <summary>
    /// center and angle are virtual, but centerX, centerY and angleRadians read _transform
    /// directly, so an override of these two is not seen by them.
    /// </summary>
    public virtual Vec2 center
    {
        get
        {
            return _transform.center;
        }
        set
        {
            _transform.center = value;
        }
    }

    public float centerX
    {
        get
        {
            return _transform.center.x;
        }
        set
        {
            _transform.center.x = value;
        }
    }

    public float centerY
    {
        get
        {
            return _transform.center.y;
        }
        set
        {
            _transform.center.y = value;
        }
    }

    public virtual float angle
    {
        get
        {
            return _transform.angle;
        }
        set
        {
            _transform.angle = value;
        }
    }

    /// <summary>
    /// The angle is kept in degrees; this converts on every get and set, so no radian value is
    /// stored.
    /// </summary>
    public float angleRadians
    {
        get
        {
            return Math.DegToRad(_transform.angle);
        }
        set
        {
            _transform.angle = Math.RadToDeg(value);
        }
    }

    public Vec2 scale
    {
        get
        {
            return _transform.scale;
        }
        set
        {
            _transform.scale = value;
        }
    }

    public float scaleX
    {
        get
        {
            return _transform.scale.x;
        }
        set
        {
            _transform.scale.x = value;
        }
    }

    public float scaleY
    {
        get
        {
            return _transform.scale.y;
        }
        set
        {
            _transform.scale.y = value;
        }
    }

    public float alpha
    {
        get
        {
            return _transform.alpha;
        }
        set
        {
            _transform.alpha = value;
        }
    }

    public Color color
    {
        get
        {
            return _transform.color;
        }
        set
        {
            _transform.color = value;
        }
    }

    /// <summary>
    /// Does nothing by default; subclasses override it to draw, with an optional offset transform
    /// that defaults to null.
    /// </summary>
    public virtual void System_RenderTransformed(Transform pTransformOffset = null)
    {
    }

    /// <summary>
    /// Created up front so every property works before anything is assigned to transform.
    /// </summary>
    protected Transform _transform = new Transform();
}
