public class Program : Level
{
	internal void System_Do_Main_Initialize()
	{
		Main_Initialize();
	}

	public virtual void Main_Initialize()
	{
		
	}

	internal void System_Do_Main_Update()
	{
		// The game's own hook runs before the current level. For rendering, this means the level
		// draws on top.
		Main_Update();
		if (Level.current != null)
		{
			Level.current.System_Do_Update();
		}
	}

	public virtual void Main_Update()
	{
		
	}


	internal void System_Do_Main_Render()
	{
		Main_Render();
		if (Level.current != null)
		{
			Level.current.System_Do_Render();
		}
	}

	public virtual void Main_Render()
	{
		
	}
}
