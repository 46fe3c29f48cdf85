/*
 * xUnit tests in the "engine" collection drive the running engine, and xUnit does not run tests of
 * one collection at the same time. Each test opens an editor with Engine.Open. It reads and
 * changes game state only inside Engine.Do or Engine.Get, moves time on with Engine.Frames, and
 * feeds input with Engine.Press, Engine.Click and the keyboard and mouse fields. Private fields
 * are read and reset by reflection. Tests that need folders create them under the assets directory
 * beside the test binary and delete that whole directory in finally.
 */
using System.Linq;
using Xunit;

[Collection("engine")]
public class LevelEditorTests
{
    /// <summary>
    /// Builds a tile at the given x and y 16, on a 16x16 grid, using the editor's first tileset
    /// sprite.
    /// </summary>
    private static PlacedTile Tile(LevelEditor pEditor, float pX, int pTile)
    {
        return new PlacedTile { position = new Vec2(pX, 16), grid = new Point(16, 16), tile = pTile, texture = pEditor._tilesetSprites[0] };
    }

    [Fact]
    public void UndoAndRedoGoOneFrameAtATimeAndANewActionCutsRedo()
    {
        LevelEditor editor = Engine.Open<LevelEditor>();
        // Both tiles go in within one Do and one frame, so the assertions below expect a single
        // undo to remove both.
        Engine.Do(() => { editor.AddTile(Tile(editor, 0, 1)); editor.AddTile(Tile(editor, 16, 2)); });
        Engine.Frames(1);
        Thing wall = Engine.Get(() => LevelEditor.CreateThing(typeof(Player)));
        Engine.Do(() => editor.AddThing(wall));
        Engine.Frames(1);

        // The first Ctrl+Z undoes only the later frame. The thing goes and both tiles stay. The
        // next Ctrl+Z clears the tiles. Ctrl+Y and Ctrl+Shift+Z each redo one frame's step.
        Engine.Press(Keys.LeftControl, Keys.Z);
        Assert.Equal(2, Engine.Get(() => editor.tiles.Count));
        Assert.DoesNotContain(wall, Engine.Get(() => editor.placedThings.all));
        Engine.Press(Keys.LeftControl, Keys.Z);
        Assert.Empty(Engine.Get(() => editor.tiles));
        Engine.Press(Keys.LeftControl, Keys.Y);
        Assert.Equal(2, Engine.Get(() => editor.tiles.Count));
        Engine.Press(Keys.LeftControl, Keys.LeftShift, Keys.Z);
        Assert.Contains(wall, Engine.Get(() => editor.placedThings.all));

        // Removing a tile after undoing the thing is a new action. The later Ctrl+Y must therefore
        // not bring the thing back, and one of the two tiles is left.
        Engine.Press(Keys.LeftControl, Keys.Z);
        Engine.Do(() => editor.RemoveTiles(new Vec2(0, 16)));
        Engine.Frames(1);
        Engine.Press(Keys.LeftControl, Keys.Y);
        Assert.DoesNotContain(wall, Engine.Get(() => editor.placedThings.all));
        Assert.Single(Engine.Get(() => editor.tiles));
    }

    /// <summary>
    /// Puts the pointer over a world point of the viewport.
    /// </summary>
    private static void PointAt(DuckGame.ZoomingViewport pView, Vec2 pWorld)
    {
        // Turns the world point into a screen point through the viewport's camera, then adds the
        // viewport's offset times 4.
        Engine.Do(() => Mouse.positionScreen = pView.camera.transformWorldVector(pWorld) + pView.viewPosition.toVec2() * 4);
    }

