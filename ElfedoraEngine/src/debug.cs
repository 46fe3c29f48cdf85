/// <summary>
/// Flips a global debugging-interface flag each time F12 is pressed during update.
/// </summary>
class Debug : IEngineSystem
{
    public static bool enableDebuggingInterface = false;

    public static void System_Update()
    {
        if (Keyboard.Pressed(Keys.F12))
        {
            enableDebuggingInterface = !enableDebuggingInterface;
        }
    }
}
