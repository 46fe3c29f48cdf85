using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xunit;

/// <summary>
/// Runs the real engine with the game's program, on one thread of its own (the window and its GL
/// context belong to it), one frame at a time. Keys are pressed through a keyboard that the tests
/// drive.
/// </summary>
public static class Engine
{
    private static readonly BlockingCollection<Action> _work = new BlockingCollection<Action>();
    private static Microsoft.Xna.Framework.Game _game;
    private static readonly object _startLock = new object();
    private static bool _started;
    public static readonly TestKeyboard keyboard = new TestKeyboard();
    public static readonly TestMouse mouse = new TestMouse();
    /// <summary>
    /// The current level after the first frame.
    /// </summary>
    public static Level firstLevel;

    private static void Start()
    {
        lock (_startLock)
        {
            if (_started)
                return;
            _started = true;
            Thread thread = new Thread(() =>
            {
                foreach (Action a in _work.GetConsumingEnumerable())
                    a();
            }) { IsBackground = true };
            thread.Start();
            Do(() =>
            {
                // What WindowsMain.DoMain does before it runs the game loop, with the test host
                // as the process.
                Platform_Code.gameAssembly = typeof(GameSetup).Assembly;
                Platform_Code.engineAssembly = typeof(Level).Assembly;
                Platform_Code.AssignMultiplatAssembly();
                Directory.SetCurrentDirectory(AppContext.BaseDirectory);
                WindowsMain.main = DuckGame.EngineMain.Create(typeof(GameSetup), "witchisl", 256, 176, 3f, false);
                _game = (Microsoft.Xna.Framework.Game)WindowsMain.main.platformObject;
                // One update a frame, however long the tests take between frames.
                _game.IsFixedTimeStep = false;
                _game.RunOneFrame();
                firstLevel = global::Level.current;
                typeof(Keyboard).GetField("_base", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, keyboard);
                typeof(Mouse).GetField("_base", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, mouse);
            }, false);
        }
    }

    /// <summary>
    /// Runs the action on the engine's thread and waits for it.
    /// </summary>
    public static void Do(Action pAction, bool pStart = true)
    {
        if (pStart)
            Start();
        Exception error = null;
        using (ManualResetEventSlim done = new ManualResetEventSlim())
        {
            _work.Add(() =>
            {
                try { pAction(); }
                catch (Exception e) { error = e; }
                done.Set();
            });
            done.Wait();
        }
        if (error != null)
            throw new Exception("On the engine thread: " + error.Message, error);
    }

    public static T Get<T>(Func<T> pFunc)
    {
        T result = default(T);
        Do(() => result = pFunc());
        return result;
    }

    /// <summary>
    /// Runs whole frames: the engine's update and draw.
    /// </summary>
    public static void Frames(int pCount)
    {
        Do(() =>
        {
            for (int i = 0; i < pCount; i++)
                _game.RunOneFrame();
        });
    }

    /// <summary>
    /// Runs the engine's update alone, as the game loop does when drawing lags behind.
    /// </summary>
    public static void Updates(int pCount)
    {
        Do(() =>
        {
            for (int i = 0; i < pCount; i++)
                WindowsMain.main.System_Update();
        });
    }

    /// <summary>
    /// Runs a frame with the left button in each state in turn, at the pointer's place.
    /// </summary>
    public static void Click(params InputState[] pStates)
    {
        foreach (InputState s in pStates)
        {
            mouse.left = s;
            Frames(1);
        }
        mouse.left = InputState.None;
    }

    /// <summary>
    /// Holds the keys down together for one frame.
    /// </summary>
    public static void Press(params Keys[] pKeys)
    {
        foreach (Keys k in pKeys)
            keyboard.pressed.Add((int)k);
        Frames(1);
        keyboard.pressed.Clear();
        Frames(1);
    }

    /// <summary>
    /// Makes a new level of that kind (an editor, say) current and runs the frames that
    /// initialize it.
    /// </summary>
    public static T Open<T>() where T : global::Level, new()
    {
        T level = Get(() => new T());
        Do(() => global::Level.current = level);
        Frames(2);
        return level;
    }

    /// <summary>
    /// Loads level data the way the game does, and runs the frame that switches to it.
    /// </summary>
    public static Level Load(LevelData pData)
    {
        Do(() => global::Level.Load(pData, global::Level.defaultLevelType));
        Frames(1);
        return Get(() => global::Level.current);
    }

    public static Level Load(string pShippedLevel)
    {
        return Load(File.Load<LevelData>(AppContext.BaseDirectory + "Content/" + pShippedLevel));
    }

    /// <summary>
    /// Level data as the editor saves it: one chunk a thing, with its type, position and fields.
    /// </summary>
    public static LevelData Data(params (string type, float x, float y, object[] fields)[] pThings)
    {
        LevelData data = new LevelData();
        foreach (var t in pThings)
        {
            DataChunk c = new DataChunk();
            c.AddProperty("type", "@game@" + t.type);
            c.AddProperty("x", t.x);
            c.AddProperty("y", t.y);
            for (int i = 0; t.fields != null && i < t.fields.Length; i += 2)
                c.AddProperty((string)t.fields[i], t.fields[i + 1]);
            data.objects.Add(c);
        }
        return data;
    }

    public static T Find<T>(string pTypeName)
    {
        return Get(() => (T)(object)global::Level.current.all.First(t => t.GetType().Name == pTypeName));
    }

    public static object Field(object pThing, string pName)
    {
        return Get(() => pThing.GetType().GetField(pName).GetValue(pThing));
    }
}

/// <summary>
/// A keyboard whose keys the tests hold down.
/// </summary>
public class TestKeyboard : Platform_Keyboard
{
    public readonly HashSet<int> pressed = new HashSet<int>();

    public override void Porting_Update() { }
    public override void Porting_UpdateKeyboardString() { }
    public override bool Porting_Pressed(int pMapping) { return pressed.Contains(pMapping); }
    public override bool Porting_Released(int pMapping) { return false; }
    public override bool Porting_Down(int pMapping) { return pressed.Contains(pMapping); }
}

/// <summary>
/// A mouse that the tests move (in window pixels) and press; an update takes up where it was moved
/// to.
/// </summary>
public class TestMouse : Platform_Mouse
{
    public Vec2 next;
    public InputState left;

    public override Vec2 position { get { return mousePos; } set { mousePos = next = value; } }
    public override float scroll { get { return 0; } }
    public override void Porting_Update() { mousePos = next; }
    public override void Porting_UpdatePrev(bool pUI) { }
    public override InputState Porting_GetLeftButtonState() { return left; }
    public override InputState Porting_GetMiddleButtonState() { return InputState.None; }
    public override InputState Porting_GetRightButtonState() { return InputState.None; }
}

[CollectionDefinition("engine", DisableParallelization = true)]
public class EngineCollection
{
}