    /// <summary>
    /// Presses the left button at the first point, drags through the others a frame each and
    /// lets go at the last, with the keys held throughout.
    /// </summary>
    private static void Drag(DuckGame.ZoomingViewport pView, Keys[] pKeys, params Vec2[] pPath)
    {
        // Keys go into the pressed set before the button goes down, so every frame of the drag
        // sees them. The path needs at least one point, or pPath[0] throws.
        foreach (Keys k in pKeys)
            Engine.keyboard.pressed.Add((int)k);
        PointAt(pView, pPath[0]);
        Engine.Click(InputState.Pressed);
        // The left button is marked Down after the press, so the frames in between count as a held
        // drag and not as new clicks.
        Engine.mouse.left = InputState.Down;
        foreach (Vec2 p in pPath.Skip(1))
        {
            PointAt(pView, p);
            Engine.Frames(1);
        }
        Engine.Click(InputState.Released);
        Engine.keyboard.pressed.Clear();
        // One more frame lets the release and the cleared keys be handled before the caller checks
        // the result.
        Engine.Frames(1);
    }

    [Fact]
    public void ABoxDragSelectsWhatItCoversAndShiftKeepsOnlyTheEarlierSelection()
    {
        LevelEditor editor = Engine.Open<LevelEditor>();
        LevelViewport view = Engine.Get(() => editor._levelWindow);
        // The camera centre is snapped to the 16 pixel grid, so the tiles at c, c + 32 and c + 64
        // land on cells.
        Vec2 c = Engine.Get(() => Math.Snap(view.camera.center, 16, 16));
        PlacedTile[] tiles = Engine.Get(() => new[] { Tile(editor, c.x, 0), Tile(editor, c.x + 32, 1), Tile(editor, c.x + 64, 2) });
        Engine.Do(() =>
        {
            foreach (PlacedTile t in tiles)
            {
                t.position.y = c.y;
                editor.AddTile(t);
            }
            editor.selectedTool = LevelEditor.SelectionTool;
        });
        Engine.Frames(1);
        Drag(view, new Keys[0], c + new Vec2(-4, -4), c + new Vec2(8, 8));
        // With Shift the box first reaches the third tile, then shrinks back to the second.
        Drag(view, new[] { Keys.LeftShift }, c + new Vec2(28, -4), c + new Vec2(72, 8), c + new Vec2(40, 8));
        // The private _selection list is read by reflection. The expected x positions are c and c
        // + 32. The first comes from the plain drag and the second from the Shift drag's final
        // box. The third tile is left out because the box shrank away from it.
        var selection = (System.Collections.Generic.List<object>)typeof(LevelViewport).GetField("_selection", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(view);
        Assert.Equal(new[] { c.x, c.x + 32 }, Engine.Get(() => selection.Cast<PlacedTile>().Select(t => t.position.x).OrderBy(x => x).ToArray()));
    }

    [Fact]
    public void DraggingOverTheTileSheetSelectsEachCellOnce()
    {
        LevelEditor editor = Engine.Open<LevelEditor>();
        DuckGame.TileViewport sheet = Engine.Get(() => editor._tileWindow);
        // 6x4 cells on the 16 px wide sheet: two columns, a strip of 4 px left over.
        Engine.Do(() => { editor.level.info.tileGridSizes.Add("6x4"); editor._selectedTileGrid = 1; });
        Engine.Frames(1);
        // The last point is repeated, so the pointer rests on the same place for two frames. The
        // expected result is the eight indices 0 to 7 (two columns by four rows), each exactly
        // once.
        Drag(sheet, new Keys[0], new Vec2(1, 1), new Vec2(15, 15), new Vec2(15, 15));
        Assert.Equal(Enumerable.Range(0, 8), Engine.Get(() => sheet._selectedTiles.OrderBy(i => i).ToArray()));
    }

    [Fact]
    public void AFolderOpenedFarDownALongListingShowsItsFirstRow()
    {
        // Makes the folders browse00 to browse39 so that the listing is long enough to scroll.
        string art = System.IO.Path.Combine(System.AppContext.BaseDirectory, "../../assets");
        for (int i = 0; i < 40; i++)
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(art, "browse" + i.ToString("00")));
        var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
        var offset = typeof(Draw).GetField("_fileBrowserScrollOffset", flags);
        var subfolder = typeof(Draw).GetField("_fileBrowserSubfolder", flags);
        try
        {
            LevelEditor editor = Engine.Open<LevelEditor>();
            Engine.Do(() => editor.OpenProject());
            Engine.Frames(1);
            // Scrolled so that browse20 is the third row shown; the browser is 180x160 and centred.
            int row = Engine.Get(() => Assets.GetDirectories(Assets.artPath, true).ToList().FindIndex(d => d.EndsWith("browse20")));
            Engine.Do(() =>
            {
                offset.SetValue(null, row - 2);
                // Points 80 pixels right of the browser's left edge. Vertically it is 13 pixels
                // below the browser's top plus two rows of characterHeight + 1, which is the third
                // row shown.
                Mouse.position = new Vec2(Layer.UI.width / 2 - 80, Layer.UI.height / 2 - 80 + 13 + 2 * (Style.currentStyle.text.font.characterHeight + 1));
            });
            Engine.Click(InputState.Pressed, InputState.Released);
            // Opening the folder must also reset the scroll offset, or the new listing would start
            // part way down.
            Assert.Equal("browse20/", Engine.Get(() => subfolder.GetValue(null)));
            Assert.Equal(0, Engine.Get(() => offset.GetValue(null)));
        }
        finally
        {
            // The static browser fields are reset so that later tests in the collection start from
            // the top of the root folder.
            Engine.Do(() => { subfolder.SetValue(null, ""); offset.SetValue(null, 0); });
            System.IO.Directory.Delete(art, true);
        }
    }

