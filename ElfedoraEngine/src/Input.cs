/*
 * Keeps the engine's global list of input devices and updates every one of them each frame.
 * Initialization builds a keyboard, a mouse, four gamepads and four player inputs that combine
 * them. The player inputs fetch devices already in the list, so the order of these adds matters.
 * The static Pressed, Released and Down queries go to the first player.
 */
using System.Collections.Generic;

public static class Input
{
    private static List<InputDevice> _devices = new List<InputDevice>();
    internal static void System_Do_Initialize()
    {
        _devices.Add(new Keyboard("Keyboard", 0));
        _devices.Add(new Mouse());
        _devices.Add(new Gamepad(0, GamepadType.XInput));
        _devices.Add(new Gamepad(1, GamepadType.XInput));
        _devices.Add(new Gamepad(2, GamepadType.XInput));
        _devices.Add(new Gamepad(3, GamepadType.XInput));
        // Player1 combines keyboard 0 with gamepad 0; the other players get only their matching
        // gamepad.
        _devices.Add(new PlayerInput("Player1", 0, new InputDevice[]
        {
            Device<Keyboard>(0),
            Device<Gamepad>(0) 
        }));
        _devices.Add(new PlayerInput("Player2", 1, new InputDevice[]
        {
            Device<Gamepad>(1)
        }));
        _devices.Add(new PlayerInput("Player3", 2, new InputDevice[]
        {
            Device<Gamepad>(2)
        }));
        _devices.Add(new PlayerInput("Player4", 3, new InputDevice[]
        {
            Device<Gamepad>(3)
        }));
        // Static queries route through Player1, so initialization must run before any of them is
        // called.
        _staticInputContext = Device<PlayerInput>(0);
    }

    private static InputDevice _staticInputContext;
    internal static void System_Do_Update()
    {
        foreach (InputDevice device in _devices)
        {
            device.System_Do_Update();
        }
    }

    internal static void System_Do_UpdatePrev(bool pUI)
    {
        foreach (InputDevice device in _devices)
        {
            device.System_Do_UpdatePrev(pUI);
        }
    }

    public static bool Pressed(string control)
    {
        return _staticInputContext.Pressed(control);
    }

    public static bool Released(string control)
    {
        return _staticInputContext.Released(control);
    }

    public static bool Down(string control)
    {
        return _staticInputContext.Down(control);
    }

    /// <summary>
    /// Matches the exact runtime type, so a subclass instance does not match its base type, and the
    /// first device with the index wins. With no match the result is default(T), which is null for
    /// device classes.
    /// </summary>
    public static T Device<T>(int index = 0)
	{
        foreach (InputDevice device in _devices)
        {
            if (typeof(T) == device.GetType() && device.index == index)
            {
                return (T)(object)device;
            }
        }
        return default(T);
	}
}
