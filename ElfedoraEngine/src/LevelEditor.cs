/*
 * Runs a tile-and-object level editor on top of EditorBase. Placed objects live in a Level marked
 * as an editor list, and tiles live per layer in a TileContainer. Save flattens the grid info,
 * each serialized object and a "tiles" blob into a LevelData, and Load rebuilds both stores from
 * one. Initialize creates three viewports and uses reflection to fill the object palette. Each
 * frame Update runs the placed objects' editor logic, and RenderLayer draws the immediate-mode UI
 * on the UI layer. The tile and object add/remove methods record inverse EditorActions in
 * currentActionList before changing the stores.
 */
using DuckGame;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

public class LevelEditor : EditorBase
{
    /// <summary>
    /// Every object placed in the level; Load and ClearProject empty it, and Save and Update walk
    /// its all list.
    /// </summary>
    private Level _placedThings = new Level();
    /// <summary>
    /// Palette of sample instances keyed by each type's editorGroup value; Initialize keeps each
    /// list ordered by preview width plus height, largest first.
    /// </summary>
    public Dictionary<string, List<Thing>> _objectTypes = new Dictionary<string, List<Thing>>();
    public LevelViewport _levelWindow;
    public TileViewport _tileWindow;
    public ObjectViewport _objectWindow;
    /// <summary>
    /// Index into _tilesetStrings. The last entry is the "add tileset" slot, and -1 means nothing
    /// is selected, which is what a cancelled file browser sets.
    /// </summary>
    public int _selectedTileset = -1;
    /// <summary>
    /// Index into _layers that chooses the layer that tiles and the layer-less AddTile/RemoveTile
    /// act on; Load and ClearProject reset it to 1.
    /// </summary>
    public int _selectedLayer = 1;
    private LevelData _saveData;
    private Font _editorFont = new Font("engine/editor/editorFont_6");
    public TileContainer _tileContainer = new TileContainer();
    public List<string> _groups = new List<string>();
    /// <summary>
    /// Text kept in the add-grid-size dialog between frames; it goes back to "16" when the dialog
    /// is cleared or the input fails to parse.
    /// </summary>
    public string _addingGridSize = "16";
    public int _selectedTileGrid;
    public int _selectedTab;
    public int _selectedGroup;
    /// <summary>
    /// Index into the Pencil/Selection tool dropdown, which matches the PencilTool and
    /// SelectionTool values.
    /// </summary>
    public int selectedTool;

    /// <summary>
    /// Assigned to the running editor just before a test play loads the level.
    /// </summary>
    public static LevelEditor current;
    public static Color GridGray = new Color(80, 80, 80);
    public static Color Text = new Color(0x575757);
    public static int PencilTool = 0;
    public static int SelectionTool = 1;
    public bool _editorEye;
    public bool _editorEyeTiles;

    public override string fileExtension
    {
        get { return "elfworld"; }
    }

    /// <summary>
    /// Objects are serialized one after another into data.objects. The tile blob then holds, in
    /// this order: the tileset count, each tileset's construction string, the layer count, and for
    /// each layer its name, its tile count and every tile.
    /// </summary>
    public override DataChunk Save(string pSaveName, bool pBackup = false)
    {
        LevelData data = new LevelData();
        data.info.gridSize = level.info.gridSize;
        data.info.levelSize = level.info.levelSize;
        data.info.tileGridSizes = level.info.tileGridSizes;
        foreach (Thing t in _placedThings.all)
        {
            data.objects.Add(t.System_Do_Serialize());
        }

        Data tileData = new Data(false);
        List<Sprite> tilesets = new List<Sprite>();
        foreach (KeyValuePair<string, List<PlacedTile>> pair in _tiles)
        {
            foreach (PlacedTile t in pair.Value)
            {
                if (!tilesets.Contains(t.texture))
                {
                    tilesets.Add(t.texture);
                }
            }
        }
        // The trailing sprite is the add slot and is not written; with two real tilesets plus the
        // slot, the count written is 2 and the loop runs for i = 0 and 1.
        tileData.Write(_tileContainer.tilesetSprites.Count - 1); // last one is add
        for (int i = 0; i < _tileContainer.tilesetSprites.Count - 1; i++)
        {
            Sprite s = _tileContainer.tilesetSprites[i];
            tileData.Write(s.constructionString);
        }
        // Layer names are written with their tile lists so that tiles keep their layer through a
        // round trip.
        tileData.Write(_tiles.Count);
        foreach (KeyValuePair<string, List<PlacedTile>> pair in _tiles)
        {
            tileData.Write(pair.Key);
            tileData.Write(pair.Value.Count);
            foreach (PlacedTile t in pair.Value)
            {
                t.Serialize(tileData, this);
            }
        }
        data.AddProperty("tiles", tileData);
        return data;
    }

