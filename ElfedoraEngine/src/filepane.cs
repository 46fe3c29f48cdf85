/*
 * Builds a grid of nodes from every directory and file under the art path, then lets the user
 * hover over, select, drag and delete them. Initialize lays the nodes out eight to a row in
 * grid-cell coordinates. Render recomputes _hover each frame from the mouse position and loads png
 * previews lazily. Update reads _hover to turn a press into either a selection or a drag, and it
 * queues a deletion on the Delete key. UIRender shows the confirmation dialogue, the hover tooltip
 * and the dragged icon. These members share the node list and the hover, drag and selection
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Position is in grid cells, not pixels; Render multiplies it by the cell size.
/// </summary>
public class FileNode
{
    public string name;
    public string path;
    public Sprite icon;
    public Point position;
    public object previewData;

    /// <summary>
    /// A Sprite preview asks for its size divided by 16 on each axis, and any other node asks for 3
    /// by 1.
    /// </summary>
    public Point requiredSpace
    {
        get
        {
            if (previewData != null && previewData is Sprite)
            {
                Sprite s = previewData as Sprite;
                return new Point(Math.Ceiling(s.width / 16), Math.Ceiling(s.height / 16));
            }
            return new Point(3, 1);
        }
    }
}

class FilePane : Pane
{
    protected override void Initialize()
    {
        List<string> files = new List<string>();
        // Directories are added before files, so they fill the first cells. directoryList is kept
        // so that folders can be recognised when icons are chosen.
        List<string> directoryList = new List<string>(Assets.GetDirectories(Assets.artPath, true));
        files.AddRange(directoryList);
        string[] fileList = Assets.GetFiles(Assets.artPath, "*.*", true);
        files.AddRange(fileList);
		
		int xx = 0;
		int yy = 0;
		foreach (string f in files)
		{
	        FileNode n = new FileNode();
            n.icon = new Sprite("engine/editor/fileIcons", 16, 16);
			
            // The extension tests run before the directory test, so a folder whose name ends in
            // one of these extensions gets that file icon.
            if (f.EndsWith(".wav"))
                n.icon.frame = 0;
            else if (f.EndsWith(".mp3") || f.EndsWith(".ogg"))
                n.icon.frame = 1;
            else if (f.EndsWith(".elfworld"))
                n.icon.frame = 2;
            else if (f.EndsWith(".png"))
                n.icon.frame = 3;
            else if (f.EndsWith(".txt"))
                n.icon.frame = 4;
            else if (directoryList.Contains(f))
                n.icon.frame = 5;
            else
                n.icon.frame = 7;
				
			n.path = f;
			n.position = new Point(xx, yy);
			n.name = File.GetFileName(f);
			
			// Layout is row-major with eight columns: the ninth entry lands at (0, 1).
			xx++;
			if (xx >= 8)
			{
				xx = 0;
				yy++;
			}
			
			_files.Add(n);
		}
        // Cells are 20 pixels square, and the hit testing, snapping and drawing all use _gridWidth
        // on both axes.
        _gridWidth = _gridHeight = 20f;
	}

    List<FileNode> _files = new List<FileNode>();

    Vec2 _mouseDragStart = Vec2.Zero;

    FileNode _mouseDragTry;
    /// <summary>
    /// Set by the Delete key in Update and consumed by the dialogue in UIRender.
    /// </summary>
    FileNode _attemptDeletion;

    Point _originalDragPosition;
    FileNode _drag;
    FileNode _hover;
    FileNode _selected;
    protected override void Update()
    {
        // No input is handled while the UI is locked, which leaves drag and selection state as it
        // was.
        if (Draw.uiLocked)
            return;

        // A press on a hovered node only arms a drag candidate. It becomes a real drag once the
        // mouse moves more than 4 pixels from the press point, or once the pointer leaves the node
        // and _hover becomes null.
        if (_hover != null && Mouse.left == InputState.Pressed)
        {
            _mouseDragTry = _hover;
            _mouseDragStart = mouse;
        }

        if (_mouseDragTry != null)
        {
            if ((_mouseDragStart - mouse).length > 4f || _hover == null)
            {
                _originalDragPosition = _mouseDragTry.position;
                _drag = _mouseDragTry;
                _selected = _mouseDragTry;
                _hover = null;
                _mouseDragTry = null;
            }
        }

        if (Mouse.left == InputState.Released)
        {
            if (_drag != null)
            {
                // The mouse is snapped to the pixel grid and divided to get a cell index. If any
                // node occupies that cell, the drag ends and the node keeps its old position.
                Point newSpot = Math.Snap(mouse, _gridWidth, _gridWidth) / _gridWidth;
                if (CheckSpace(newSpot, 1, 1, null))
                    _drag.position = newSpot;
                _drag = null;
            }
            else if (_hover != null)
            {
                _selected = _hover;
            }
            else
            {
                _selected = null;
            }
            _mouseDragTry = null;
        }

        if (Mouse.right == InputState.Released)
        {
            _selected = null;
        }

        if (_selected != null && Keyboard.Pressed(Keys.DELETE))
        {
            _attemptDeletion = _selected;
        }

        base.Update();
    }

    /// <summary>
    /// Returns true only if no node other than pIgnore sits in any cell of the pWide by pHigh block
    /// starting at pSpot. For example, (2,1) with a size of 2 by 1 checks the cells (2,1) and
    /// (3,1).
    /// </summary>
    public bool CheckSpace(Point pSpot, int pWide, int pHigh, FileNode pIgnore = null)
    {
        for (int xx = 0; xx < pWide; xx++)
        {
            for (int yy = 0; yy < pHigh; yy++)
            {
                foreach (FileNode n in _files)
                {
                    if (n != pIgnore && n.position.x == pSpot.x + xx && n.position.y == pSpot.y + yy)
                    {
                        return false;
                    }
                }
            }
        }
        return true;
    }

    protected override void Render()
    {
        // Hover is rebuilt from scratch every frame. The dragged node is skipped so it can't hover
        // over itself, and if nodes overlap, the last one in the list wins.
        _hover = null;

        foreach (FileNode n in _files)
        {
            if (n != _drag)
            {
                Vec2 worldPos = n.position.toVec2() * _gridWidth;
                if (mouse.x > worldPos.x && mouse.x < worldPos.x + _gridWidth &&
                    mouse.y > worldPos.y && mouse.y < worldPos.y + _gridWidth)
                {
                    _hover = n;
                }

                // The preview is created only once, on the first render, from the file name
                // without its extension.
                if (n.previewData == null && n.path.EndsWith(".png"))
                    n.previewData = new Sprite(File.GetFileNameWithoutExtension(n.name));

                int wide = 1;

                // The icon is centred horizontally in the cell and lifted 2 pixels.
                Draw.Sprite(n.icon, worldPos + new Vec2((_gridWidth - n.icon.width) / 2f) + new Vec2(0f, -2));
                
                if (_selected == n)
                {
                    Draw.Rect(worldPos, worldPos + new Vec2(_gridWidth), Color.LightBlue, -1);
                    Draw.Rect(worldPos, worldPos + new Vec2(_gridWidth), Color.Blue, -1, false);
                }

                if (wide > 0)
                {
                    // Labels longer than 12 characters are cut to 12 plus a hyphen, then centred
                    // near the bottom of the cell.
                    worldPos.y += _gridHeight - 4f;
                    string line = n.name;
					if (line.Count() > 12)
						line = line.Substring(0, 12) + "-";
						
                    float width = Draw.TextWidth(line, 0.25f);
                    worldPos.x += _gridWidth / 2f - width / 2f;
                    Draw.Text(line, worldPos, Color.Black, 0.25f);
                }
            }
        }
    }

    protected override void UIRender()
    {
        if (_attemptDeletion != null)
        {
            int confirm = Draw.UIConfirmationDialogue("Delete File", "Are you sure you want to delete " + _attemptDeletion.name + "?",
                "OK", "CANCEL");

            // A negative result means no choice has been made yet, so the dialogue is shown again
            // next frame. Choosing 0 deletes the file from disk and from the grid, and any other
            // choice cancels.
            if (confirm >= 0)
            {
                if (confirm == 0)
                {
                    File.Delete(_attemptDeletion.path);
                    _files.Remove(_attemptDeletion);
                }
                _attemptDeletion = null;
            }
        }
    
        if (_hover != null)
        {
            // The tooltip is drawn 8 pixels below and to the right of the cursor.
            Vec2 pos = Mouse.position + new Vec2(8f, 8f);
            Draw.UIBox(Style.currentStyle.dropdown.border, pos, pos + new Vec2(Draw.TextWidth(_hover.name, 0.5f) + 2f, 6f), Color.White);
            Draw.Text(_hover.name, pos + new Vec2(2f, 2f), Color.Black, 0.5f);
        }

        if (_drag != null)
        {
            Draw.Sprite(_drag.icon, Mouse.position);
        }

        base.UIRender();
    }
}
