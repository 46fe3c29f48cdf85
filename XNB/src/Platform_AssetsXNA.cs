using System.IO;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// Textures are read from the PNG files under the content folder; effects and sounds go through
/// the content manager.
/// </summary>
public class Platform_AssetsXNA : Platform_Assets
{
    private SynchronizedContentManager _content { get { return (SynchronizedContentManager)contentManager; } }

    public Platform_AssetsXNA(object pContentManager)
    {
        contentManager = pContentManager;
    }

    /// <summary>
    /// Null for a texture that is not there. A missing effect is the stand-in sprite effect.
    /// </summary>
    public override object Porting_Load<T>(string pName)
    {
        string file = Path.Combine(_content.RootDirectory, pName);
        if (typeof(T) == typeof(Platform_Tex2D))
        {
            if (!System.IO.File.Exists(file))
                return null;
            using (Stream stream = System.IO.File.OpenRead(file))
                return _content.FromStream(stream);
        }
        if (typeof(T) == typeof(Platform_Shader))
        {
            if (!System.IO.File.Exists(file + ".xnb"))
                return new SpriteEffectStub(Platform_GraphicsXNA.device);
            return _content.Load<Effect>(pName);
        }
        if (typeof(T) == typeof(SoundData))
            return _content.Load<SoundEffect>(pName);
        return _content.Load<T>(pName);
    }
}
