/*
 * Splits the screen into rectangular panes with movable horizontal and vertical divisions, each
 * stopping at the nearest crossing division or the screen edge. Adding a division finds its bounds
 * with the GetNorth/GetSouth/GetWest/GetEast searches, then rebuilds the pane rectangles. Panes
 * are found by probing one pixel diagonally off each division end and asking GetPane for the
 * region there. Update handles dragging, dividing and placing file panes, and RenderLayer draws
 * them.
 */
using System;
using System.Collections.Generic;

public class LevelEditorNew : Level
{
	private List<Division> _divisions = new List<Division>();
	private List<Pane> _panes = new List<Pane>();
	/// <summary>
	/// Cleared and refilled by RecalculatePanes whenever a division is added or moved.
	/// </summary>
	private HashSet<Rectangle> _rectangles = new HashSet<Rectangle>();

	protected override Resolution resolution
	{
		get
		{
			return new Resolution(new Point(320, 200), 4f, true);
		}
	}

	public void RecalculatePanes()
	{
		_rectangles.Clear();
		// End points of every division: where it meets its bounding division, or the screen edge
		// when that bound is null.
		var joins = new HashSet<Point>();
		foreach (Division d in _divisions)
		{
			if (d is HorizontalDivision hd)
			{
				if (hd.leftDivision != null)
				{
					joins.Add(new Point(hd.leftDivision.x, hd.y));
				}
				else
				{
					joins.Add(new Point(screenLeft, hd.y));
				}
				if (hd.rightDivision != null)
				{
					joins.Add(new Point(hd.rightDivision.x, hd.y));
				}
				else
				{
					joins.Add(new Point(screenRight, hd.y));
				}
			}
			else if (d is VerticalDivision vd)
			{
				if (vd.topDivision != null)
				{
					joins.Add(new Point(vd.x, vd.topDivision.y));
				}
				else
				{
					joins.Add(new Point(vd.x, screenTop));
				}
				if (vd.bottomDivision != null)
				{
					joins.Add(new Point(vd.x, vd.bottomDivision.y));
				}
				else
				{
					joins.Add(new Point(vd.x, screenBottom));
				}
			}
		}
		// Each end point touches up to four regions, so probe one pixel off it diagonally; a join
		// at (100, 50) probes (99, 49), (99, 51), (101, 49) and (101, 51). Off-screen probes
		// return zero width and are skipped.
		foreach (Point p in joins)
		{
			Rectangle r = GetPane(p + new Point(-1, -1));
			if (r.width != 0)
				_rectangles.Add(r);
			r = GetPane(p + new Point(-1, 1));
			if (r.width != 0)
				_rectangles.Add(r);
			r = GetPane(p + new Point(1, -1));
			if (r.width != 0)
				_rectangles.Add(r);
			r = GetPane(p + new Point(1, 1));
			if (r.width != 0)
				_rectangles.Add(r);
		}
	}

	/// <summary>
	/// The new cut stops at the nearest horizontal divisions above and below the point; a null
	/// bound means it runs to the screen edge.
	/// </summary>
	public void DivideVertical(Point pPosition)
	{
		var north = GetNorth(pPosition);
		var south = GetSouth(pPosition);
		var division = new VerticalDivision(pPosition.x);
		division.topDivision = north;
		division.bottomDivision = south;
		_divisions.Add(division);
		RecalculatePanes();
	}

	public void DivideHorizontal(Point pPosition)
	{
		var west = GetWest(pPosition);
		var east = GetEast(pPosition);
		var division = new HorizontalDivision(pPosition.y);
		division.leftDivision = west;
		division.rightDivision = east;
		_divisions.Add(division);
		RecalculatePanes();
	}

	/// <summary>
	/// Returns the closest horizontal division strictly below the point (larger y) whose span
	/// strictly contains the point's x; with divisions at y 50 and 120 and a point at y 80, the one
	/// at 120 is returned. Null means the screen bottom applies. The other three searches mirror
	/// this.
	/// </summary>
	public HorizontalDivision GetSouth(Point pPosition)
	{
		HorizontalDivision s = null;
		foreach (Division d in _divisions)
		{
			if (d is HorizontalDivision hd)
			{
				if (pPosition.y < hd.y)
				{
					if (s == null || hd.y < s.y)
					{
						if (hd.leftDivision == null || hd.leftDivision.x < pPosition.x)
						{
							if (hd.rightDivision == null || hd.rightDivision.x > pPosition.x)
							{
								s = hd;
							}
						}
					}
				}
			}
		}
		return s;
	}

	public HorizontalDivision GetNorth(Point pPosition)
	{
		HorizontalDivision n = null;
		foreach (Division d in _divisions)
		{
			if (d is HorizontalDivision hd)
			{
				if (pPosition.y > hd.y)
				{
					if (n == null || hd.y > n.y)
					{
						if (hd.leftDivision == null || hd.leftDivision.x < pPosition.x)
						{
							if (hd.rightDivision == null || hd.rightDivision.x > pPosition.x)
							{
								n = hd;
							}
						}
					}
				}
			}
		}
		return n;
	}

	public VerticalDivision GetWest(Point pPosition)
	{
		VerticalDivision w = null;
		foreach (Division d in _divisions)
		{
			if (d is VerticalDivision vd)
			{
				if (pPosition.x > vd.x)
				{
					if (w == null || vd.x > w.x)
					{
						if (vd.topDivision == null || vd.topDivision.y < pPosition.y)
						{
							if (vd.bottomDivision == null || vd.bottomDivision.y > pPosition.y)
							{
								w = vd;
							}
						}
					}
				}
			}
		}
		return w;
	}

