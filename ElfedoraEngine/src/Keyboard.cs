/*
 * Exposes the platform keyboard as an input device with default bindings for the arrow keys and Z,
 * X, C and V. The first Keyboard constructed becomes the static main instance and creates the
 * platform object, which is held in a static field. Every instance therefore reads and updates the
 * same underlying keyboard. The static key queries go through main, which must exist before they
 * are called.
 */
using System.Collections.Generic;
public class Keyboard : InputDevice
{
	private static Platform_Keyboard _base;
    /// <summary>
    /// Pass-through to the platform keyboard's static state; no Keyboard instance is needed to read
    /// or set it.
    /// </summary>
    public static string input
    {
        get
        {
            return Platform_Keyboard.input;
        }
        set
        {
            Platform_Keyboard.input = value;
        }
    }

    public static bool repeat
    {
        get
        {
            return Platform_Keyboard.repeat;
        }
        set
        {
            Platform_Keyboard.repeat = value;
        }
    }
    public Keyboard(string pName = "Keyboard", int pIndex = 0) : base(pName, pIndex)
    {
		_inputMappings["left"] = new List<int>()
		{
			(int)Keys.Left
		};
		_inputMappings["right"] = new List<int>()
		{
			(int)Keys.Right
		};
		_inputMappings["up"] = new List<int>()
		{
			(int)Keys.Up
		};
		_inputMappings["down"] = new List<int>()
		{
			(int)Keys.Down
		};
		_inputMappings["button01"] = new List<int>()
		{
			(int)Keys.Z
		};
		_inputMappings["button02"] = new List<int>()
		{
			(int)Keys.X
		};
		_inputMappings["button03"] = new List<int>()
		{
			(int)Keys.C
		};
		_inputMappings["button04"] = new List<int>()
		{
			(int)Keys.V
		};
		// jump accepts either Up or LeftControl, so Up drives both the up and jump actions.
		_inputMappings["jump"] = new List<int>()
		{
			(int)Keys.Up,
			(int)Keys.LeftControl
		};

        // Only the first instance creates the platform object; later instances reuse the static
        // _base.
        if (_main == null)
        {
            _main = this;
            _base = Platform_Keyboard.Create();
        }
	}
    public override void System_Update()
    {
        // While the window lacks focus the platform is not polled, so key states stay as they were
        // at the last focused update.
        if (!Graphics.inFocus)
        {
            return;
        }
        _base.Porting_Update();
        this.System_UpdateKeyboardString();
    }

    private bool _keyboardPress = false;
    private int _lastKeyCount = 0;
    private void System_UpdateKeyboardString()
    {
        _base.Porting_UpdateKeyboardString();
    }

    public override bool System_Pressed(int pMapping)
    {
        return _base.Porting_Pressed(pMapping);
    }

    public override bool System_Released(int pMapping)
    {
        return _base.Porting_Released(pMapping);
    }

    public override bool System_Down(int pMapping)
    {
        return _base.Porting_Down(pMapping);
    }

    /// <summary>
    /// Takes a Keys value directly rather than an action name. It throws NullReferenceException if
    /// no Keyboard has been constructed yet.
    /// </summary>
    public static bool Pressed(Keys key)
    {
        return main.System_Pressed((int)key);
    }

    public static bool Released(Keys key)
    {
        return main.System_Released((int)key);
    }

    public static bool Down(Keys key)
    {
        return main.System_Down((int)key);
    }

    private static Keyboard _main;
    public static Keyboard main
    {
        get
        {
            return _main;
        }
    }
}