    [Fact]
    public void SavedTilesAreReadBackByTheTileContainer()
    {
        LevelEditor editor = Engine.Open<LevelEditor>();
        Engine.Do(() =>
        {
            editor.AddTile(Tile(editor, 32, 3), "Background");
            editor.AddTile(Tile(editor, 48, 1), "Foreground");
            // Saving without a path returns the level data, which a fresh TileContainer then reads
            // back. The layer names key its tile lists.
            LevelData data = (LevelData)editor.Save(null);
            DuckGame.TileContainer container = new DuckGame.TileContainer();
            container.Deserialize(data);
            PlacedTile back = container.tiles["Background"].Single();
            Assert.Equal(new Vec2(32, 16), back.position);
            Assert.Equal(3, back.tile);
            Assert.Equal("dungeontileset", back.texture.constructionString);
            Assert.Equal(48f, container.tiles["Foreground"].Single().position.x);
        });
    }

    [Fact]
    public void EachShippedLevelOpensInTheEditorWithItsThingsInPlace()
    {
        LevelEditor editor = Engine.Open<LevelEditor>();
        // The Load result and the editor's things are compared as ordered sequences. The editor
        // must therefore keep the file's order as well as each thing's type and position.
        foreach (string level in new[] { "titlescreen.elfworld", "ludummaze.elfworld", "winscreen.elfworld" })
        {
            Engine.Do(() =>
            {
                LevelData data = File.Load<LevelData>(Assets.path + level);
                editor.Load(Assets.path + level);
                Assert.Equal(data.objects.objects.Select(c => (Code.TypeFromString(c.GetProperty<string>("type")), c.GetProperty<float>("x"), c.GetProperty<float>("y"))),
                    editor.placedThings.all.Select(t => (t.GetType(), t.x, t.y)));
            });
        }
    }