    public override void Load(string pPath)
    {
        Load(File.Load<LevelData>(pPath));
    }

    /// <summary>
    /// Rebuilds the objects first and drops chunks that LoadThing turns into null. It then restores
    /// the tiles and the level info, and clears the tile selection so that no tile index from the
    /// previous level stays active.
    /// </summary>
    public override void Load(DataChunk pData)
    {
        LevelData data = (LevelData)pData;
        _placedThings.Clear();
        foreach (DataChunk d in data.objects.objects)
        {
            Thing t = LoadThing(d);
            if (t != null)
            {
                _placedThings.Add(t);
            }
        }
        _tileContainer.Deserialize(data);
        level.info.gridSize = data.info.gridSize;
        level.info.levelSize = data.info.levelSize;
        level.info.tileGridSizes = data.info.tileGridSizes;
        _tileWindow._selectedTiles.Clear();
        _selectedLayer = 1;
        // Tileset 0 is chosen because -1 would mean no tileset and the last index would open the
        // add-tileset browser.
        _selectedTileset = 0;
    }

    /// <summary>
    /// Creates a Thing from a saved chunk and adds it to a fresh Level that is not kept, so the
    /// returned thing has already been through a Level.Add call.
    /// </summary>
    public static Thing LoadThing(DataChunk pChunk)
    {
        Thing result = Thing.Load(pChunk);
        Level l = new Level();
        l.Add(result);
        return result;
    }

    /// <summary>
    /// Same pattern as LoadThing for a new instance of a type; the "as" cast gives null if the
    /// created object is not a Thing.
    /// </summary>
    public static Thing CreateThing(Type pType)
    {
        Thing t = Code.CreateObject(pType) as Thing;
        Level l = new Level();
        l.Add(t);
        return t;
    }

    public Dictionary<string, List<PlacedTile>> allTiles
    {
        get { return _tiles; }
    }

    /// <summary>
    /// Tile list of the layer named at _selectedLayer; it assumes Initialize or Load has given that
    /// layer a list.
    /// </summary>
    public List<PlacedTile> tiles
    {
        get { return _tiles[_layers[_selectedLayer]]; }
    }

    /// <summary>
    /// With no layer given, the selected one is used. The action is recorded with AddTile as redo
    /// and RemoveTile as undo before the list is changed.
    /// </summary>
    public void AddTile(PlacedTile pTile, string pLayer = null)
    {
        if (pLayer == null)
        {
            pLayer = _layers[_selectedLayer];
        }
        currentActionList.Add(new EditorAction<PlacedTile, string>(AddTile, RemoveTile, pTile, pLayer));
        _tiles[pLayer].Add(pTile);
    }

    /// <summary>
    /// Mirror of AddTile: the recorded action re-removes on redo and re-adds on undo.
    /// </summary>
    public void RemoveTile(PlacedTile pTile, string pLayer = null)
    {
        if (pLayer == null)
        {
            pLayer = _layers[_selectedLayer];
        }
        currentActionList.Add(new EditorAction<PlacedTile, string>(RemoveTile, AddTile, pTile, pLayer));
        _tiles[pLayer].Remove(pTile);
    }

    /// <summary>
    /// Deletes every tile on the layer whose position is within 0.1 of pPosition, and each removal
    /// records its own undo action. The matches are collected first because RemoveTile changes the
    /// list, and changing a List during its foreach throws an InvalidOperationException.
    /// </summary>
    public void RemoveTiles(Vec2 pPosition, string pLayer = null)
    {
        if (pLayer == null)
        {
            pLayer = _layers[_selectedLayer];
        }

        List<PlacedTile> tilesToRemove = new List<PlacedTile>();
        foreach (PlacedTile t in _tiles[pLayer])
        {
            if ((t.position - pPosition).length < 0.1f)
            {
                tilesToRemove.Add(t);
            }
        }

        foreach (PlacedTile t in tilesToRemove)
        {
            RemoveTile(t, pLayer);
        }
    }

