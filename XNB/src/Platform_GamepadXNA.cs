/*
 * Translates an XNA gamepad snapshot, read with a circular dead zone, into the engine's
 * GamepadState, and passes rumble on to GamePad.SetVibration.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

public class Platform_GamepadXNA : Platform_Gamepad
{
	public override GamepadState Porting_GetState(int index)
	{
		GamePadState state = GamePad.GetState((PlayerIndex)index, GamePadDeadZone.Circular);

		GamepadState newState = new GamepadState();

		// Each GamepadButton value is tested as an XNA Buttons value, so the loop relies on the
		// two enums using the same bit values; pressed ones are OR-ed into the flag set.
		foreach (Buttons button in System.Enum.GetValues(typeof(GamepadButton)))
		{
			if (state.IsButtonDown(button))
				newState.buttons |= (GamepadButton)button;
		}

		newState.sticks.left = new Vec2(state.ThumbSticks.Left.X, state.ThumbSticks.Left.Y);
		newState.sticks.right = new Vec2(state.ThumbSticks.Right.X, state.ThumbSticks.Right.Y);

		newState.triggers.left = state.Triggers.Left;
		newState.triggers.right = state.Triggers.Right;

		return newState;
	}

	public override void Porting_SetRumble(int pIndex, float pLeft, float pRight)
	{
		GamePad.SetVibration(pIndex, pLeft, pRight);
	}
}
