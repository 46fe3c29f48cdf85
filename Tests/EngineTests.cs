using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

public class SaveFormatTests : IDisposable
{
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "chunks_" + Guid.NewGuid().ToString("N"));

    public SaveFormatTests() { Directory.CreateDirectory(_dir); }

    public void Dispose() { Directory.Delete(_dir, true); }

    [Fact]
    public void LevelDataRoundTripsItsObjectsInfoAndTiles()
    {
        LevelData data = new LevelData();
        data.info.gridSize = new Point(24, 8);
        data.info.levelSize = new Point(40, 12);
        data.info.tileGridSizes = new List<string> { "16", "24x8" };
        DataChunk thing = new DataChunk();
        thing.AddProperty("type", "@game@Victim");
        thing.AddProperty("x", 48f);
        thing.AddProperty("WalkCounter", 20);
        thing.AddProperty("victimName", "crab");
        thing.AddProperty("hidden", true);
        thing.AddProperty("mode", FullscreenMode.Windowed);
        data.objects.Add(thing);
        Data tiles = new Data(false);
        tiles.Write(2);
        tiles.Write("dungeontileset");
        tiles.Write(new Vec2(16, 32));
        tiles.Write(new Point(16, 16));
        data.AddProperty("tiles", tiles);

        File.Save(data, _dir + "/sub/level.elfworld");
        LevelData back = File.Load<LevelData>(_dir + "/sub/level.elfworld");

        Assert.Equal(new Point(24, 8), back.info.gridSize);
        Assert.Equal(new Point(40, 12), back.info.levelSize);
        Assert.Equal(new[] { "16", "24x8" }, back.info.tileGridSizes);
        DataChunk t = back.objects.objects.Single();
        Assert.Equal("@game@Victim", t.GetProperty<string>("type"));
        Assert.Equal(48f, t.GetProperty<float>("x"));
        Assert.Equal(20, t.GetProperty<int>("WalkCounter"));
        Assert.True(t.GetProperty<bool>("hidden"));
        Assert.Equal(FullscreenMode.Windowed, t.GetProperty<FullscreenMode>("mode"));
        Data blob = back.GetProperty<Data>("tiles");
        Assert.Equal(2, blob.ReadInt());
        Assert.Equal("dungeontileset", blob.ReadString());
        Assert.Equal(new Vec2(16, 32), blob.Read<Vec2>());
        Assert.Equal(new Point(16, 16), blob.Read<Point>());
    }

    [Fact]
    public void EditorSettingsRoundTripAndAreNotTakenForALevel()
    {
        File.Save(new EditorProperties { previouslyOpenedFile = "./../../assets/maze.elfworld" }, _dir + "/s.elfset");
        Assert.Equal("./../../assets/maze.elfworld", File.Load<EditorProperties>(_dir + "/s.elfset").previouslyOpenedFile);
        Assert.Throws<InvalidDataException>(() => File.Load<LevelData>(_dir + "/s.elfset"));
    }

    [Fact]
    public void PropertiesAndChunksAnswerForMissingNames()
    {
        LevelData fresh = new LevelData();
        Assert.Same(fresh.info, fresh.info);
        Assert.Null(fresh.GetProperty("tiles", false));
        Assert.Throws<KeyNotFoundException>(() => fresh.GetProperty<Data>("tiles"));
    }

    [Fact]
    public void DataReadsFromTheStartWhileWritesGoToTheEnd()
    {
        Data d = new Data(false);
        d.Write(7);
        Assert.Equal(7, d.ReadInt());
        d.Write("next");
        Assert.Equal("next", d.ReadString());
        d.SeekToStart();
        Assert.Equal(7, d.Read<int>());
    }
}

public class EngineMathTests
{
    [Fact]
    public void CameraMapsBetweenViewportAndWorld()
    {
        Camera c = new Camera(10, 20, 100, 50, 200, 100);
        Assert.Equal(new Vec2(20, 25), c.transformScreenVector(new Vec2(20, 10)));
        Assert.Equal(new Vec2(20, 10), c.transformWorldVector(new Vec2(20, 25)));
        Microsoft.Xna.Framework.Vector2 p = Microsoft.Xna.Framework.Vector2.Transform(new Microsoft.Xna.Framework.Vector2(60, 45), Matrix.ToXNA(c.matrix));
        Assert.Equal(new Microsoft.Xna.Framework.Vector2(100, 50), p);
        c.center = new Vec2(0, 0);
        Assert.Equal(new Vec2(-50, -25), c.tl);
        Assert.Equal(new Vec2(50, 25), c.br);
    }

    [Fact]
    public void SnapTakesTheGridCornerAtOrBefore()
    {
        Assert.Equal(new Vec2(32, -16), Math.Snap(new Vec2(37, -5), 16, 16));
        Assert.Equal(new Vec2(48, 8), Math.Snap(new Vec2(48, 15.9f), 24, 8));
    }

