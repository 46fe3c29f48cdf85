using System;
using System.IO;
using System.Linq;
using Galnerex.XNB;
using Xunit;
using XNA = Microsoft.Xna.Framework;

public class PlatformValueTests
{
    /// <summary>
    /// Read back through reflection by the first test; being readonly, its accessor info is
    /// expected to have no setter.
    /// </summary>
    private readonly int _seed = 3;

    [Fact]
    public void AReadonlyFieldGetsAGetterAndNoSetter()
    {
        AccessorInfo seed = Platform_Code.GetAccessorInfo(typeof(PlatformValueTests), "_seed");
        Assert.Equal(3, seed.getAccessor(this));
        Assert.Null(seed.setAccessor);
    }

    [Fact]
    public void ColorsReachXnaWithTheirChannels()
    {
        // Goes through the implicit uint conversion: red 0x12, green 0x34, blue 0x56, alpha 255.
        Color c = 0x123456u;
        XNA.Color x = Color.ToXNA(c);
        Assert.Equal(new XNA.Color(0x12, 0x34, 0x56, 255), x);
        // Four bytes with no padding is what lets Color arrays be copied straight into textures.
        Assert.Equal(4, System.Runtime.InteropServices.Marshal.SizeOf<Color>());
        // Each float is clamped, times 255, plus 0.5 and truncated: 0.5 gives 128, 1 gives 255.
        Assert.Equal(new Color(128, 0, 255, 0), new Color(0.5f, 0f, 1f, 0f));
        // Alpha is scaled with the rest: 128 * 0.5 is 64 in every channel.
        Assert.Equal(new Color(64, 64, 64, 64), new Color(128, 128, 128, 128) * 0.5f);
    }

    [Fact]
    public void ViewportsConvertBothWays()
    {
        Viewport v = new Viewport { x = 10, y = 20, width = 300, height = 200, depthMin = 0, depthMax = 1 };
        XNA.Graphics.Viewport x = (XNA.Graphics.Viewport)v;
        Assert.Equal(new XNA.Rectangle(10, 20, 300, 200), x.Bounds);
        Viewport back = (Viewport)x;
        Assert.Equal(v.bounds.br, back.bounds.br);
        // Bottom-right is position plus size: 10 + 300 and 20 + 200.
        Assert.Equal(new Vec2(310, 220), back.bounds.br);
    }

    [Fact]
    public void RectangleEdgesMoveOnlyThemselves()
    {
        Rectangle r = new Rectangle();
        r.top = 10; r.bottom = 100; r.left = 5; r.right = 50;
        // Setting an edge is expected to leave the opposite edge in place: 5 to 50 gives width 45,
        // 10 to 100 gives height 90.
        Assert.Equal(new Rectangle(5, 10, 45, 90), r);
        r.left = 15;
        Assert.Equal(50, r.right);
        // An XNA rectangle at (1, 2) of size 3 by 4 has its bottom-right at (4, 6).
        Assert.Equal(Rectangle.FromXNA(new XNA.Rectangle(1, 2, 3, 4)).br, new Vec2(4, 6));
    }

    [Fact]
    public void MatricesComposeAndDecomposeLikeXna()
    {
        // XNA multiplies row vectors, so the scale applies first and the translation after.
        Matrix m = Matrix.CreateScale(2, 3, 1) * Matrix.CreateTranslation(new Vec3(10, 20, 0));
        Vec3 scale, translation;
        Quaternion rotation;
        Assert.True(m.Decompose(out scale, out rotation, out translation));
        Assert.Equal(2, scale.x, 3);
        Assert.Equal(20, translation.y, 3);
        XNA.Vector2 p = XNA.Vector2.Transform(new XNA.Vector2(1, 1), Matrix.ToXNA(m));
        // (1, 1) scaled to (2, 3), then moved by (10, 20), gives (12, 23).
        Assert.Equal(new XNA.Vector2(12, 23), p);
    }

    [Fact]
    public void BatchItemQuadRotatesAroundItsPosition()
    {
        SpriteRendererBatchItem item = new SpriteRendererBatchItem();
        item.Set(100, 50, 0, 0, 10, 4, 1, 0, Color.Red, new Vec2(0, 0), new Vec2(1, 1));
        // A quarter turn: the width runs down the screen, the height to the left.
        Assert.Equal(new XNA.Vector3(100, 60, 0), item.vertexTR.Position);
        // The bottom-left offset (0, 4) rotated a quarter turn is (-4, 0), so (96, 50).
        Assert.Equal(new XNA.Vector3(96, 50, 0), item.vertexBL.Position);
        // The bottom-right corner takes both its texture coordinates from the second vector.
        Assert.Equal(new XNA.Vector2(1, 1), item.vertexBR.TextureCoordinate);
        Assert.Equal(XNA.Color.Red, item.vertexTL.Color);
    }

