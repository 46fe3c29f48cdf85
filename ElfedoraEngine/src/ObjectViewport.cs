/// <summary>
/// Shows previews of the object types in the editor's selected group as a palette and lets a click
/// pick the thing to place. Previews run left to right with 3 units between them, and a new row
/// starts once x passes 100, so a row can extend past that width.
/// </summary>
public class ObjectViewport : LevelEditorViewport
{
	public Thing selectedPlacementThing;

	public ObjectViewport(EditorBase pEditor, string pName, Point pPosition, Point pSize) : base(pEditor, pName, pPosition, pSize)
	{
		this.color = new Color(199, 199, 199);
		this._renderTargetToScreen = false;
	}

	public override void BeginRendering()
	{
		base.BeginRendering();
		Vec2 position = Vec2.Zero;
		float rowHeight = 0f;
		float maxRowWidth = 100f;
		if (this._editor._objectTypes.ContainsKey(this._editor._groups[this._editor._selectedGroup]))
		{
			foreach (Thing item in this._editor._objectTypes[this._editor._groups[this._editor._selectedGroup]])
			{
				Tex2D preview = item.GetPreview();
				Vec2 topLeft = position;
				Vec2 bottomRight = position + new Vec2(preview.w + 2, preview.h + 2);
				if (item == this.selectedPlacementThing)
				{
					Draw.Rect(topLeft, bottomRight, Color.White, 1, false, 1f);
				}
				else if (!Draw.uiFocused && Mouse.Check(topLeft, bottomRight - topLeft, this.mousePosition))
				{
					Draw.Rect(topLeft, bottomRight, Color.White, 1, false, 1f);
					if (Mouse.left == InputState.Pressed)
					{
						this.selectedPlacementThing = item;
						this._editor._levelWindow.eyeDropperThing = null;
					}
				}
				Draw.Rect(topLeft, bottomRight, (Color)0xD6D6D6u, 0, true, 1f);
				Draw.Tex2D(preview, position + new Vec2(1f, 1f), (short)0);
				// Previews 40 wide start at x 0, 43 and 86; x then reaches 129, past 100, so the
				// next row starts below the tallest preview plus 3.
				position.x = position.x + (preview.width + 3);
				if (preview.height > rowHeight)
				{
					rowHeight = preview.height;
				}
				if (position.x > maxRowWidth)
				{
					position.x = 0f;
					position.y += rowHeight + 3f;
					rowHeight = 0f;
				}
			}
		}
	}

	public override void Update()
	{
		base.Update();
	}
}
