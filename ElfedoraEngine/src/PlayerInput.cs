/*
 * Groups input devices under one player: Check asks each in constructor order, returns true on the
 * first match, and false when none match or none were given.
 */
using System.Collections.Generic;

public class PlayerInput : InputDevice
{
    public PlayerInput(string pName, int pIndex, params InputDevice[] pDevices) : base(pName, pIndex)
    {
        _devices = new List<InputDevice>(pDevices);
    }

    public override bool Check(string control, InputState state)
    {
        foreach (InputDevice inputDevice in _devices)
        {
            if (inputDevice.Check(control, state))
                return true;
        }
        return false;
    }

    private List<InputDevice> _devices = new List<InputDevice>();
}