    [Fact]
    public void GridSizesParseInEachWrittenFormAndFallBackToZero()
    {
        LevelEditor editor = Engine.Open<LevelEditor>();
        Engine.Do(() =>
        {
            // A single number gives a square grid. "WxH" and space-separated forms give width and
            // height. Empty or non-numeric text gives (0, 0). GridSizeToString writes the "WxH"
            // form back.
            Assert.Equal(new Point(16, 16), editor.ParseGridSize("16"));
            Assert.Equal(new Point(24, 8), editor.ParseGridSize("24x8"));
            Assert.Equal(new Point(32, 32), editor.ParseGridSize("32 32"));
            Assert.Equal(new Point(0, 0), editor.ParseGridSize(""));
            Assert.Equal(new Point(0, 0), editor.ParseGridSize("big"));
            Assert.Equal("24x8", editor.GridSizeToString(editor.ParseGridSize("24x8")));
        });
    }

    [Fact]
    public void AnActionMarksTheLevelUnsavedAndSavingClearsIt()
    {
        LevelEditor editor = Engine.Open<LevelEditor>();
        Assert.False(Engine.Get(() => editor.unsaved));
        Engine.Do(() => editor.AddTile(Tile(editor, 0, 0)));
        Assert.True(Engine.Get(() => editor.unsaved));
        string name = "unsaved_test.elfworld";
        Engine.Do(() => editor.SaveProject(name));
        // Two frames pass after SaveProject before the unsaved flag is checked.
        Engine.Frames(2);
        Assert.False(Engine.Get(() => editor.unsaved));
        // Undoing, or redoing, a step after a save changes the level again.
        Engine.Press(Keys.LeftControl, Keys.Z);
        Assert.True(Engine.Get(() => editor.unsaved));
        Engine.Do(() => editor.SaveProject(name));
        Engine.Frames(2);
        Engine.Press(Keys.LeftControl, Keys.Y);
        Assert.True(Engine.Get(() => editor.unsaved));
        // Closing with unsaved changes is refused (the editor asks first); the game goes on.
        Engine.Do(() => editor.AddTile(Tile(editor, 16, 0)));
        // Asks the platform to close. After two frames the request must be withdrawn and the
        // editor still current.
        Engine.Do(() => Platform_Engine.closing = true);
        Engine.Frames(2);
        Assert.False(Engine.Get(() => Platform_Engine.closing));
        Assert.Same(editor, Engine.Get(() => Level.current));
        // The file written by the saves above is read back and checked for its tiles property,
        // then deleted.
        LevelData saved = Engine.Get(() => File.Load<LevelData>(Assets.path + name));
        Engine.Do(() => File.Delete(Assets.path + name));
        Assert.NotNull(saved.GetProperty("tiles", false));
    }
}

[Collection("engine")]
public class TestPlayTests
{
    [Fact]
    public void TestPlayRunsTheEditorsLevelAndF5GoesBackToTheEditor()
    {
        LevelEditor editor = Engine.Open<LevelEditor>();
        Engine.Do(() =>
        {
            editor.AddThing(LevelEditor.CreateThing(typeof(Player)));
            // What the editor's test button does.
            LevelEditor.current = editor;
            // Setting LevelEditor.current before loading the saved copy is what lets F5 find its
            // way back to this editor.
            Level.Load(editor.Save("backups/unsaved level.elfworld", true) as LevelData, Level.defaultLevelType);
        });
        Engine.Frames(2);
        Assert.Contains(Engine.Get(() => Level.current.all), t => t is Player);
        Assert.IsNotType<LevelEditor>(Engine.Get(() => Level.current));
        Engine.Press(Keys.F5);
        Assert.Same(editor, Engine.Get(() => Level.current));
    }
}