    [Fact]
    public void LerpStepsTowardTheTargetWithoutPassingIt()
    {
        Assert.Equal(10f, Lerp.Value(0f, 32f, 10f));
        Assert.Equal(32f, Lerp.Value(30f, 32f, 10f));
        Assert.Equal(-32f, Lerp.Value(-30f, -32f, 1f) - 1f);
        Assert.Equal(new Vec2(1, 1), Lerp.Value(new Vec2(0.6f), 1f, 0.6f));
        Assert.Equal(0.6f, Lerp.Value(new Vec2(0f, 0f), new Vec2(3f, 4f), 1f).x, 4);
    }

    [Fact]
    public void ClippingAndCollisionRules()
    {
        Assert.Equal(new Rectangle(0, 10, 20, 10), Math.ClipRectangle(new Rectangle(-10, 10, 30, 40), new Rectangle(0, 0, 20, 20)));
        Assert.Equal(0, Math.ClipRectangle(new Rectangle(30, 30, 5, 5), new Rectangle(0, 0, 20, 20)).width);
        Assert.False(Collision.Rect(new Rectangle(0, 0, 16, 16), new Rectangle(16, 0, 16, 16)));
        Assert.True(Collision.Rect(new Rectangle(0, 0, 16, 16), new Rectangle(15, 15, 16, 16)));
        Assert.True(Collision.Point(new Vec2(0, 0), new Rectangle(0, 0, 16, 16)));
        Assert.False(Collision.Point(new Vec2(16, 5), new Rectangle(0, 0, 16, 16)));
    }

    [Theory]
    [InlineData(255, 0, 0, 0, 1, 1, 0.5)]
    [InlineData(0, 128, 255, 210, 1, 1, 0.5)]
    [InlineData(255, 255, 255, 0, 0, 1, 1)]
    [InlineData(64, 128, 64, 120, 0.5, 0.502, 0.376)]
    public void ColoursConvertToHsvAndHslAndBack(byte r, byte g, byte b, double hue, double sv, double v, double l)
    {
        Color c = new Color(r, g, b);
        HSVColor hsv = c.ToHSV();
        HSLColor hsl = c.ToHSL();
        Assert.Equal(hue, hsv.hue, 0);
        Assert.Equal(sv, hsv.saturation, 2);
        Assert.Equal(v, hsv.value, 2);
        Assert.Equal(hue, hsl.hue, 0);
        Assert.Equal(l, hsl.luminosity, 2);
        Assert.Equal(c, hsv.ToRGB());
        Assert.Equal(c, hsl.ToRGB());
    }
}

[Collection("engine")]
public class EngineTests
{
    [Fact]
    public void FontMeasuresCellsAndBreaksLinesAtWords()
    {
        // The placeholder sheet is solid, so every character is its whole 6-pixel cell wide and
        // one pixel apart.
        Engine.Do(() =>
        {
            Font f = new Font("engine/editor/editorFont_6");
            Assert.Equal(6f, f.characterHeight);
            Assert.Equal(14f, f.GetWidth("ab"));
            Assert.Equal(21f, f.GetWidth("ab\nabc"));
            Assert.Equal(new[] { "aa bb", "cc" }, f.BreakIntoLines("aa bb cc", 35));
            Assert.Equal(new[] { "aa", "bb", "cc" }, f.BreakIntoLines("aa bb cc", 20));
            f.scale = new Vec2(0.5f);
            Assert.Equal(7f, f.GetWidth("ab"));
            f.maxWidth = 10;
            Assert.Equal(3 * 7 * 0.5f, f.GetHeight("aa bb cc"));
        });
    }

    [Fact]
    public void ALoadedLevelHoldsItsThingsAndAnswersCheckRect()
    {
        Level level = Engine.Load(Engine.Data(("Wall", 16, 16, null), ("Wall", 48, 16, null), ("Player", 80, 80, null)));
        Engine.Do(() =>
        {
            Assert.Equal(3, level.all.Count);
            Assert.Same(level, level.all[0].level);
            Thing wall = Level.CheckRect<Thing>(new Vec2(20, 20), new Vec2(30, 30), null);
            Assert.Equal(16f, wall.x);
            Assert.Null(Level.CheckRect<Thing>(new Vec2(32, 16), new Vec2(48, 32), null));
            Assert.Null(Level.CheckRect<Thing>(new Vec2(20, 20), new Vec2(30, 30), wall));
            Assert.Equal(2, Level.CheckRectAll<Thing>(new Vec2(0, 0), new Vec2(64, 40)).Count());
            Assert.Same(level.camera, Layer.Game.camera);
            Assert.Equal(256f, level.camera.width);
        });
    }
}
