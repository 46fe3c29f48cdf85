public class BelteNex
{
    /// <summary>
    /// When true, Console.Log prefixes each output line with a colour tag.
    /// </summary>
    public static bool sharpDevelop;
    public static bool startInEditor;
}
