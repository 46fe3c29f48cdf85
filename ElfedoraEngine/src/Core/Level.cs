using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// A running level: its things, its four layers and its camera. Level.Load builds one from saved
/// data; it takes over at the next update, which initializes it first.
/// </summary>
public class Level : ThingList
{
    private static Level _current;
    private static Level _nextLevel;

    /// <summary>
    /// The level the engine updates and renders. A level with its own resolution applies it.
    /// Setting it drops a level loaded but not yet switched to.
    /// </summary>
    public static Level current
    {
        get { return _current; }
        set
        {
            _current = value;
            _nextLevel = null;
            system_currentLevelReference = value;
            if (value != null && Graphics.currentResolutionSettings != null)
            {
                Resolution r = value.resolution ?? Graphics.defaultResolutionSettings;
                if (r != Graphics.currentResolutionSettings)
                    Graphics.ApplyResolutionSettings(r);
            }
        }
    }

    /// <summary>
    /// The list that static queries such as CheckRect look in.
    /// </summary>
    public static Level system_currentLevelReference { get; set; }

    public static Type defaultLevelType { get; set; } = typeof(Level);

    protected bool _initialized;
    private Camera _camera;
    private LayerList _layers;

    public Camera camera { get { return _camera; } }
    public LayerList layers { get { return _layers; } }
    public Color backgroundColor { get; set; } = Color.Black;

    /// <summary>
    /// Null: the game's own resolution.
    /// </summary>
    protected virtual Resolution resolution { get { return null; } }

    public Level()
    {
        Point size = (resolution ?? Graphics.defaultResolutionSettings).size;
        _camera = new Camera(0, 0, size.x, size.y, -1, -1);
        _layers = new LayerList(this);
        _layers.Add(_layers.layerBackground = new Layer("BACKGROUND", -100, _layers));
        _layers.Add(_layers.layerGame = new Layer("GAME", 0, _layers));
        _layers.Add(_layers.layerForeground = new Layer("FOREGROUND", 100, _layers));
        _layers.Add(_layers.layerUI = new Layer("UI", 200, _layers));
    }

    public static Layer AddLayer(Layer pLayer)
    {
        current.layers.Add(pLayer);
        return pLayer;
    }

    /// <summary>
    /// Makes a level of the given type (the default type when null) holding the data's things and
    /// tiles. It becomes current at the next update; with no current level, at once.
    /// </summary>
    public static void Load(LevelData pData, Type pLevelType)
    {
        Level previous = _current;
        Level level = (Level)Activator.CreateInstance(pLevelType ?? defaultLevelType);
        // Things join the new level's layers while they are added.
        _current = system_currentLevelReference = level;
        foreach (DataChunk d in pData.objects.objects)
        {
            Thing t = Thing.Load(d);
            if (t != null)
                level.Add(t);
        }
        if (pData.GetProperty("tiles", false) != null)
        {
            DuckGame.TileContainer tiles = new DuckGame.TileContainer();
            tiles.Deserialize(pData);
            level.Add(tiles);
        }
        _current = system_currentLevelReference = previous;
        if (previous == null)
            current = level;
        else
            _nextLevel = level;
    }

    protected virtual void System_Do_Initialize()
    {
        _initialized = true;
        Initialize();
    }

    public virtual void Initialize()
    {
    }

    /// <summary>
    /// Switches to a level loaded since the last update, then updates the layers, the things
    /// (including any added or removed meanwhile) and the level's own Update.
    /// </summary>
    public virtual void System_Do_Update()
    {
        if (_nextLevel != null && this == _current)
        {
            // Setting current also clears _nextLevel.
            Level next = _nextLevel;
            current = next;
            next.System_Do_Update();
            return;
        }
        // F5 during a test play goes back to the editor that started it.
        if (LevelEditor.current != null && this == _current && !(this is EditorBase) && Keyboard.Pressed(Keys.F5))
        {
            current = LevelEditor.current;
            return;
        }
        system_currentLevelReference = this;
        System_RefreshState();
        if (!_initialized)
            System_Do_Initialize();
        foreach (Layer l in _layers.layers.ToList())
            l.System_Update();
        for (_iterationIndex = 0; _iterationIndex < _bigList.Count; _iterationIndex++)
            _bigList[_iterationIndex].System_Do_Update();
        Update();
        System_RefreshState();
    }

    public virtual void Update()
    {
    }

    /// <summary>
    /// Each visible layer in depth order, with the things on it and the level's RenderLayer;
    /// Render runs on the Game layer after its things.
    /// </summary>
    public void System_Do_Render()
    {
        system_currentLevelReference = this;
        foreach (Layer l in _layers.layers.ToList())
        {
            if (!l.visible)
                continue;
            l.System_BeginRendering();
            System_Do_RenderLayer(l);
            if (l == _layers.layerGame)
                Render();
            l.System_EndRendering();
        }
    }

    public virtual void System_Do_RenderLayer(Layer pLayer)
    {
        foreach (Thing t in _bigList.ToList())
            t.System_Do_RenderLayer(pLayer);
        RenderLayer(pLayer);
    }

    public virtual void Render()
    {
    }

    public virtual void RenderLayer(Layer pLayer)
    {
    }

    public bool System_Do_CloseGame()
    {
        return CloseGame();
    }

    /// <summary>
    /// Asked before the game closes; false keeps it open.
    /// </summary>
    public virtual bool CloseGame()
    {
        return true;
    }

    /// <summary>
    /// The first T in the current level whose collision box overlaps the box from pTL to pBR.
    /// </summary>
    public static T CheckRect<T>(Vec2 pTL, Vec2 pBR, Thing pIgnore)
    {
        return CheckRectAll<T>(pTL, pBR).FirstOrDefault(t => !ReferenceEquals(t, pIgnore));
    }

    public static IEnumerable<T> CheckRectAll<T>(Vec2 pTL, Vec2 pBR)
    {
        Rectangle area = new Rectangle(pTL, pBR - pTL);
        foreach (Thing t in system_currentLevelReference[typeof(T)].ToList())
        {
            if (Collision.Rect(t.rect, area))
                yield return (T)(object)t;
        }
    }
}
