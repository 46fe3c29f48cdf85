/*
 * Keeps a table from action names to lists of integer button codes, and answers whether an action
 * is down, pressed, released or idle by asking hooks about each code. Check looks up the action,
 * then queries System_Down, System_Pressed or System_Released for each code and stops at the first
 * hit. Pressed, Released and Down are shorthands for Check. In the base class the button hooks all
 * return false and the update hooks do nothing, so a derived class gives them behaviour by
 * overriding them. The internal System_Do_ methods forward to those update hooks.
 */
using System.Collections.Generic;

public class InputDevice
{
    protected string _name;
    protected int _index;

    protected string _productName;
    protected string _productGUID;
    public string name
    {
		get
		{
			return _name;
		}
		set
        {
			_name = value;
		}
	}

    public int index
    {
		get
		{
			return _index;
		}
	}

    public virtual string productName
    {
		get
		{
			return _productName;
		}
		set
        {
			_productName = value;
		}
	}

    public virtual string productGUID
    {
		get
		{
			return _productGUID;
		}
		set
        {
			_productGUID = value;
		}
	}

    //NONE OF THIS IS THREAD SAFE BTW
    protected Dictionary<string, List<int>> _inputMappings = new Dictionary<string, List<int>>();
    /// <summary>
    /// The base device reports itself connected unconditionally.
    /// </summary>
    public virtual bool connected
    {
		get
		{
			return true;
		}
	}

    /// <summary>
    /// The index is fixed here because the property exposes no setter.
    /// </summary>
    public InputDevice(string pName, int pIndex = 0)
	{
		_name = pName;
		_index = pIndex;
    }
    internal void System_Do_Update()
    {
        System_Update();
    }
    public virtual void System_Update()
    {
    }

    internal void System_Do_UpdatePrev(bool pUI = false)
    {
        System_UpdatePrev(pUI);
    }
    public virtual void System_UpdatePrev(bool pUI = false)
    {
	}

    /// <summary>
    /// Returns true if any button bound to the action is in the requested state (for Idle, if none
    /// is held). A name with no binding always gives false.
    /// </summary>
    public virtual bool Check(string control, InputState state)
    {
        List<int> buttonThing = null;
        if (!(_inputMappings.TryGetValue(control, out buttonThing)))
        {
            return false;
        }
        if (state == InputState.Down)
        {
            foreach (int i in buttonThing)
            {
                if (System_Down(i))
                {
                    return true;
                }
            }
        }
        else if (state == InputState.Pressed)
        {
            foreach (int i in buttonThing)
            {
                if (System_Pressed(i))
                {
                    return true;
                }
            }
        }
        else if (state == InputState.Released)
        {
            foreach (int i in buttonThing)
            {
                if (System_Released(i))
                {
                    return true;
                }
            }
        }
        else if (state == InputState.Idle)
        {
            // An action bound to an empty list has no held code, so it counts as idle, while Down,
            // Pressed and Released all give false for it.
            foreach (int i in buttonThing)
            {
                if (System_Down(i))
                {
                    return false;
                }
            }
            return true;
        }

        // Any state other than the four tested falls through to false.
        return false;
    }

    public bool Pressed(string control)
    {
        return Check(control, InputState.Pressed);
    }
    public bool Released(string control)
    {
        return Check(control, InputState.Released);
    }
    public bool Down(string control)
    {
        return Check(control, InputState.Down);
    }

    /// <summary>
    /// With these defaults, a plain InputDevice reports every bound action as idle and never as
    /// down, pressed or released.
    /// </summary>
    public virtual bool System_Pressed(int mapping)
    {
        return false;
    }
    public virtual bool System_Released(int mapping)
    {
        return false;
    }
    public virtual bool System_Down(int mapping)
    {
        return false;
    }
}
