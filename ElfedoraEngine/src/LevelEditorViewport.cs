/*
 * Level editor viewport that reaches its editor and level data through casts, giving null when
 * types don't match.
 */
using DuckGame;
public class LevelEditorViewport : ZoomingViewport
{
	public LevelData level
	{
		get
		{
			return _editor.projectData as LevelData;
		}
	}

	public LevelEditor _editor
	{
		get
		{
			return _baseEditorType as LevelEditor;
		}
	}

	public LevelEditorViewport(EditorBase pEditor, string pName, Point pPosition, Point pSize) : base(pName, pPosition, pSize, 4f, pEditor)
	{
	}
}