[Collection("engine")]
public class PixelAndPaneEditorTests
{
    [Fact]
    public void ThePaletteKeepsItsRgbHsvAndHslListsInStep()
    {
        PixelEditor editor = Engine.Open<PixelEditor>();
        Engine.Do(() =>
        {
            var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            var rgb = (System.Collections.Generic.List<Color>)typeof(PixelEditor).GetField("_paletteColorsRGB", flags).GetValue(editor);
            var hsv = (System.Collections.Generic.List<HSVColor>)typeof(PixelEditor).GetField("_paletteColorsHSV", flags).GetValue(editor);
            var hsl = (System.Collections.Generic.List<HSLColor>)typeof(PixelEditor).GetField("_paletteColorsHSL", flags).GetValue(editor);
            Assert.Equal(32, rgb.Count);
            for (int i = 0; i < 32; i++)
            {
                // Exact equality is required, so both conversions must round-trip each of the 32
                // palette colours with no rounding drift.
                Assert.Equal(rgb[i], hsv[i].ToRGB());
                Assert.Equal(rgb[i], hsl[i].ToRGB());
            }
            // The first entry's hue is compared to 3 decimal places.
            Assert.Equal(240, hsv[0].hue, 3);
        });
    }

    [Fact]
    public void SplitsStopAtTheirNeighboursAndGivePaneRectangles()
    {
        LevelEditorNew editor = Engine.Open<LevelEditorNew>();
        Engine.Do(() =>
        {
            // A vertical split at x 160 gives a left pane 160 wide and a right pane 159 wide, both
            // 199 high.
            editor.DivideVertical(new Point(160, 100));
            Assert.Equal(new Rectangle(0, 0, 160, 199), editor.GetPane(new Point(50, 50)));
            Assert.Equal(new Rectangle(160, 0, 159, 199), editor.GetPane(new Point(200, 50)));
            // The horizontal split at y 60 stays inside the left pane and stops at the divider at
            // x 160, so the right pane is unchanged. A point outside every pane gives a rectangle
            // of width 0.
            editor.DivideHorizontal(new Point(80, 60));
            Assert.Equal(new Rectangle(0, 0, 160, 60), editor.GetPane(new Point(50, 30)));
            Assert.Equal(new Rectangle(0, 60, 160, 139), editor.GetPane(new Point(50, 100)));
            Assert.Equal(new Rectangle(160, 0, 159, 199), editor.GetPane(new Point(200, 30)));
            Assert.Equal(0, editor.GetPane(new Point(-5, 30)).width);
            var rectangles = (System.Collections.Generic.HashSet<Rectangle>)typeof(LevelEditorNew)
                .GetField("_rectangles", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(editor);
            Assert.Equal(3, rectangles.Count);
        });
    }
}

[Collection("engine")]
public class FilePaneTests
{
    /// <summary>
    /// Where the confirmation dialogue draws its first option in a pane, with the layout it works
    /// out in the layer the pane draws on.
    /// </summary>
    private static Vec2 FirstOption(string pCaption, string pText, params string[] pOptions)
    {
        // Repeats the dialogue's layout. Each option takes its caption width plus 12. The box is
        // at least as wide as the caption and at least 100. The text is wrapped to that width to
        // measure its height, and maxWidth goes back to 0 so that other text is not wrapped. The
        // returned point is the left of the options row near the box's bottom.
        return Engine.Get(() =>
        {
            Font caption = Style.currentStyle.textCaption.font;
            Font text = Style.currentStyle.text.font;
            float width = pOptions.Sum(o => caption.GetWidth(o) + 12);
            float w = Math.Max(Math.Max(width, caption.GetWidth(pCaption)), 100);
            text.maxWidth = (int)w;
            float h = text.GetHeight(pText) + text.characterHeight * 2 + 18;
            text.maxWidth = 0;
            return new Vec2(Layer.Background.width / 2 - width / 2, Layer.Background.height / 2 + h / 2 - text.characterHeight - 6);
        });
    }