	public VerticalDivision GetEast(Point pPosition)
	{
		VerticalDivision e = null;
		foreach (Division d in _divisions)
		{
			if (d is VerticalDivision vd)
			{
				if (pPosition.x < vd.x)
				{
					if (e == null || vd.x < e.x)
					{
						if (vd.topDivision == null || vd.topDivision.y < pPosition.y)
						{
							if (vd.bottomDivision == null || vd.bottomDivision.y > pPosition.y)
							{
								e = vd;
							}
						}
					}
				}
			}
		}
		return e;
	}

	/// <summary>
	/// Set on a mouse press over a division, cleared on release.
	/// </summary>
	private Division _dragDivision;
	/// <summary>
	/// Reset to Normal each Update and read by RenderLayer to pick the cursor frame.
	/// </summary>
	public static EditorCursor cursor;

	public override void Initialize()
	{
		base.Initialize();
	}

	public override void Update()
	{
		cursor = EditorCursor.Normal;
		if (_dragDivision != null)
		{
			// Other divisions hold a reference to this object, not its coordinate, so their bounds
			// follow it as it moves.
			if (_dragDivision is HorizontalDivision)
			{
				cursor = EditorCursor.VerticalResize;
				(_dragDivision as HorizontalDivision).y = (int)Mouse.y;
			}
			else
			{
				cursor = EditorCursor.HorizontalResize;
				(_dragDivision as VerticalDivision).x = (int)Mouse.x;
			}
			RecalculatePanes();
			// The position is applied before the release check, so the release frame still moves
			// the division.
			if (Mouse.left == InputState.Released)
			{
				_dragDivision = null;
			}
		}
		else
		{
			Division overDivision = null;
			foreach (Division d in _divisions)
			{
				if (d is HorizontalDivision hd)
				{
					// Within 2 pixels of the line and inside its span; if several match, the last
					// in the list wins.
					if (Mouse.x > hd.left && Mouse.x < hd.right && Math.Abs(Mouse.y - hd.y) < 2)
					{
						cursor = EditorCursor.VerticalResize;
						overDivision = hd;
					}
				}
				else
				{
					VerticalDivision vd = d as VerticalDivision;
					if (Mouse.y > vd.top && Mouse.y < vd.bottom && Math.Abs(Mouse.x - vd.x) < 2)
					{
						cursor = EditorCursor.HorizontalResize;
						overDivision = vd;
					}
				}
			}
			if (overDivision != null && Mouse.left == InputState.Pressed)
			{
				_dragDivision = overDivision;
			}
			else
			{
				// Needs the button held and D pressed in the same frame; left cuts vertically,
				// right horizontally.
				if (Mouse.left == InputState.Down && Keyboard.Pressed(Keys.D))
				{
					DivideVertical((Point)Mouse.position);
				}
				if (Mouse.right == InputState.Down && Keyboard.Pressed(Keys.D))
				{
					DivideHorizontal((Point)Mouse.position);
				}
			}
			// The new pane is bounded by the divisions around the mouse and initialised before
			// joining the update and render lists.
			if (Keyboard.Pressed(Keys.P))
			{
				var p = new FilePane();
				p.north = GetNorth((Point)Mouse.position);
				p.south = GetSouth((Point)Mouse.position);
				p.west = GetWest((Point)Mouse.position);
				p.east = GetEast((Point)Mouse.position);
				p.System_Initialize();
				_panes.Add(p);
			}
		}
		foreach (Pane p in _panes)
		{
			p.System_Update();
		}
		base.Update();
	}

	public static int screenLeft
	{
		get
		{
			return 0;
		}
	}
	public static int screenRight
	{
		get
		{
			return (int)Layer.UI.width - 1;
		}
	}
	public static int screenTop
	{
		get
		{
			return 0;
		}
	}
	public static int screenBottom
	{
		get
		{
			return (int)Layer.UI.height - 1;
		}
	}

	// gets a pane based on a single point
	public Rectangle GetPane(Point pPosition)
	{
		// An off-screen point yields an all-zero rectangle, which RecalculatePanes rejects by its
		// zero width.
		if (pPosition.x < screenLeft
			|| pPosition.y < screenTop
			|| pPosition.x > screenRight
			|| pPosition.y > screenBottom)
		{
			return new Rectangle(0, 0, 0, 0);
		}

		var n = GetNorth(pPosition);
		var s = GetSouth(pPosition);
		var w = GetWest(pPosition);
		var e = GetEast(pPosition);

		Rectangle r = new Rectangle();

		// Each side takes the nearest division there, or the screen edge when none exists.
		if (n != null)
			r.top = n.y;
		else
			r.top = screenTop;
		if (s != null)
			r.bottom = s.y;
		else
			r.bottom = screenBottom;
		if (w != null)
			r.left = w.x;
		else
			r.left = screenLeft;
		if (e != null)
			r.right = e.x;
		else
			r.right = screenRight;
		return r;
	}

	public override void RenderLayer(Layer pLayer)
	{
		if (pLayer == Layer.Background)
		{
			foreach (Division d in _divisions)
			{
				d.Render();
			}
			foreach (Pane p in _panes)
			{
				p.System_Render();
			}
		}
		else if (pLayer == Layer.UI)
		{
			Draw.Sprite(
				(Sprite)("engine/editor/cursor" + 
				":(10, 10)" + 
				", f(" + (int)cursor + ")" + 
				(cursor == EditorCursor.EditText ? ",s(0.5)" : "")),
				Mouse.position + EditorBase.cursorOffsets[cursor], 1000);
		}
		base.RenderLayer(pLayer);
	}
}
