/// <summary>
/// Static startup flags; Console.Log reads sharpDevelop to add color prefixes.
/// </summary>
public class BelteNex
{
    public static bool sharpDevelop;
    public static bool startInEditor;
    public static bool startInPixelEditor;
    public static bool startInPaneEditor;
    public static bool startInMusicEditor;
}
