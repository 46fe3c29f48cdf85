/*
 * Wraps one platform gamepad slot as an input device. Each update keeps the previous polled state,
 * fetches a fresh one for this pad's index, and turns the left stick into four digital direction
 * buttons with their own pressed, down and released tracking. The Pressed, Released and Down
 * queries receive a button code from the base mapping tables. They check the stick-direction table
 * first and otherwise compare the current and previous button states.
 */
using System;
using System.Collections.Generic;

public class Gamepad : InputDevice
{
    protected static Array _buttons = Enum.GetValues(typeof(GamepadButton));
    private Platform_Gamepad _base;

    public Gamepad(string pName, int pIndex, GamepadType pType = GamepadType.XInput) : base(pName, pIndex)
	{
        // Runs before the platform object exists, but it only fills the type, mapping and stick
        // tables, so the order relative to the next line does not matter.
        System_Construct(pType);
        _base = Platform_Gamepad.Create();
    }

    /// <summary>
    /// The name is 1-based while the index stays 0-based, so index 0 is named "Gamepad1".
    /// </summary>
    public Gamepad(int pIndex, GamepadType pType = GamepadType.XInput) : base("Gamepad" + (pIndex + 1), pIndex)
	{
        System_Construct(pType);
        _base = Platform_Gamepad.Create();
    }

    public void SetRumble(float pLeft, float pRight)
    {
        _base.Porting_SetRumble(_index, pLeft, pRight);
    }

    private void System_Construct(GamepadType pType)
    {
        _type = pType;

        // Seeds the four direction entries with the zero value. The query methods can then find
        // them with ContainsKey, and StickPress treats the first deflection as a fresh press.
        _leftStickStates[GamepadButton.LeftStickLeft] = 0;
        _leftStickStates[GamepadButton.LeftStickRight] = 0;
        _leftStickStates[GamepadButton.LeftStickUp] = 0;
        _leftStickStates[GamepadButton.LeftStickDown] = 0;

        _inputMappings["left"] = new List<int>() { (int)GamepadButton.LeftStickLeft };
        _inputMappings["right"] = new List<int>() { (int)GamepadButton.LeftStickRight };
        _inputMappings["up"] = new List<int>() { (int)GamepadButton.LeftStickUp };
        _inputMappings["down"] = new List<int>() { (int)GamepadButton.LeftStickDown };
        _inputMappings["button01"] = new List<int>() { (int)GamepadButton.A };
        _inputMappings["button02"] = new List<int>() { (int)GamepadButton.B };
        _inputMappings["button03"] = new List<int>() { (int)GamepadButton.X };
        _inputMappings["button04"] = new List<int>() { (int)GamepadButton.Y };
        // jump shares A with button01, so one press satisfies both actions.
        _inputMappings["jump"] = new List<int>() { (int)GamepadButton.A };
    }

    private GamepadType _type;
    public GamepadType type
    {
		get
		{
			return _type;
		}
	}
    protected GamepadState _state;
    protected GamepadState _statePrev;
    public override void System_Update()
    {
		base.System_Update();
		// The previous snapshot must be taken before the new poll, because the edge tests in
		// System_Pressed and System_Released compare these two consecutive states.
		_statePrev = _state;
		_state = GetState(_index);

		// leftStick reads the state just polled, so directions reflect this frame. A direction
		// counts once the axis passes 0.6 in magnitude: x = -0.7 presses LeftStickLeft, x = -0.5
		// does not. Up is positive y.
		StickPress(GamepadButton.LeftStickLeft, this.leftStick.x < -0.6f);
		StickPress(GamepadButton.LeftStickRight, this.leftStick.x > 0.6f);
		StickPress(GamepadButton.LeftStickUp, this.leftStick.y > 0.6f);
		StickPress(GamepadButton.LeftStickDown, this.leftStick.y < -0.6f);
	}

    private void StickPress(GamepadButton b, bool press)
    {
		if (press)
        {
			// While the direction is held, a stored zero value becomes Pressed for one update, and
			// any other value becomes Down on the following updates.
			if (_leftStickStates[b] == 0)
            {
				_leftStickStates[b] = InputState.Pressed;
				return;
			}
			_leftStickStates[b] = InputState.Down;
			return;
		}
        else
        {
			// On letting go, Down or Pressed becomes Released for one update, and anything else
			// settles to Idle.
			if (_leftStickStates[b] == InputState.Down || _leftStickStates[b] == InputState.Pressed)
            {
				_leftStickStates[b] = InputState.Released;
				return;
			}
			_leftStickStates[b] = InputState.Idle;
            return;
        }
	}
	public virtual float leftTrigger
    {
		get
		{
			return Math.Normalize(_state.triggers.left, 0.1f, 1f);
		}
	}


    public virtual float rightTrigger
    {
		get
        {
			return Math.Normalize(_state.triggers.right, 0.1f, 1f);
		}
	}

    public virtual Vec2 leftStick
    {
		get
		{
			return new Vec2(_state.sticks.left.x, _state.sticks.left.y);
		}
	}

    public virtual Vec2 rightStick
    {
		get
		{
			return new Vec2(_state.sticks.right.x, _state.sticks.right.y);
		}
	}

    protected Dictionary<GamepadButton, InputState> _leftStickStates = new Dictionary<GamepadButton, InputState>();
    /// <summary>
    /// Virtual so that a subclass can supply state from another source; the default polls the
    /// platform object for the given index.
    /// </summary>
    protected virtual GamepadState GetState(int index)
    {
		return _base.Porting_GetState(index);
    }

    public override bool System_Pressed(int mapping)
    {
        GamepadButton wb = (GamepadButton)mapping;
        // Stick directions are answered from the derived table. Other codes, and stick codes whose
        // table state doesn't match, fall through to a rising-edge test: down now and up in the
        // previous poll.
        if (_leftStickStates.ContainsKey(wb) && _leftStickStates[wb] == InputState.Pressed)
        {
            return true;
        }
        if (_state.IsButtonDown(wb) && !_statePrev.IsButtonDown(wb))
        {
            return true;
        }
        return false;
    }

    public override bool System_Released(int mapping)
    {
        GamepadButton wb = (GamepadButton)mapping;
        // Mirror of System_Pressed: a stick direction in its Released update, or a falling edge
        // from down to up.
        if (_leftStickStates.ContainsKey(wb) && _leftStickStates[wb] == InputState.Released)
        {
            return true;
        }
        if (!_state.IsButtonDown(wb) && _statePrev.IsButtonDown(wb))
        {
            return true;
        }
        return false;
    }

    public override bool System_Down(int mapping)
    {
        GamepadButton wb = (GamepadButton)mapping;
        // Down includes the Pressed update, so a fresh deflection counts as both pressed and down
        // in that frame.
        if (_leftStickStates.ContainsKey(wb) && (_leftStickStates[wb] == InputState.Down || _leftStickStates[wb] == InputState.Pressed))
        {
            return true;
        }
        if (_state.IsButtonDown(wb))
        {
            return true;
        }
        return false;
    }
}