    [Fact]
    public void DeletingAFolderNodeAsksAndOkRemovesItWithWhatItHolds()
    {
        string assets = System.IO.Path.Combine(System.AppContext.BaseDirectory, "../../assets");
        string folder = System.IO.Path.Combine(assets, "afolder");
        System.IO.Directory.CreateDirectory(folder);
        System.IO.File.WriteAllText(System.IO.Path.Combine(folder, "inside.txt"), "x");
        try
        {
            LevelEditorNew editor = Engine.Open<LevelEditorNew>();
            Engine.Press(Keys.P);
            // The folder is the first node, in the pane's top-left cell.
            Engine.Do(() => Mouse.position = new Vec2(10, 10));
            // The first frame has the button up, so the click that follows is seen as a fresh
            // press on the folder node.
            Engine.Click(InputState.None, InputState.Pressed, InputState.Released);
            string question = "Are you sure you want to delete afolder?";
            // The dialogue is answered with CANCEL first, so the folder must survive, and then
            // with OK, which removes it.
            foreach (bool ok in new[] { false, true })
            {
                Engine.Press(Keys.Delete);
                Vec2 option = FirstOption("Delete File", question, "OK", "CANCEL");
                // OK is hit 3 pixels in. CANCEL starts after OK's width plus its 12 pixel share,
                // so OK's width + 15 is also 3 pixels inside it.
                Engine.Do(() => Mouse.position = option + new Vec2(ok ? 3 : Style.currentStyle.textCaption.font.GetWidth("OK") + 15, 3));
                Engine.Click(InputState.Pressed, InputState.Released);
                Assert.Equal(!ok, System.IO.Directory.Exists(folder));
            }
            Engine.Frames(1);
            // After a frame, the single pane's private file list is checked, so the deleted folder
            // must also be gone from the nodes shown.
            var pane = ((System.Collections.Generic.List<Pane>)typeof(LevelEditorNew).GetField("_panes", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(editor)).Single();
            var nodes = (System.Collections.Generic.List<FileNode>)pane.GetType().GetField("_files", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(pane);
            Assert.DoesNotContain(nodes, n => n.name == "afolder");
        }
        finally
        {
            System.IO.Directory.Delete(assets, true);
        }
    }
}

[Collection("engine")]
public class WindowTests
{
    [Fact]
    public void F4TogglesABorderlessDesktopSizedWindow()
    {
        // F4 must size the back buffer to the monitor and remove the border. A second F4 must
        // restore the windowed width and the border.
        Engine.Frames(1);
        Microsoft.Xna.Framework.Game game = (Microsoft.Xna.Framework.Game)WindowsMain.main.platformObject;
        int windowed = Engine.Get(() => Platform_GraphicsXNA.device.PresentationParameters.BackBufferWidth);
        Engine.Press(Keys.F4);
        Engine.Frames(2);
        Assert.Equal(Engine.Get(() => Graphics.monitorResolution.x), Engine.Get(() => Platform_GraphicsXNA.device.PresentationParameters.BackBufferWidth));
        Assert.True(Engine.Get(() => game.Window.IsBorderless));
        // The game's 256x176 picture keeps its shape on the desktop, between bars.
        var quad = (Microsoft.Xna.Framework.Graphics.VertexPositionColorTexture[])typeof(Platform_GraphicsXNA)
            .GetField("_screenRenderVertexBuffer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
        Point monitor = Engine.Get(() => Graphics.monitorResolution);
        Assert.Equal(176f / 256f, (quad[3].Position.Y - quad[0].Position.Y) / (quad[3].Position.X - quad[0].Position.X), 2);
        // Vertices 0 and 3 are opposite corners. If the picture is centred, each pair of opposite
        // coordinates adds up to the monitor's size. For example, bars of b on a width W give b +
        // (W - b) = W.
        Assert.Equal(monitor.x + monitor.y, (int)(quad[0].Position.X + quad[0].Position.Y + quad[3].Position.X + quad[3].Position.Y));
        Engine.Press(Keys.F4);
        Engine.Frames(2);
        Assert.Equal(windowed, Engine.Get(() => Platform_GraphicsXNA.device.PresentationParameters.BackBufferWidth));
        Assert.False(Engine.Get(() => game.Window.IsBorderless));
    }
}
