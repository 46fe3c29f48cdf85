/// <summary>
/// A texture which can be drawn onto, and then used like any other texture
/// </summary>
public class RenderTex2D : Tex2D
{
    public bool preserveContents;

    public Platform_RenderTex2D platformObject { get { return _base as Platform_RenderTex2D; } }

    /// <summary>
    /// The platform object is created with the same preserve flag that is stored here.
    /// </summary>
    public RenderTex2D(int pWidth, int pHeight, bool pDepth = false, bool pPreserveContents = false) : base(Platform_RenderTex2D.Create(pWidth, pHeight, pDepth, pPreserveContents), "__renderTarget")
    {
        preserveContents = pPreserveContents;
    }
}
