/*
 * Wraps a platform texture with engine-side data: a name, an index, a file label and lazily made
 * helpers. Implicit conversions move between platform and engine objects through lookup tables, so
 * each platform texture maps to one wrapper. Pixel access and the blend, wrap and flip settings
 * pass straight to the platform object. GetChunk builds and caches sub-rectangle textures such as
 * single sprite frames.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// The debugger view shows the file label and the size.
/// </summary>
[System.Diagnostics.DebuggerDisplay("{_file} ({width}x{height})")]
public class Tex2D : PlatformClass<Tex2D, Platform_Tex2D>
{
	protected short _textureIndex;
	protected string _textureName;
    private RenderTex2D _effectTexture;

    public static implicit operator Tex2D(Platform_Tex2D pPlatformObject)
    {
        if (pPlatformObject == null)
        {
            return null;
        }

        Tex2D result = null;
        // The first conversion of a platform texture creates a wrapper named after it and stores
        // it; later conversions return that same wrapper.
        _platformMap.TryGetValue(pPlatformObject, out result);
        if (result == null)
        {
            result = new Tex2D(pPlatformObject, pPlatformObject.textureName);
            _platformMap[pPlatformObject] = result;
        }
        return result;
    }

    public static implicit operator Platform_Tex2D(Tex2D pEngineObject)
    {
        if (pEngineObject == null)
        {
            return null;
        }

        Platform_Tex2D result = null;
        // Only looks up; when the reverse table has no entry, the result is null.
        _platformMapReverse.TryGetValue(pEngineObject, out result);
        return result;
    }

    public bool breakFramesIntoTextures = false;
    public int width
	{
		get
		{
			return _base.width;
		}
	}
	public int height
	{
		get
		{
			return _base.height;
		}
	}
	public int w
	{
		get
		{
			return width;
		}
	}
	public int h
	{
		get
		{
			return height;
		}
	}
	public bool IsDisposed
	{
		get
		{
			return _base.IsDisposed;
		}
	}
	public short textureIndex
	{
		get
		{
			return _textureIndex;
		}
	}
	internal void SetTextureIndex(short index)
	{
		_textureIndex = index;
	}
	public string textureName
	{
		get
		{
			return _textureName;
		}
	}
	public static Tex2D FromString(string pTexture)
	{
		// Expects base64 text. Bad base64, or a stream the platform can't read, gives null instead
		// of an exception.
		try
		{
			return (Tex2D)Platform_Tex2D.CreateFromStream(new System.IO.MemoryStream(Convert.FromBase64String(pTexture)));
		}
		catch
		{
			return null;
		}
	}
	public static string ToString(Tex2D pTexture)
	{
		return Platform_Tex2D.ToString(pTexture.platformObject);
	}
    public RenderTex2D effectTexture
    {
        get
        {
            // Created on first access at the texture's size then, and reused afterwards.
            if (_effectTexture == null)
            {
                _effectTexture = new RenderTex2D(width, height);
            }
            return _effectTexture;
        }
    }

    internal Tex2D(Platform_Tex2D pNativeTexture, string pTextureName, short pTextureIndex = 0) : base(pNativeTexture)
    {
        _textureIndex = pTextureIndex;
        _textureName = pTextureName;
        _file = pTextureName;
    }

    public Tex2D(int pWidth, int pHeight) : base(Platform_Tex2D.Create(null, pWidth, pHeight))
    {
		_textureName = "__internal";
        _textureIndex = 0;
        // Textures built from a size are named "__internal" and get their index from the asset
        // system rather than from the caller.
        Assets.System_AssignTextureIndex(this);
    }

    public Color[] GetData()
    {
        return _base.GetData();
    }

    public void SetData(Color[] pColors)
    {
        _base.SetData(pColors);
    }

    public Blend blend
    {
        get
        {
            return _base.blend;
        }
        set
        {
            _base.blend = value;
        }
    }
    public bool wrap
    {
        get
        {
            return _base.wrap;
        }
        set
        {
            _base.wrap = value;
        }
    }
    
    public bool flipH
    {
        get
        {
            return _base.flipH;
        }
        set
        {
            _base.flipH = value;
        }
    }
    public bool flipV
    {
        get
        {
            return _base.flipV;
        }
        set
        {
            _base.flipV = value;
        }
    }
    private Dictionary<long, Tex2D> _chunks = new Dictionary<long, Tex2D>();
    private const long FNV32Init = 2166136261L;
    private const long FNV32Prime = 16777619L;
    public Tex2D GetChunk(int pX, int pY, int pWidth, int pHeight)
    {
        // Mixes the four arguments into a key by xor then multiply; the key alone identifies the
        // chunk in the cache.
        long hash = FNV32Init;
        hash ^= pX;
        hash *= FNV32Prime;
        hash ^= pY;
        hash *= FNV32Prime;
        hash ^= pWidth;
        hash *= FNV32Prime;
        hash ^= pHeight;
        hash *= FNV32Prime;
        Tex2D outTex = null;
        // A chunk is built once per rectangle. Later calls with the same rectangle return the
        // stored texture without re-reading the source pixels.
        if (!_chunks.TryGetValue(hash, out outTex))
        {
            outTex = new Tex2D(pWidth, pHeight);
            Color[] outCol = new Color[outTex.w * outTex.h];
            Color[] total = GetData();
            for (int yy = pY; yy < pY + pHeight; yy++)
            {
                for (int xx = pX; xx < pX + pWidth; xx++)
                {
                    // Row-major copy: for a 16x16 chunk at (32, 0) from a 64-wide texture, target
                    // index (xx - 32) + yy * 16 reads source xx + yy * 64. A rectangle reaching
                    // outside the texture throws an index exception.
                    outCol[(xx - pX) + (yy - pY) * pWidth] = total[xx + yy * width];
                }
            }
            outTex.SetData(outCol);
            _chunks[hash] = outTex;

            // Wrap and blend are copied once at creation, so later changes on the source don't
            // reach cached chunks.
            outTex.wrap = wrap;
            outTex.blend = blend;
        }
        return outTex;
    }

    private string _file;
    public string file
    {
        get
        {
            return _file;
        }
    }
}
