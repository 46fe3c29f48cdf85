using System.Text;
using Microsoft.Xna.Framework;

/// <summary>
/// The XNA game that runs the engine: its Initialize, Update and Draw call the engine's hook.
/// </summary>
public class Platform_EngineXNA : Game, IPlatformEngine
{
    private IEngineMainHook _hook;
    private SynchronizedContentManager _content;

    public object contentManager { get { return _content; } }

    public string gameName
    {
        get { return Window.Title; }
        set { Window.Title = value; }
    }

    public void SetHook(IEngineMainHook pHook)
    {
        _hook = pHook;
    }

    public void Porting_Constructor(string pGameName)
    {
        gameName = pGameName;
        _content = new SynchronizedContentManager(Services) { RootDirectory = "Content" };
        Window.TextInput += (sender, e) => Platform_KeyboardXNA.typed.Append(e.Character);
    }

    public void Porting_Run()
    {
        Run();
    }

    protected override void Initialize()
    {
        base.Initialize();
        // A target that is drawn into anew starts transparent, as the engine's previews expect.
        Microsoft.Xna.Framework.Graphics.GraphicsDevice.DiscardColor = Microsoft.Xna.Framework.Color.Transparent;
        _hook.System_Initialize();
    }

    protected override void Update(GameTime gameTime)
    {
        _hook.System_Update();
        base.Update(gameTime);
    }

    protected override void Draw(GameTime gameTime)
    {
        _hook.System_Draw();
        base.Draw(gameTime);
    }

    /// <summary>
    /// Closing the window only asks: the engine lets the program and the level decide.
    /// </summary>
    protected override void OnExiting(object sender, ExitingEventArgs args)
    {
        args.Cancel = true;
        Platform_Engine.closing = true;
    }
}

/// <summary>
/// Key states by XNA key value; the characters typed go to input.
/// </summary>
public class Platform_KeyboardXNA : Platform_Keyboard
{
    internal static StringBuilder typed = new StringBuilder();
    private Microsoft.Xna.Framework.Input.KeyboardState _state;
    private Microsoft.Xna.Framework.Input.KeyboardState _prevState;

    public override void Porting_Update()
    {
        _prevState = _state;
        _state = Microsoft.Xna.Framework.Input.Keyboard.GetState();
    }

    /// <summary>
    /// Adds the characters typed since the last update to input (Enter as '\r'); a backspace
    /// takes its last one away.
    /// </summary>
    public override void Porting_UpdateKeyboardString()
    {
        foreach (char c in typed.ToString())
        {
            if (c == '\b')
                input = input.Length > 0 ? input.Substring(0, input.Length - 1) : "";
            else if (!char.IsControl(c) || c == '\r')
                input += c;
        }
        typed.Clear();
    }

    public override bool Porting_Pressed(int pMapping)
    {
        return _state.IsKeyDown((Microsoft.Xna.Framework.Input.Keys)pMapping) && _prevState.IsKeyUp((Microsoft.Xna.Framework.Input.Keys)pMapping);
    }

    public override bool Porting_Released(int pMapping)
    {
        return _state.IsKeyUp((Microsoft.Xna.Framework.Input.Keys)pMapping) && _prevState.IsKeyDown((Microsoft.Xna.Framework.Input.Keys)pMapping);
    }

    public override bool Porting_Down(int pMapping)
    {
        return _state.IsKeyDown((Microsoft.Xna.Framework.Input.Keys)pMapping);
    }
}
