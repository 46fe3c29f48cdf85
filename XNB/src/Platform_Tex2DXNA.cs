/*
 * Wraps an XNA Texture2D behind the platform texture type, either taking an existing texture or
 * creating a blank one of a given size, and exposes its size, pixel data and disposal. Static
 * helpers turn a texture or a raw image stream into a Base64 string and back. On failure, the
 * texture-to-string path returns a fixed fallback string and the string-to-texture path returns
 * null. After Dispose, _base is null, so the data methods do nothing and GetData returns null,
 * while width and height still dereference it.
 */
using Microsoft.Xna.Framework.Graphics;
using System;
using System.IO;

public class Platform_Tex2DXNA : Platform_Tex2D
{
    protected Texture2D _base;
    public new static Platform_Tex2D Create(object pNativeObject, int pWidth = 0, int pHeight = 0)
    {
        // Static factory hidden with new, so calling it through this type builds the XNA wrapper;
        // a null native object with a size gives a blank texture.
        return new Platform_Tex2DXNA(pNativeObject, pWidth, pHeight);
    }

    /// <summary>
    /// Encodes the texture as PNG then Base64; any failure returns a fixed fallback image string
    /// instead of throwing.
    /// </summary>
    public new static string Platform_TextureToString(Platform_Tex2D tex)
    {
        try
        {
            MemoryStream m = new MemoryStream();
            (tex.GetNativeObject() as Texture2D).SaveAsPng(m, tex.width, tex.height);
            m.Flush();
            // ToArray copies the whole stream regardless of its position, so no rewind is needed
            // after saving.
            return Convert.ToBase64String(m.ToArray());
        }
        catch (Exception)
        {
            // The same fallback string is returned by Platform_ImageDataToString.
            return "iVBORw0KGgoAAAANSUhEUgAAABAAAAAQCAYAAAAf8/9hAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAAPUExURQAAAGwXbeBu4P///8AgLYwkid8AAAC9SURBVDhPY2RgYPgPxGQDsAE54rkQHhCUhBdDWRDQs7IXyoIAZHmFSQoMTFA2BpCfKA/Gk19MAmNcAKsBII0HFfVQMC5DwF54kPcAwgMCmGZswP7+JYZciTwoj4FhysvJuL0AAiANIIwPYBgAsgGmEdk2XACrC0AaidEMAnijETk8YC4iKRrRNWMDeAORGIDTgIf5D4kKTIx0AEu6oISD7AWQgSCAnLQJpgNiAE4DQM6GeQFmOzZAYXZmYAAAEzJYPzQv17kAAAAASUVORK5CYII=";
        }
    }

    public new static string Platform_ImageDataToString(MemoryStream tex)
    {
        try { return Convert.ToBase64String(tex.ToArray()); }
        catch (Exception) 
        {
            return "iVBORw0KGgoAAAANSUhEUgAAABAAAAAQCAYAAAAf8/9hAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAAPUExURQAAAGwXbeBu4P///8AgLYwkid8AAAC9SURBVDhPY2RgYPgPxGQDsAE54rkQHhCUhBdDWRDQs7IXyoIAZHmFSQoMTFA2BpCfKA/Gk19MAmNcAKsBII0HFfVQMC5DwF54kPcAwgMCmGZswP7+JYZciTwoj4FhysvJuL0AAiANIIwPYBgAsgGmEdk2XACrC0AaidEMAnijETk8YC4iKRrRNWMDeAORGIDTgIf5D4kKTIx0AEu6oISD7AWQgSCAnLQJpgNiAE4DQM6GeQFmOzZAYXZmYAAAEzJYPzQv17kAAAAASUVORK5CYII=";
        }
    }

    /// <summary>
    /// Returns null on bad Base64 or undecodable image data rather than throwing.
    /// </summary>
    public new static Platform_Tex2D Platform_StringToTexture(string tex)
    {
        try
        {
            MemoryStream m = new MemoryStream(System.Convert.FromBase64String(tex));
            return Platform_Tex2D.Create(Microsoft.Xna.Framework.Graphics.Texture2D.FromStream(Platform_GraphicsXNA.device, m), 0, 0);
        }
        catch {}
        return null;
    }

    public override int width
    {
        get
        {
            return _base.Width;
        }
    }

    public override int height
    {
        get
        {
            return _base.Height;
        }
    }

    public Texture2D nativeObject
    {
        get { return _base; }
    }

    public override object GetNativeObject()
    {
        return _base;
    }

    /// <summary>
    /// A null native object creates a blank texture of the given size, so the size must then be
    /// positive.
    /// </summary>
    protected Platform_Tex2DXNA(object pNativeObject, int pWidth = 0, int pHeight = 0)
    {
        // The size arguments are used only in this branch; a texture that is passed in keeps its
        // own size.
        if (pNativeObject == null)
        {
            _base = new Texture2D(Platform_GraphicsXNA.device, pWidth, pHeight);
            return;
        }
        // The direct cast throws on an object that is not a Texture2D, where an as-cast would
        // leave _base null.
        _base = ((Microsoft.Xna.Framework.Graphics.Texture2D)pNativeObject);
    }

    public void GetData<T>(T[] data) where T : struct
    {
        if (_base != null) _base.GetData<T>(data);
    }

    /// <summary>
    /// One colour per pixel, width times height; null once disposed.
    /// </summary>
    public override Color[] GetData()
    {
        if (_base != null)
        {
            Color[] colors = new Color[_base.Width * _base.Height];
            // Goes through the generic GetData, which fills the array in place.
            GetData(colors);
            return colors;
        }
        return null;
    }

    public void SetData<T>(T[] colors) where T : struct
    {
        if (_base != null)
        {
            _base.SetData(colors);
        }
    }

    public override void SetData(Color[] colors)
    {
        if (_base != null)
        {
            _base.SetData(colors);
        }
    }

    /// <summary>
    /// Repeated calls do nothing after the first.
    /// </summary>
    public override void Dispose()
    {
        if (IsDisposed)
        {
            return;
        }
        if (_base != null)
        {
            _base.Dispose();
            _base = null;
        }
        // IsDisposed is set even when _base was already null, so the guard above still stops later
        // calls.
        IsDisposed = true;
    }
}
