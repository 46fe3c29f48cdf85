/*
 * Checks the engine's save format, its math and colour helpers, and its drawing, level, input and
 * dialogue code. SaveFormatTests and EngineMathTests call the engine's types directly on the test
 * thread. EngineTests is in the "engine" collection, so it never runs alongside GameTests or
 * MusicEditorTests, and it does its work inside Engine.Do on the engine's own thread, after that
 * thread's first frame. Several checks reach private fields and methods by name through
 * reflection, so those names must match the engine's members.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

public class SaveFormatTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets its own folder under the temp
    /// path, named by a fresh GUID, and Dispose deletes it with everything inside.
    /// </summary>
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

        // The sub folder doesn't exist yet, so the save must create it before writing.
        File.Save(data, _dir + "/sub/level.elfworld");
        LevelData back = File.Load<LevelData>(_dir + "/sub/level.elfworld");

        Assert.Equal(new Point(24, 8), back.info.gridSize);
        Assert.Equal(new Point(40, 12), back.info.levelSize);
        Assert.Equal(new[] { "16", "24x8" }, back.info.tileGridSizes);
        // Each value comes back as the type it went in as: float, int, bool and enum properties,
        // and the tiles chunk as a Data blob that reads in the order it was written.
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
        // Loading checks what kind of object the file holds: editor settings asked for as a
        // LevelData throw InvalidDataException instead of loading.
        Assert.Throws<InvalidDataException>(() => File.Load<LevelData>(_dir + "/s.elfset"));
    }

    [Fact]
    public void PropertiesAndChunksAnswerForMissingNames()
    {
        LevelData fresh = new LevelData();
        // info answers the same object on each access, even on fresh data.
        Assert.Same(fresh.info, fresh.info);
        // The non-generic lookup given false answers null for a missing name, while the generic
        // one throws.
        Assert.Null(fresh.GetProperty("tiles", false));
        Assert.Throws<KeyNotFoundException>(() => fresh.GetProperty<Data>("tiles"));
    }

    [Fact]
    public void FilesAreListedFromAnAbsoluteFolder()
    {
        System.IO.File.WriteAllText(_dir + "/a.png", "x");
        // The folder is an absolute path ending in a slash, and the one file found comes back with
        // a forward slash before its name.
        Assert.EndsWith("/a.png", Assert.Single(Assets.GetFiles(_dir + "/", "*.*", true)));
    }

    [Fact]
    public void DataReadsFromTheStartWhileWritesGoToTheEnd()
    {
        // Reading and writing keep separate places: each write appends at the end, each read goes
        // on from where the last one stopped, and SeekToStart takes reading back to the first
        // value, the 7.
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
        // The numbers fit a 100 by 50 view at (10, 20) shown on 200 by 100 pixels: screen (20, 10)
        // halves to (10, 5) and shifts to world (20, 25), and the matrix takes world (60, 45) to
        // ((60 - 10) × 2, (45 - 20) × 2) = (100, 50).
        Camera c = new Camera(10, 20, 100, 50, 200, 100);
        Assert.Equal(new Vec2(20, 25), c.transformScreenVector(new Vec2(20, 10)));
        Assert.Equal(new Vec2(20, 10), c.transformWorldVector(new Vec2(20, 25)));
        Microsoft.Xna.Framework.Vector2 p = Microsoft.Xna.Framework.Vector2.Transform(new Microsoft.Xna.Framework.Vector2(60, 45), Matrix.ToXNA(c.matrix));
        Assert.Equal(new Microsoft.Xna.Framework.Vector2(100, 50), p);
        // With the centre at the origin the view is still 100 by 50, so each corner is half of
        // each size away.
        c.center = new Vec2(0, 0);
        Assert.Equal(new Vec2(-50, -25), c.tl);
        Assert.Equal(new Vec2(50, 25), c.br);
    }

    [Fact]
    public void SnapTakesTheGridCornerAtOrBefore()
    {
        // Snapping floors rather than truncating: -5 goes down to -16, not up to 0, and 15.9 on an
        // 8 grid goes down to 8.
        Assert.Equal(new Vec2(32, -16), Math.Snap(new Vec2(37, -5), 16, 16));
        Assert.Equal(new Vec2(48, 8), Math.Snap(new Vec2(48, 15.9f), 24, 8));
    }

    [Fact]
    public void LerpStepsTowardTheTargetWithoutPassingIt()
    {
        // Each call moves by at most the step and stops at the target: 0 toward 32 by 10 gives 10,
        // and 30 toward 32 by 10 gives 32, not 40; going down, -30 toward -32 by 1 gives -31.
        Assert.Equal(10f, Lerp.Value(0f, 32f, 10f));
        Assert.Equal(32f, Lerp.Value(30f, 32f, 10f));
        Assert.Equal(-32f, Lerp.Value(-30f, -32f, 1f) - 1f);
        // (0.6, 0.6) stepped by 0.6 toward 1 ends at (1, 1), not past it; (0, 0) toward (3, 4) by
        // 1 moves a distance of 1 along the line, whose direction is (0.6, 0.8), so x is 0.6.
        Assert.Equal(new Vec2(1, 1), Lerp.Value(new Vec2(0.6f), 1f, 0.6f));
        Assert.Equal(0.6f, Lerp.Value(new Vec2(0f, 0f), new Vec2(3f, 4f), 1f).x, 4);
    }

    [Fact]
    public void ClippingAndCollisionRules()
    {
        // The clip keeps the overlap, x from 0 to 20 and y from 10 to 20, giving (0, 10, 20, 10);
        // without an overlap the width is 0.
        Assert.Equal(new Rectangle(0, 10, 20, 10), Math.ClipRectangle(new Rectangle(-10, 10, 30, 40), new Rectangle(0, 0, 20, 20)));
        Assert.Equal(0, Math.ClipRectangle(new Rectangle(30, 30, 5, 5), new Rectangle(0, 0, 20, 20)).width);
        // Right and bottom edges are exclusive: squares meeting at x 16 don't collide, a one-pixel
        // overlap does, and a point at x 16 is outside the square at 0.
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
        // Hue is compared to the whole degree and the rest to two places; in the last row v is 128
        // / 255 = 0.502 and l is (128 + 64) / 2 / 255 = 0.376, and both conversions must give back
        // the exact colour.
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
            // Each character advances 7 (6 wide plus the gap), so "ab" is 14, and a text is as
            // wide as its widest line, "abc" at 21.
            Assert.Equal(14f, f.GetWidth("ab"));
            Assert.Equal(21f, f.GetWidth("ab\nabc"));
            // Lines break at spaces: "aa bb" (35) just fits a limit of 35, while under 20 only two
            // letters (14) fit on a line.
            Assert.Equal(new[] { "aa bb", "cc" }, f.BreakIntoLines("aa bb cc", 35));
            Assert.Equal(new[] { "aa", "bb", "cc" }, f.BreakIntoLines("aa bb cc", 20));
            // Half scale halves the advance to 3.5; with maxWidth 10 the text wraps to three
            // lines, each 7 × 0.5 high.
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
            // The box (20, 20)-(30, 30) falls on the wall at 16, while (32, 16)-(48, 32) lies
            // between the two walls and overlaps neither; the last argument leaves that one thing
            // out of the search.
            Thing wall = Level.CheckRect<Thing>(new Vec2(20, 20), new Vec2(30, 30), null);
            Assert.Equal(16f, wall.x);
            Assert.Null(Level.CheckRect<Thing>(new Vec2(32, 16), new Vec2(48, 32), null));
            Assert.Null(Level.CheckRect<Thing>(new Vec2(20, 20), new Vec2(30, 30), wall));
            // Only the two walls fall in (0, 0)-(64, 40); the player at 80, 80 is outside it.
            Assert.Equal(2, Level.CheckRectAll<Thing>(new Vec2(0, 0), new Vec2(64, 40)).Count());
            // The level's camera is the game layer's, 256 wide, the width the fixture passes to
            // EngineMain.Create.
            Assert.Same(level.camera, Layer.Game.camera);
            Assert.Equal(256f, level.camera.width);
        });
    }

    [Fact]
    public void TypeQueriesSeeOnlyThingsStillInTheLevel()
    {
        Level level = Engine.Load(Engine.Data(("Wall", 16, 16, null)));
        Engine.Do(() =>
        {
            Type wall = level.all[0].GetType();
            // Code.GetBaseTypes counts Thing among the wall's bases, but the thing's own baseTypes
            // leaves Thing out.
            Assert.Contains(typeof(Thing), Code.GetBaseTypes(wall));
            Assert.DoesNotContain(typeof(Thing), level.all[0].baseTypes);
            Assert.Single(level[wall]);
            // Added and removed again while the query's deferred window is open.
            Thing added = (Thing)Code.CreateObject(wall);
            level.Add(added);
            level.Remove(added);
            level.System_RefreshState();
            Assert.Single(level[wall]);
            added.sprite = null;
            Assert.Null(added.sprite);
        });
    }

    [Fact]
    public void SpriteStringsCentreOnTheNamedEdgeAndCopiesKeepTheWholeSheet()
    {
        Engine.Do(() =>
        {
            // The c(...) letter puts the centre midway along the named edge of the 16 by 16 frame:
            // l and r give x 0 or 16 at y 8, t and b give y 0 or 16 at x 8.
            Assert.Equal(new Vec2(0, 8), Sprite.Load("witch0:(16,16),c(l)").center);
            Assert.Equal(new Vec2(16, 8), Sprite.Load("witch0:(16,16),c(r)").center);
            Assert.Equal(new Vec2(8, 0), Sprite.Load("witch0:(16,16),c(t)").center);
            Assert.Equal(new Vec2(8, 16), Sprite.Load("witch0:(16,16),c(b)").center);
            // A 32 by 16 sheet holds two 16 by 16 frames; the copy must show the same texture as
            // the original for frame 1, so it keeps the whole sheet.
            Tex2D sheet = new Tex2D(32, 16);
            sheet.wrap = true;
            Sprite sprite = new Sprite(sheet, 16, 16);
            Sprite copy = new Sprite(sprite);
            sprite.frame = 1;
            copy.frame = 1;
            Assert.Same(sprite.frameTexture, copy.frameTexture);
        });
    }

    [Fact]
    public void AnActionIsIdleOnlyWhileNoneOfItsKeysIsHeld()
    {
        Engine.Do(() => Assert.True(Keyboard.main.Check("left", InputState.Idle)));
        // Engine.keyboard is shared by every test, so finally empties it even if the check fails;
        // otherwise Left would stay held for later tests.
        Engine.keyboard.pressed.Add((int)Keys.Left);
        try
        {
            Engine.Do(() => Assert.False(Keyboard.main.Check("left", InputState.Idle)));
        }
        finally
        {
            Engine.keyboard.pressed.Clear();
        }
    }

    [Fact]
    public void ANestedLayerHandsBackTheEnclosingLayerAndItsRenderer()
    {
        Engine.Do(() =>
        {
            var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            Layer outer = new Layer("outer", 0, new Camera(0, 0, 320, 200, -1, -1));
            Layer inner = new Layer("inner", 0, new Camera(0, 0, 64, 64, -1, -1), new RenderTex2D(64, 64));
            // Beginning outer then inner and ending inner must make outer current again with its
            // private _renderer as the graphics renderer; ending outer then leaves no current
            // layer and the default renderer.
            typeof(Layer).GetMethod("System_BeginRendering", flags).Invoke(outer, null);
            typeof(Layer).GetMethod("System_BeginRendering", flags).Invoke(inner, null);
            typeof(Layer).GetMethod("System_EndRendering", flags).Invoke(inner, null);
            Assert.Same(outer, Layer.Current);
            Assert.Same(typeof(Layer).GetField("_renderer", flags).GetValue(outer), Graphics.renderer);
            typeof(Layer).GetMethod("System_EndRendering", flags).Invoke(outer, null);
            Assert.Null(Layer.Current);
            Assert.Same(Graphics.defaultRenderer, Graphics.renderer);
        });
    }

    [Fact]
    public void StripsAdvanceTheirParentByTheirOwnSize()
    {
        Engine.Do(() =>
        {
            // No strip is open: the nested form opens nothing.
            Draw.UIStartStrip(true);
            Assert.Null(Draw.uistate);
            Draw.UIStartStrip(new Vec2(10, 10), true);
            Draw.UIStartStrip();
            Draw.UIImage(new Sprite(new Tex2D(8, 8)));
            // The tray runs from x 8 (2 px of padding) to 22, past the image and its gaps.
            Assert.Equal(new Vec2(22, 20), Draw.UIEndStrip(new Sprite("engine/editor/tray", 0, 0)));
            // Ending the nested strip moves the outer strip on by the tray's 14 plus 2: 10 + 14 +
            // 2 = 26.
            Assert.Equal(10 + 14 + 2, Draw.uistate.position.x);
            Draw.UIEndStrip();
            // A button given a width is that wide, whatever its text.
            Draw.uiLocked = false;
            Mouse.position = new Vec2(60, 15);
            // The pointer at (60, 15) lies inside the button at (10, 10), 100 wide and 20 high,
            // far past what the text "a" would span, so the state is Hover.
            Assert.Equal(Draw.UIButtonState.Hover, Draw.UIButton("a", Style.currentStyle.button, Style.currentStyle.buttonPressed, 10, 10, 0, 100, 20));
        });
    }

    [Fact]
    public void ATiledDrawInAStripIsPlacedByTheStripLikeAPlainDraw()
    {
        Engine.Do(() =>
        {
            Renderer renderer = Graphics.defaultRenderer;
            // The batch items sit on the renderer's private platform part, read through reflection
            // so the last two draws can be compared.
            var items = ((Platform_Renderer)typeof(Renderer).GetField("_base", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(renderer)).batchItemList;
            Sprite tile = new Sprite(new Tex2D(8, 8));
            renderer.Begin();
            Draw.UIStartStrip(new Vec2(10, 20), true);
            // The plain draw and the tiled draw, both at zero inside the strip at (10, 20), must
            // land on the same top-left corner at the same depth.
            Draw.Sprite(tile, Vec2.Zero);
            Draw.Repeating(tile, Vec2.Zero, new Vec2(16, 8), Color.White, 0, Vec2.Zero, 0);
            Draw.UIEndStrip();
            Assert.Equal(items[items.Count - 2].vertexTL.Position, items[items.Count - 1].vertexTL.Position);
            Assert.Equal(items[items.Count - 2].depth, items[items.Count - 1].depth);
            renderer.End();
        });
    }

    [Fact]
    public void TalkTypesEachNewDialogueFromItsStartAndClosesWhenItsStackEmpties()
    {
        var progress = typeof(Talk).GetField("_progress", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
        Engine.Do(() => Talk.Show("Hello there"));
        Engine.Frames(150);
        // After 150 frames the progress is at least 11, the length of "Hello there"; showing a
        // second text sets it back to 0.
        Assert.True(Engine.Get(() => (int)progress.GetValue(null)) >= 11);
        Engine.Do(() => Talk.Show("Second"));
        Assert.Equal(0, Engine.Get(() => (int)progress.GetValue(null)));
        // Emptying the private _dialogues stack and running 60 frames must leave no current Talk.
        Engine.Do(() => ((System.Collections.Generic.Stack<Talk>)typeof(Talk).GetField("_dialogues", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Clear());
        Engine.Frames(60);
        Assert.Null(Engine.Get(() => Talk.current));
    }
}