    public Level placedThings
    {
        get { return _placedThings; }
    }

    /// <summary>
    /// Records the action before adding, so undo runs RemoveThing on the same instance.
    /// </summary>
    public void AddThing(Thing pThing)
    {
        currentActionList.Add(new EditorAction<Thing>(AddThing, RemoveThing, pThing));
        _placedThings.Add(pThing);
    }

    public void RemoveThing(Thing pThing)
    {
        currentActionList.Add(new EditorAction<Thing>(RemoveThing, AddThing, pThing));
        _placedThings.Remove(pThing);
    }

    /// <summary>
    /// Empties each layer's list but keeps the layer keys, so tiles and AddTile still find a list
    /// afterwards. No undo actions are recorded, and the tileset and grid selections are left as
    /// they are.
    /// </summary>
    public override void ClearProject()
    {
        foreach (KeyValuePair<string, List<PlacedTile>> pair in _tiles)
        {
            pair.Value.Clear();
        }
        _placedThings.Clear();
        _selectedLayer = 1;
    }

    protected override Resolution resolution
    {
        // A 320x200 virtual screen at 4x scale, the same size as the UI camera set at the end of
        // Initialize.
        get { return new Resolution(new Point(320, 200), 4f, true); }
    }

    public Sprite tileset
    {
        get { return _tileWindow.tileset; }
    }

    public int selectedTile
    {
        get { return _tileWindow.selectedTile; }
        set { _tileWindow.selectedTile = value; }
    }

    public int selectedTileX
    {
        get { return _tileWindow.selectedTileX; }
    }

    public int selectedTileY
    {
        get { return _tileWindow.selectedTileY; }
    }

    public Thing selectedPlacementThing
    {
        get { return _objectWindow.selectedPlacementThing; }
    }

    public Thing selectedThing
    {
        get { return _levelWindow.selectedThing; }
    }

    public LevelData level
    {
        // The cast gives null if projectData holds something other than LevelData.
        get { return projectData as LevelData; }
    }

    /// <summary>
    /// Starts a new LevelData with a 16x16 grid and an 8x8 level size. The tile and object windows
    /// share one screen rectangle, and RenderLayer makes only one of them visible per frame.
    /// </summary>
    public override void Initialize()
    {
        _placedThings.levelIsEditorList = true;
        projectData = new LevelData();
        (projectData as LevelData).info.gridSize = new Point(16, 16);
        (projectData as LevelData).info.levelSize = new Point(8, 8);
        _levelWindow = new LevelViewport(this, "LEVEL WINDOW", new Point(108, 12), new Point(836, 696));
        Layer.Add(_levelWindow);
        _tileWindow = new TileViewport(this, "TILE WINDOW", new Point(3, 47), new Point(396, 556));
        Layer.Add(_tileWindow);
        _objectWindow = new ObjectViewport(this, "OBJECT WINDOW", new Point(3, 47), new Point(396, 556));
        Layer.Add(_objectWindow);

        // Every layer needs a list before tiles, AddTile or Save index _tiles by name.
        foreach (string s in _layers)
        {
            _tiles[s] = new List<PlacedTile>();
        }

        backgroundColor = new Color(130, 130, 130);

        // Only Thing subclasses that expose an editorGroup member reach the palette. One instance
        // of each is created so that its group string and preview can be read.
        foreach (Type t in Code.GetSubclasses(typeof(Thing)))
        {
            ClassMember member = Code.GetMember(t, "editorGroup");
            if (member != null)
            {
                Thing thing = LevelEditor.CreateThing(t);
                string group = member.GetValue(thing) as string;
                List<Thing> things = null;
                if (!_objectTypes.TryGetValue(group, out things))
                {
                    things = new List<Thing>();
                    _objectTypes[group] = things;
                }
                // Insertion by perimeter, largest first. For example, with previews of 32x32 (64)
                // and 16x16 (32) already listed, a 24x16 (40) is inserted at index 1; a tie goes
                // after the existing entries.
                Tex2D preview = thing.GetPreview();
                int perimeter = preview.w + preview.h;

                bool inserted = false;
                int i = 0;
                foreach (Thing thing2 in things)
                {
                    Tex2D preview2 = thing2.GetPreview();
                    if (perimeter > preview2.w + preview2.h)
                    {
                        things.Insert(i, thing);
                        inserted = true;
                        break;
                    }
                    i++;
                }

                if (!inserted)
                {
                    things.Add(thing);
                }
                if (!_groups.Contains(group))
                {
                    _groups.Add(group);
                }
            }
        }

        // A placeholder entry so that the group dropdown has at least one item when no type
        // declares editorGroup.
        if (_groups.Count == 0)
        {
            _groups.Add("No Objects");
        }

        // Matches the 320x200 resolution so that UI coordinates are virtual pixels.
        Layer.UI.camera = new Camera(0f, 0f, 320f, 200f, -1f, -1f);
    }