    [Fact]
    public void GamepadButtonsShareXnaValues()
    {
        // Both are 0x40000000, so the platform can cast its buttons to XNA's.
        Assert.Equal((int)XNA.Input.Buttons.LeftThumbstickRight, (int)GamepadButton.LeftStickRight);
        Assert.Equal((int)XNA.Audio.SoundState.Stopped, (int)SoundState.Stopped);
        Assert.Equal(InputState.Down, InputState.Dragging);
        Assert.Equal(0, (int)InputState.Idle);
    }
}

public class XnbConverterTests : IDisposable
{
    /// <summary>
    /// A new folder for each test, since xUnit makes one instance per test; Dispose removes it with
    /// its contents.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "xnbtests_" + Guid.NewGuid().ToString("N"));

    public XnbConverterTests() { Directory.CreateDirectory(_dir); }

    public void Dispose() { Directory.Delete(_dir, true); }

    public static byte[] MakeWav(short[] samples, int rate = 22050)
    {
        MemoryStream m = new MemoryStream();
        BinaryWriter w = new BinaryWriter(m);
        // The RIFF size counts what follows it: "WAVE", the 24-byte fmt chunk and the 8-byte data
        // header make 36, plus two bytes per sample.
        w.Write("RIFF".ToCharArray()); w.Write(36 + samples.Length * 2); w.Write("WAVEfmt ".ToCharArray());
        // PCM, one channel, byte rate at two bytes per sample, block align 2, 16 bits.
        w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(rate); w.Write(rate * 2); w.Write((short)2); w.Write((short)16);
        w.Write("data".ToCharArray()); w.Write(samples.Length * 2);
        foreach (short s in samples) w.Write(s);
        return m.ToArray();
    }

    [Fact]
    public void WavCompiledToXnbDecompilesToTheSameSamples()
    {
        short[] samples = Enumerable.Range(0, 500).Select(i => (short)(i * 37 - 9000)).ToArray();
        string wav = Path.Combine(_dir, "beep.wav"), xnb = Path.Combine(_dir, "beep.xnb");
        System.IO.File.WriteAllBytes(wav, MakeWav(samples));
        XNBConverter.Compile<SoundEffectReader>(wav, xnb);
        byte[] compiled = System.IO.File.ReadAllBytes(xnb);
        Assert.Equal("XNBw", System.Text.Encoding.ASCII.GetString(compiled, 0, 4));
        // Bytes 6 to 9 of the header hold the whole file's length.
        Assert.Equal(compiled.Length, BitConverter.ToInt32(compiled, 6));
        System.IO.File.Delete(wav);

        XNBConverter.Decompile(xnb);
        byte[] back = System.IO.File.ReadAllBytes(wav);
        byte[] original = MakeWav(samples);
        // Compress pads the 16-byte fmt chunk to 18 bytes, so the headers differ; only the last
        // 1000 bytes, the 500 samples, can match.
        Assert.Equal(original.Skip(original.Length - 1000), back.Skip(back.Length - 1000));
        // Offset 24 is the sample rate in the fmt chunk.
        Assert.Equal(BitConverter.ToInt32(original, 24), BitConverter.ToInt32(back, 24));
    }

    [Theory]
    [InlineData(0, (byte)'Y', typeof(XNBParseException))]
    [InlineData(3, (byte)'q', typeof(XNBParseException))]
    [InlineData(5, (byte)0x80, typeof(XNBUnsupportedException))]
    public void BrokenHeadersAreRefused(int offset, byte value, Type exception)
    {
        string wav = Path.Combine(_dir, "a.wav"), xnb = Path.Combine(_dir, "a.xnb");
        System.IO.File.WriteAllBytes(wav, MakeWav(new short[] { 1, 2, 3 }));
        XNBConverter.Compile<SoundEffectReader>(wav, xnb);
        byte[] bytes = System.IO.File.ReadAllBytes(xnb);
        // Offset 0 breaks the magic, offset 3 the platform byte, and offset 5 sets the compressed
        // flag, which is expected to be refused as unsupported.
        bytes[offset] = value;
        System.IO.File.WriteAllBytes(xnb, bytes);
        Assert.Throws(exception, () => XNBConverter.Decompile(xnb));
    }

    [Fact]
    public void UnknownReaderNameIsUnsupported()
    {
        Assert.Throws<XNBUnsupportedException>(() => XNBReaders.Get("Microsoft.Xna.Framework.Content.Texture2DReader"));
        // The assembly name after the comma is dropped, so both lookups give the one registered
        // instance.
        Assert.Same(XNBReaders.Get<SoundEffectReader>(), XNBReaders.Get("Microsoft.Xna.Framework.Content.SoundEffectReader, Microsoft.Xna.Framework"));
    }
}
