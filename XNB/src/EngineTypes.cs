/*
 * Small value types and interfaces shared by the platform layer and the engine: input, blend and
 * sound enums, gamepad state, the four vertices of one sprite quad, and the hooks through which
 * the platform calls back into the engine and into dynamic sounds.
 */
using Microsoft.Xna.Framework.Graphics;

public enum InputState
{
    None = 0,
    /// <summary>
    /// Aliases share a value: Idle is None (0), and Held and Dragging are Down (2), so a switch
    /// cannot list two names of one value.
    /// </summary>
    Idle = None,
    Pressed,
    Down,
    Held = Down,
    Dragging = Down,
    Released
}

/// <summary>
/// The same values as XNA's Buttons, so the platform can test them directly.
/// </summary>
[System.Flags]
public enum GamepadButton
{
    A = 0x1000,
    B = 0x2000,
    X = 0x4000,
    Y = 0x8000,
    LeftStickLeft = 0x200000,
    LeftStickUp = 0x10000000,
    LeftStickDown = 0x20000000,
    LeftStickRight = 0x40000000
}

public enum Blend
{
    Alpha,
    Additive,
    Multiply
}

/// <summary>
/// The same values as XNA's SoundState.
/// </summary>
public enum SoundState
{
    Playing = 0,
    Paused = 1,
    Stopped = 2
}

public enum FullscreenMode
{
    Windowed
}

public struct GamepadSticks
{
    public Vec2 left;
    public Vec2 right;
}

public struct GamepadTriggers
{
    public float left;
    public float right;
}

public class GamepadState
{
    public GamepadButton buttons;
    public GamepadSticks sticks;
    public GamepadTriggers triggers;

    public bool IsButtonDown(GamepadButton b)
    {
        // True only when every bit of b is set, so a mask of several buttons needs all of them
        // down.
        return (buttons & b) == b;
    }
}

/// <summary>
/// One sprite quad of a renderer batch.
/// </summary>
public class SpriteRendererBatchItem
{
    public Platform_Tex2D texture;
    public Platform_Shader shader;
    public int depth;
    public int drawOrder;
    public VertexPositionColorTexture vertexTL;
    public VertexPositionColorTexture vertexTR;
    public VertexPositionColorTexture vertexBL;
    public VertexPositionColorTexture vertexBR;

    /// <summary>
    /// Places the quad at (x, y), offset by (dx, dy) before it is rotated by the given sine and
    /// cosine.
    /// </summary>
    public void Set(float x, float y, float dx, float dy, float w, float h, float sin, float cos, Color color, Vec2 texCoordTL, Vec2 texCoordBR)
    {
        // Converted once and shared by all four corners.
        Microsoft.Xna.Framework.Color c = Color.ToXNA(color);
        vertexTL = Vertex(x, y, dx, dy, sin, cos, c, texCoordTL.x, texCoordTL.y);
        // Right corners take the right texture coordinate, bottom corners the bottom one.
        vertexTR = Vertex(x, y, dx + w, dy, sin, cos, c, texCoordBR.x, texCoordTL.y);
        vertexBL = Vertex(x, y, dx, dy + h, sin, cos, c, texCoordTL.x, texCoordBR.y);
        vertexBR = Vertex(x, y, dx + w, dy + h, sin, cos, c, texCoordBR.x, texCoordBR.y);
    }

    private static VertexPositionColorTexture Vertex(float x, float y, float ox, float oy, float sin, float cos, Microsoft.Xna.Framework.Color c, float u, float v)
    {
        // The offset (ox, oy) is rotated by the sine and cosine, then added to (x, y); with sin 1
        // and cos 0, the offset (10, 0) becomes (0, 10).
        return new VertexPositionColorTexture(
            new Microsoft.Xna.Framework.Vector3(x + ox * cos - oy * sin, y + ox * sin + oy * cos, 0),
            c, new Microsoft.Xna.Framework.Vector2(u, v));
    }
}

public interface IEngineMainHook
{
    void System_Initialize();
    void System_Update();
    void System_Draw();
}

public interface IPlatformEngine
{
    object contentManager { get; }
    string gameName { get; set; }
    void Porting_Constructor(string pGameName);
    void Porting_Run();
    void SetHook(IEngineMainHook pHook);
}

public interface IDynamicSoundHook
{
    void OnSoundDataRequested();
}
