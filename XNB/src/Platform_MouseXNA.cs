/*
 * Tracks the mouse through two independent pairs of current and previous states, one for gameplay
 * and one for UI. Porting_UpdatePrev polls the device into the chosen pair and records which pair
 * is active. Position, scroll and button queries then all read that pair, so UpdatePrev must run
 * before Porting_Update and the queries in each pass.
 */
using Microsoft.Xna.Framework.Input;

public class Platform_MouseXNA : Platform_Mouse
{
    private static MouseState _internalMouseState;
    private static MouseState _internalMouseStateUI;
    private static MouseState _internalMouseStatePrev;
    private static MouseState _internalMouseStatePrevUI;

    /// <summary>
    /// Set by the last Porting_UpdatePrev call; selects which pair the two properties below return.
    /// </summary>
    private static bool _updatingUI;

    private static MouseState _mouseState
    {
        get
        {
            if (!_updatingUI)
                return _internalMouseState;
            return _internalMouseStateUI;
        }
    }

    private static MouseState _mouseStatePrev
    {
        get
        {
            if (!_updatingUI)
                return _internalMouseStatePrev;
            return _internalMouseStatePrevUI;
        }
    }

    public override void Porting_Update()
    {
        mousePos = new Vec2(_mouseState.X, _mouseState.Y);
    }

    public override void Porting_UpdatePrev(bool pUI)
    {
        if (pUI)
        {
            // The old current state is shifted into previous before polling, so each pair spans
            // exactly one poll of its own set.
            _internalMouseStatePrevUI = _internalMouseStateUI;
            _internalMouseStateUI = Microsoft.Xna.Framework.Input.Mouse.GetState();
        }
        else
        {
            _internalMouseStatePrev = _internalMouseState;
            _internalMouseState = Microsoft.Xna.Framework.Input.Mouse.GetState();
        }

        _updatingUI = pUI;
    }

    public override float scroll
    {
        // Previous minus current, so a wheel value rising from 120 to 240 between polls yields
        // -120.
        get { return _mouseStatePrev.ScrollWheelValue - _mouseState.ScrollWheelValue; }
    }

    public override Vec2 position
    {
        get { return mousePos; }
        set
        {
            mousePos = value;
            // Also moves the system cursor; the casts truncate toward zero, so 10.7 becomes 10.
            Microsoft.Xna.Framework.Input.Mouse.SetPosition((int)mousePos.x, (int)mousePos.y);
        }
    }

    public override InputState Porting_GetLeftButtonState()
    {
        // Edge detection over the active pair: Pressed only on the poll where the button goes
        // down, Down while it stays held, Released on the poll where it comes up, None otherwise.
        // The middle and right buttons follow the same rule.
        if (_mouseState.LeftButton == ButtonState.Pressed && _mouseStatePrev.LeftButton == ButtonState.Released)
            return InputState.Pressed;
        if (_mouseState.LeftButton == ButtonState.Pressed && _mouseStatePrev.LeftButton == ButtonState.Pressed)
            return InputState.Down;
        if ((_mouseState.LeftButton == ButtonState.Released && _mouseStatePrev.LeftButton == ButtonState.Pressed))
            return InputState.Released;
        return InputState.None;
    }

    public override InputState Porting_GetMiddleButtonState()
    {
        if (_mouseState.MiddleButton == ButtonState.Pressed && _mouseStatePrev.MiddleButton == ButtonState.Released)
            return InputState.Pressed;
        if (_mouseState.MiddleButton == ButtonState.Pressed && _mouseStatePrev.MiddleButton == ButtonState.Pressed)
            return InputState.Down;
        if ((_mouseState.MiddleButton == ButtonState.Released && _mouseStatePrev.MiddleButton == ButtonState.Pressed))
            return InputState.Released;
        return InputState.None;
    }

    public override InputState Porting_GetRightButtonState()
    {
        if (_mouseState.RightButton == ButtonState.Pressed && _mouseStatePrev.RightButton == ButtonState.Released)
            return InputState.Pressed;
        if (_mouseState.RightButton == ButtonState.Pressed && _mouseStatePrev.RightButton == ButtonState.Pressed)
            return InputState.Down;
        if ((_mouseState.RightButton == ButtonState.Released && _mouseStatePrev.RightButton == ButtonState.Pressed))
            return InputState.Released;
        return InputState.None;
    }
}
