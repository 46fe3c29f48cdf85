/// <summary>
/// Public entry points forward to empty virtual Update and Render hooks.
/// </summary>
public class DisplayObject
{
	public void System_Update()
	{
		Update();
	}
	protected virtual void Update()
	{
	}

	public void System_Render()
	{
		Render();
	}
	protected virtual void Render()
	{
	}
}