    public override void Update()
    {
        // State is refreshed before the loop so that the iteration sees the current set of placed
        // things.
        _placedThings.System_RefreshState();
        foreach (Thing t in _placedThings.all)
        {
            t.EditorUpdate();
        }
    }

    public List<string> tileGridSizeOptions
    {
        get
        {
            List<string> ret = new List<string>(level.info.tileGridSizes);
            ret.Insert(0, "Level");
            ret.Add("@ADD");
            return ret;
        }
    }

    public List<string> _tilesetStrings
    {
        get { return _tileContainer.tilesetStrings; }
    }

    public List<Sprite> _tilesetSprites
    {
        get { return _tileContainer.tilesetSprites; }
    }

    public List<string> _layers
    {
        get { return _tileContainer.layers; }
    }

    /// <summary>
    /// Layer name to tile list, read from the tile container.
    /// </summary>
    Dictionary<string, List<PlacedTile>> _tiles
    {
        get { return _tileContainer.tiles; }
    }

    /// <summary>
    /// Selects the palette's own sample whose runtime type exactly equals pThing's, not pThing
    /// itself, and switches to its group. If no type matches, nothing changes.
    /// </summary>
    public void SelectPlacementThing(Thing pThing)
    {
        foreach (KeyValuePair<string, List<Thing>> pair in _objectTypes)
        {
            foreach (Thing t in pair.Value)
            {
                if (t.GetType() == pThing.GetType())
                {
                    _objectWindow.selectedPlacementThing = t;
                    _selectedGroup = _groups.IndexOf(pair.Key);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// For example, (24, 8) becomes "24x8", a form ParseGridSize reads back.
    /// </summary>
    public string GridSizeToString(Point p)
    {
        return p.x.ToString() + "x" + p.y.ToString();
    }

    /// <summary>
    /// Tries an 'x' split first, then a single-space split, and otherwise reads one number for both
    /// axes. For example, "24x8" gives (24,8), "32 32" gives (32,32) and "16" gives (16,16). Any
    /// parse failure, such as "32  32" (three parts, then a whole-string parse), ends in the catch
    /// and returns (0,0), which RenderLayer treats as a rejection.
    /// </summary>
    public Point ParseGridSize(string s)
    {
        try
        {
            string[] split = s.Split('x');
            if (split.Count() != 2)
            {
                split = s.Split(' ');
            }
            if (split.Count() == 2)
            {
                int x = Convert.ToInt32(split[0].Trim());
                int y = Convert.ToInt32(split[1].Trim());
                return new Point(x, y);
            }
            else
            {
                int n = Convert.ToInt32(s.Trim());
                return new Point(n, n);
            }
        }
        catch (Exception)
        {
            return new Point(0, 0);
        }
    }

    public Point tileGridSize
    {
        get
        {
            if (_selectedTileGrid == 0 || _selectedTileGrid == tileGridSizeOptions.Count - 1)
            {
                return level.info.gridSize;
            }
            return ParseGridSize(tileGridSizeOptions[_selectedTileGrid]);
        }
    }

    /// <summary>
    /// Draws only for the UI layer. Each Draw.UI call draws its widget and returns the widget's
    /// current value that frame, so the fields are written back every frame.
    /// </summary>
    public override void RenderLayer(Layer pLayer)
    {
        // The level view position anchors the selection preview box and the tool dropdown.
        Vec2 offset = new Vec2(_levelWindow.viewPosition.x, _levelWindow.viewPosition.y);

        if (pLayer == Layer.UI)
        {
            Draw.UIBox("engine/editor/genericTrayTabBottom", new Vec2(1f, 19f), new Vec2(103f, 187f), true);
            
            Vec2 tabPos = new Vec2(2f, 187f);
            _selectedTab = Draw.UITabs(
                "engine/leveleditor/bottomTab:(51, 12)",
                new List<string>() { "Tiles", "Objects" },
                _selectedTab,
                tabPos);

            // level window
            Vec2 lt = new Vec2(106f, 1f);
            Vec2 rb = new Vec2(318f, 187f);
            Draw.UIBox("engine/editor/genericTitleTray", lt, rb, true);
            // The title is "Unsaved Level" when there is no save name, with "*" appended while
            // there are unsaved changes.
            string saveFile = "Unsaved Level";
            if (_currentSaveName != "")
            {
                saveFile = _currentSaveName;
            }
            if (unsaved)
            {
                saveFile += "*";
            }
            Style.currentStyle.textCaption.font.scale = new Vec2(1, 1);
            // Centres the title over the box. For example, a box 212 wide and text 60 wide gives
            // an x of 106 + 106 - 30 = 182.
            Style.currentStyle.textCaption.font.Render(saveFile, lt + new Vec2((rb.x - lt.x) / 2 - Style.currentStyle.textCaption.font.GetWidth(saveFile) / 2, 2), Style.currentStyle.text.color);
            _editorFont.scale = new Vec2(0.5f, 0.5f);

            _levelWindow.RenderTargetToScreen();

            Vec2 s = new Vec2(180, 165);
            Style.currentStyle.textCaption.font.scale = new Vec2(0.5f, 0.5f);

            // Both windows are hidden first, and then the active tab shows only its own window.
            _tileWindow.visible = false;
            _objectWindow.visible = false;

            if (_selectedTab == 0)
            {
                _tileWindow.visible = true;

                // Choosing the last tileset entry opens the PNG browser. "@CANCEL" deselects, a
                // non-null path adds a tileset, and null changes nothing this frame.
                if (_selectedTileset == _tilesetStrings.Count - 1)
                {
                    string added = Draw.UIFileBrowser("Load Tileset", Assets.path, "*.png", false, new Vec2(pLayer.width / 2f - s.x / 2f, pLayer.height / 2f - s.y / 2f), s, 100);
                    if (added == "@CANCEL")
                    {
                        _selectedTileset = -1;
                    }
                    else if (added != null)
                    {
                        added = added.Replace(".png", "");
                        // Inserting before the last item keeps the add slot at the end. For
                        // example, ["a", "+"] becomes ["a", "new", "+"], and Count - 2 = 1 selects
                        // "new".
                        _tilesetStrings.Insert(_tilesetStrings.Count - 1, added);
                        _tilesetSprites.Insert(_tilesetSprites.Count - 1, (Sprite)added);
                        _selectedTileset = _tilesetStrings.Count - 2;
                        _tileWindow.camera.position = new Vec2(0, 0);
                    }
                }

                Draw.UIBox("engine/editor/innerBorder", new Vec2(3f, 21f), new Vec2(101f, 45f), true);

                Style.currentStyle.textCaption.font.scale = new Vec2(0.5f, 0.5f);
                Style.currentStyle.textCaption.font.Render("Layer", new Vec2(6, 25), Text, 1);

                int lastSelectedLayer = _selectedLayer;
                _selectedLayer = Draw.UIDropdown(_layers, _selectedLayer, new Vec2(24f, 23f), new Vec2(64f, 5f), 2, null, true);

                // Changing layer turns the eye toggle off.
                if (lastSelectedLayer != _selectedLayer)
                {
                    _editorEye = false;
                }

                _editorEye = Draw.UICheckBox("engine/editor/eye:(8, 6)", _editorEye, new Vec2(91f, 23f));

                Style.currentStyle.textCaption.font.scale = new Vec2(0.5f, 0.5f);
                Style.currentStyle.textCaption.font.Render("Tiles", new Vec2(6, 32), Text, 1);

                int lastSelectedTileset = _selectedTileset;
                _selectedTileset = Draw.UIDropdown(_tilesetStrings, _selectedTileset, new Vec2(24f, 30f), new Vec2(64f, 5f), 2, null, true);

                // Changing tileset clears the tile selection and resets the tile window's scroll,
                // because they refer to the old sheet.
                if (lastSelectedTileset != _selectedTileset)
                {
                    _tileWindow._selectedTiles.Clear();
                    _tileWindow.camera.position = new Vec2(0, 0);
                    _editorEyeTiles = false;
                }

                _selectedTileGrid = Draw.UIDropdown(tileGridSizeOptions, _selectedTileGrid, new Vec2(24f, 37f), new Vec2(64f, 5f), 2, null, true);

                // Choosing "@ADD" opens the dialog, and null means it is still open. An empty
                // string cancels back to "Level". For a valid size, the new "WxH" is stored and
                // selected: ["Level", "@ADD"] plus "24x8" becomes ["Level", "24x8", "@ADD"] with
                // index 1.
                if (_selectedTileGrid == tileGridSizeOptions.Count - 1)
                {
                    _addingGridSize = Draw.UIGridSizeDialogue("Add Grid Size", "You can format it like '16', '24x8' or '32 32'.", _addingGridSize);
                    if (_addingGridSize != null)
                    {
                        if (_addingGridSize == "")
                        {
                            _addingGridSize = "16";
                            _selectedTileGrid = 0;
                        }
                        else
                        {
                            Point gridSize = ParseGridSize(_addingGridSize.Trim());
                            // Parse failures give (0,0), so a zero on either axis, as in "0x5", is
                            // rejected and the selection returns to "Level".
                            if (gridSize.x != 0 && gridSize.y != 0)
                            {
                                level.info.tileGridSizes.Add(GridSizeToString(gridSize));
                                _selectedTileGrid = tileGridSizeOptions.Count - 2;
                            }
                            else
                            {
                                _addingGridSize = "16";
                                _selectedTileGrid = 0;
                            }
                        }
                    }
                }

                _tileWindow.RenderTargetToScreen();

                Vec2 pos = offset + new Vec2(2, 2);
                // The preview box is the level grid size plus a 3-pixel border, drawn at the top
                // left of the level view.
                Draw.UIBox("engine/editor/innerBorder", pos, pos + new Vec2(level.info.gridSize.x + 3, level.info.gridSize.y + 3), true);
                int tileX = selectedTileX;
                int tileY = selectedTileY;
                // The source rectangle uses the selected tile grid size, as the tile window does;
                // for example tile (2,1) on a 16 grid starts at (32,16).
                Draw.Tex2D(_tileWindow.tileset.texture, pos + new Vec2(2, 2),
                    new Rectangle(tileX * tileGridSize.x, tileY * tileGridSize.y, tileGridSize.x, tileGridSize.y),
                    Color.White);
            }
            else if (_selectedTab == 1)
            {
                _objectWindow.visible = true;

                // The selected object's panel draws a type-name tag above its preview, and under
                // it one row for each editor variable.
                if (selectedThing != null)
                {
                    Vec2 pos = offset + new Vec2(2, 2);
                    Draw.UIBox("engine/editor/innerBorder", pos, pos + new Vec2(selectedThing.GetPreview().w + 3, selectedThing.GetPreview().h + 3), true);
                    string name2 = selectedThing.GetType().Name;
                    Vec2 p = pos + new Vec2(0f, -5f);
                    Style.currentStyle.text.font.scale = new Vec2(0.5f, 0.5f);
                    Draw.UIBox("engine/editor/nameBorder", p, p + new Vec2(Style.currentStyle.text.font.GetWidth(name2) + 4f, 5f), false, 2);
                    Style.currentStyle.text.font.Render(name2, p + new Vec2(2.5f, 2f), Style.currentStyle.text.color, 2);
                    Draw.Tex2D(selectedThing.GetPreview(), pos + new Vec2(2, 2), 0);

                    // config grid
                    List<ClassMember> variables = selectedThing.GetEditorVariables();
                    if (variables.Count > 0)
                    {
                        Vec2 cPos = pos + new Vec2(0, selectedThing.GetPreview().h + 5);
                        float c_x = 74;
                        // The box is 8 pixels tall for each variable less one; each row below
                        // moves down by 7.
                        Draw.UIBox("engine/editor/innerBorder", cPos, cPos + new Vec2(c_x, variables.Count * 8 - 1), true);
                        cPos.y += 1;
                        foreach (ClassMember member in variables)
                        {
                            Type memberType = member.type;
                            Style.currentStyle.text.font.scale = new Vec2(0.5f, 0.5f);
                            bool drawName = true;

                            // int, float and string fields get text boxes, a bool gets a checkbox
                            // at the right edge, and an enum gets a dropdown. A variable of any
                            // other type gets only its name label and no editor.
                            if (memberType == typeof(int))
                            {
                                member.SetValue(selectedThing, Draw.UITextBox<int>((int)member.GetValue(selectedThing), cPos + new Vec2(2, 1), new Vec2(c_x - 4, 5), 0, 0, true));
                            }
                            else if (memberType == typeof(float))
                            {
                                member.SetValue(selectedThing, Draw.UITextBox<float>((float)member.GetValue(selectedThing), cPos + new Vec2(2, 1), new Vec2(c_x - 4, 5), 0, 0, true));
                            }
                            else if (memberType == typeof(string))
                            {
                                member.SetValue(selectedThing, Draw.UITextBox<string>((string)member.GetValue(selectedThing), cPos + new Vec2(2, 1), new Vec2(c_x - 4, 5), 0, 0, true));
                            }
                            else if (memberType == typeof(bool))
                            {
                                member.SetValue(selectedThing, Draw.UICheckBox((bool)member.GetValue(selectedThing), cPos + new Vec2(c_x - 8, 1), navigable: true));
                                drawName = false;
                            }
                            else if (memberType.IsEnum)
                            {
                                List<string> names = new List<string>();
                                foreach (object o in Enum.GetValues(memberType))
                                {
                                    names.Add(o.ToString());
                                }
                                string value = member.GetValue(selectedThing).ToString();
                                // The options come from Enum.GetValues, and the current value is
                                // matched by its ToString name.
                                int selection = Draw.UIDropdown(names, names.IndexOf(value), cPos + new Vec2(c_x - 28, 1), new Vec2(26, 5), navigable: true);
                                // Built from Enum.GetValues names; a current value missing from
                                // that list gives index -1 to the dropdown and is kept as it is.
                                if (selection >= 0)
                                    member.SetValue(selectedThing, Enum.Parse(memberType, names[selection]));
                                drawName = false;
                            }
                            Style.currentStyle.text.font.scale = new Vec2(0.5f, 0.5f);

                            // Text-box rows draw their name faded and only while the previous text
                            // box is not focused, so the label does not cover the text being
                            // edited. Checkbox and enum rows draw the name at full colour.
                            if (drawName)
                            {
                                if (!Draw.previousTextboxWasFocused)
                                {
                                    float w = Style.currentStyle.text.font.GetWidth(member.name);
                                    Draw.Rect(cPos + new Vec2(3, 2), cPos + new Vec2(w + 6, 6), new Color(0xebebeb), depth: 1f);
                                    Draw.Sprite("engine/leveleditor/falloff:s(1, 4)", cPos + new Vec2(w + 6, 2));
                                    Style.currentStyle.text.font.Render(member.name, cPos + new Vec2(4.5f, 3), Style.currentStyle.text.color * 0.5f);
                                }
                            }
                            else
                            {
                                Style.currentStyle.text.font.Render(member.name, cPos + new Vec2(4.5f, 3), Style.currentStyle.text.color);
                            }
                            cPos.y += 7f;
                        }
                    }

                    Style.currentStyle.text.font.scale = new Vec2(1f, 1f);
                }

                Draw.UIBox("engine/editor/innerBorder", new Vec2(3f, 21f), new Vec2(101f, 45f), true);

                Style.currentStyle.textCaption.font.scale = new Vec2(0.5f, 0.5f);
                Style.currentStyle.textCaption.font.Render("Group", new Vec2(6, 25), Text, 1);
                int lastSelectedGroup = _selectedGroup;
                _selectedGroup = Draw.UIDropdown(_groups, _selectedGroup, new Vec2(34f, 23f), new Vec2(64f, 9f), 2, null, false);
                // Switching group resets the object window's scroll.
                if (lastSelectedGroup != _selectedGroup)
                {
                    _objectWindow.camera.position = Vec2.Zero;
                }

                _objectWindow.RenderTargetToScreen();
            }

            // Placed relative to the level window: x is the view offset plus a quarter of the
            // target width, minus 24.
            selectedTool = Draw.UIDropdown(
                new List<string> { "Pencil", "Selection" },
                selectedTool,
                offset + new Vec2(_levelWindow.target.width / 4 - 24, 0f),
                new Vec2(23f, 17f),
                icons: new List<Sprite> {
                    "engine/leveleditor/toolButtons:(14, 14), f(0)",
                    "engine/leveleditor/toolButtons:(14, 14), f(3)" });

            // more options stuff
            Style.currentStyle.textCaption.font.scale = new Vec2(0.5f, 0.5f);
            Style.currentStyle.text.font.scale = new Vec2(0.5f, 0.5f);
            Vec2 levelLT = new Vec2(106f, 189f);
            Draw.UIBox("engine/editor/genericTray", levelLT, levelLT + new Vec2(76f, 9f), true);
            Style.currentStyle.textCaption.font.Render("Level", levelLT + new Vec2(4f, 4f), Text);
            // The level size is edited in place and clamped to at least 1, so typing 0 or -3
            // stores 1.
            level.info.levelSize.x = Draw.UITextBox<int>(level.info.levelSize.x, levelLT + new Vec2(30, 2), new Vec2(17, 5));
            if (level.info.levelSize.x < 1) level.info.levelSize.x = 1;
            Style.currentStyle.textCaption.font.Render("X", levelLT + new Vec2(50, 4), Text);
            level.info.levelSize.y = Draw.UITextBox<int>(level.info.levelSize.y, levelLT + new Vec2(56, 2), new Vec2(17, 5));
            if (level.info.levelSize.y < 1) level.info.levelSize.y = 1;

            Vec2 gridLT = new Vec2(184f, 189f);
            Draw.UIBox("engine/editor/genericTray", gridLT, gridLT + new Vec2(76f, 9f), true);
            Style.currentStyle.textCaption.font.Render("Grid", gridLT + new Vec2(4f, 4f), Text);
            // The grid size has the same at-least-1 clamp; the tile preview box and the "Level"
            // tile grid read it.
            level.info.gridSize.x = Draw.UITextBox<int>(level.info.gridSize.x, gridLT + new Vec2(30, 2), new Vec2(17, 5));
            if (level.info.gridSize.x < 1) level.info.gridSize.x = 1;
            Style.currentStyle.textCaption.font.Render("X", gridLT + new Vec2(50, 4), Text);
            level.info.gridSize.y = Draw.UITextBox<int>(level.info.gridSize.y, gridLT + new Vec2(56, 2), new Vec2(17, 5));
            if (level.info.gridSize.y < 1) level.info.gridSize.y = 1;

            // utility buttons
            Vec2 utilLT = new Vec2(1f, 1f);
            Draw.UIBox("engine/editor/genericTray", utilLT, utilLT + new Vec2(62f, 16f), true);
            utilLT += new Vec2(2f, 2f);
            // Passing -1 as the selection each frame makes this act like a menu. It returns 0 for
            // Save under the current name and 1 for Save As, which passes an empty name to
            // SaveProject.
            int fileMenu = Draw.UIDropdown(
                new List<string> { "Save", "Save As..." },
                -1,
                utilLT,
                Vec2.Zero,
                0,
                null,
                false,
                "engine/editor/fileButtons: (14, 13), f(0)",
                "engine/editor/fileButtons: (14, 13), f(1)");
            if (fileMenu == 0)
            {
                SaveProject(_currentSaveName);
            }
            else if (fileMenu == 1)
            {
                SaveProject("");
            }
            // The buttons sit 15 pixels apart, one 14-pixel icon plus a gap.
            utilLT.x += 15;

            // open project
            if (Draw.UIButton(
                "engine/editor/fileButtons: (14, 13), f(3)",
                "engine/editor/fileButtons: (14, 13), f(4)",
                utilLT)
                == Draw.UIButtonState.Activated)
            {
                OpenProject();
            }
            utilLT.x += 15;

            // new project
            if (Draw.UIButton(
                "engine/editor/fileButtons: (14, 13), f(6)",
                "engine/editor/fileButtons: (14, 13), f(7)",
                utilLT)
                == Draw.UIButtonState.Activated)
            {
                NewProject();
            }
            utilLT.x += 15;

            // test project
            if (Draw.UIButton(
                "engine/editor/fileButtons: (14, 13), f(9)",
                "engine/editor/fileButtons: (14, 13), f(10)",
                utilLT)
                == Draw.UIButtonState.Activated)
            {
                // Test play uses "unsaved level.elfworld" when there is no save name, under
                // "backups/". The LevelData that Save builds is passed straight to Level.Load with
                // the default level type.
                current = this;
                string name = _currentSaveName;
                if (name == "")
                {
                    name = "unsaved level." + fileExtension;
                }
                Level.Load(Save("backups/" + name, true) as LevelData, Level.defaultLevelType);
            }
        }
    }
}
