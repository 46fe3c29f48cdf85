/*
 * Implements the main level editing view: each frame, Update turns mouse and keyboard input into
 * tile and thing edits, and BeginRendering draws the grid, tile layers, placed things, placement
 * previews and the selection box. The pencil tool paints or erases tiles on tab 0, and places,
 * drags or deletes things on the other tab. The selection tool, which holding Ctrl also switches
 * to for a while, box-selects, moves, copies, cuts, pastes and deletes. Both methods share _state,
 * _selection, _selectionMoveOffset and _selectionDrag. During a move, rendering only shows the
 * selected items at their offset; Update writes the new positions and undo actions when the button
 * is released.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class LevelViewport : LevelEditorViewport
{
	/// <summary>
	/// None is idle; MakingSelection lasts while a box is dragged and MovingSelection while
	/// selected items are dragged. Update ends both on left mouse release.
	/// </summary>
	private enum LVState
	{
		None,
		MakingSelection,
		MovingSelection
	}

	/// <summary>
	/// Clipboard for Ctrl+C, X and V. Copy stores serialized duplicates and cut stores the removed
	/// objects themselves. Paste adds fresh duplicates, so the same clipboard can be pasted again.
	/// </summary>
	private List<object> _copiedSelection = new List<object>();
	/// <summary>
	/// Holds PlacedTile and Thing objects mixed; rendering checks it with Contains to lift and
	/// outline members.
	/// </summary>
	private List<object> _selection = new List<object>();
	/// <summary>
	/// Items kept from before a Shift box drag, used by the MakingSelection step in Update.
	/// </summary>
	private List<object> _additionalSelection = new List<object>();

	private LevelViewport.LVState _state;

	/// <summary>
	/// Tool to restore when a Ctrl switch to the selection tool ends; -1 means no switch is
	/// pending.
	/// </summary>
	private int _returnTool = -1;

	/// <summary>
	/// True from a left press on the tile tab until its release while painting tiles.
	/// </summary>
	private bool _placing;

	/// <summary>
	/// True from a right press on a tile until its release while erasing tiles.
	/// </summary>
	private bool _removing;

	/// <summary>
	/// Set when the tile being placed is opaque in its tileset's transparency map, so painting
	/// replaces the tile below instead of stacking on it.
	/// </summary>
	private bool _nonTransparentPlace;

	/// <summary>
	/// Stack depth under the cursor at the press; a held button only paints or erases over cells
	/// with this same depth.
	/// </summary>
	private int _multiHoverLayer;

	private PlacedTile _hover;

	/// <summary>
	/// Where the selection box started; the opposite corner is the current mouse position.
	/// </summary>
	public Vec2 _selectionDrag;

	/// <summary>
	/// Mouse position when a move of the selection started; its snapped difference to the current
	/// mouse is the move offset.
	/// </summary>
	private Vec2 _selectionMoveOffset;

	private Thing _hoverThing;

	/// <summary>
	/// True while Alt places or drags things at the raw mouse position instead of on the tile grid.
	/// </summary>
	private bool _noSnap;

	/// <summary>
	/// Duplicate of a clicked thing made by the eyedropper; while set it overrides the editor's
	/// placement thing.
	/// </summary>
	public Thing eyeDropperThing;

	/// <summary>
	/// Set when a right press only deselects the selected thing, so the same held right button does
	/// not go on to delete hovered things.
	/// </summary>
	private bool _deselectingClick;

	/// <summary>
	/// Mouse position at the press on a thing; the drag starts only once the mouse is more than 3
	/// units from it.
	/// </summary>
	private Vec2 _thingClickMousePos;

	/// <summary>
	/// Offset from the mouse to the thing's position at the press, keeping the grab point under the
	/// cursor while dragging.
	/// </summary>
	private Vec2 _thingDragOffset;

	/// <summary>
	/// While true, BeginRendering moves selectedThing with the mouse.
	/// </summary>
	private bool _draggingThing;

	/// <summary>
	/// True when the current left press started on a thing; a drag cannot begin without it.
	/// </summary>
	private bool _hoverClick;

	/// <summary>
	/// Thing picked by a click with the pencil tool and outlined in light blue. BeginRendering
	/// clears it whenever the selection tool is active.
	/// </summary>
	public Thing selectedThing;

	/// <summary>
	/// Coordinates are swapped so width and height are never negative: a start of (40, 10) with the
	/// mouse at (10, 30) gives (10, 10) with size 30 by 20.
	/// </summary>
	public Rectangle selectionRectangle
	{
		get
		{
			Vec2 corner = this._selectionDrag;
			Vec2 oppositeCorner = this.mousePosition;
			if (corner.x > oppositeCorner.x)
			{
				float swapX = corner.x;
				corner.x = oppositeCorner.x;
				oppositeCorner.x = swapX;
			}
			if (corner.y > oppositeCorner.y)
			{
				float swapY = corner.y;
				corner.y = oppositeCorner.y;
				oppositeCorner.y = swapY;
			}
			return new Rectangle(corner.x, corner.y, oppositeCorner.x - corner.x, oppositeCorner.y - corner.y);
		}
	}

	/// <summary>
	/// Thing previewed and created by the pencil on the object tab: the eyedropper copy if one is
	/// set, else the editor's choice.
	/// </summary>
	public Thing selectedPlacementThing
	{
		get
		{
			if (this.eyeDropperThing == null)
			{
				return this._editor.selectedPlacementThing;
			}
			return this.eyeDropperThing;
		}
	}

	/// <summary>
	/// Sets a light gray color and a depth 10 above the UI layer.
	/// </summary>
	public LevelViewport(EditorBase pEditor, string pName, Point pPosition, Point pSize) : base(pEditor, pName, pPosition, pSize)
	{
		this.color = new Color(199, 199, 199);
		this.depth = Layer.UI.depth + 10f;
		this._renderTargetToScreen = false;
	}

	/// <summary>
	/// Commits selected tiles into the level. A tile whose entry in its texture's transparency map
	/// is false first has every tile at its position removed, so an opaque tile replaces what lies
	/// under it. The map is built first when missing or made for another grid size. Things in the
	/// selection are not touched. With pClear false the selection survives, which a finished move
	/// relies on.
	/// </summary>
	public void PlopSelection(bool pClear = true)
	{
		foreach (object selected in this._selection)
		{
			if (selected is PlacedTile)
			{
				PlacedTile tile = selected as PlacedTile;
				this._nonTransparentPlace = false;
				if (tile.texture._transparencyMap == null || tile.texture._transparencyGridSize != this._editor.tileGridSize)
				{
					tile.texture.CalculateTransparency(this._editor.tileGridSize);
				}
				if (!tile.texture._transparencyMap[tile.tile])
				{
					this._editor.RemoveTiles(tile.position, null);
				}
				this._editor.AddTile(tile, null);
			}
		}
		if (pClear)
		{
			this._selection.Clear();
		}
	}

	public override void BeginRendering()
	{
		base.BeginRendering();
		// Level size in pixels: the cell count times the grid size on each axis.
		Vec2 maxXMaxY = new Vec2(this._editor.level.info.levelSize.x * this._editor.level.info.gridSize.x, this._editor.level.info.levelSize.y * this._editor.level.info.gridSize.y);
		// The repeat counts come out to levelSize.x / 2 and levelSize.y / 2, for example 20 by 15
		// for a 40 by 30 level. Depth -100000 keeps the grid under everything else.
		Draw.Repeating("engine/leveleditor/levelGrid", Vec2.Zero, maxXMaxY, Color.White, 0f, Vec2.Zero, maxXMaxY.x / this._editor.level.info.gridSize.x / 2f, maxXMaxY.y / this._editor.level.info.gridSize.y / 2f, -100000);
		Draw.Rect(new Vec2(-1f, -1f), new Vec2(this._editor.level.info.gridSize.x * this._editor.level.info.levelSize.x, this._editor.level.info.gridSize.y * this._editor.level.info.levelSize.y), LevelEditor.GridGray, 1, false, 1f);
		Vec2 snappedMouse = Math.Snap(this.mousePosition, this._editor.tileGridSize.x, this._editor.tileGridSize.y);
		// Each tile layer gets its own depth band (-2, 0, 2 and so on), with outlines at +1 and
		// selected tiles at +2, so a selected tile draws above its layer.
		int layerDepth = -2;
		int layerIndex = 0;
		foreach (KeyValuePair<string, List<PlacedTile>> layer in this._editor.allTiles)
		{
			// With the editor eye on, only the selected layer is drawn. Depth and index still
			// advance past hidden layers, so every layer keeps its depth.
			if (!this._editor._editorEye || this._editor._selectedLayer == layerIndex)
			{
				foreach (PlacedTile tile in layer.Value)
				{
					bool selected = this._selection.Contains(tile);
					Vec2 drawPosition = tile.position;
					// During a move, selected tiles are drawn shifted by the snapped mouse travel
					// since the press; their stored positions only change on release in Update.
					if (selected && this._state == LevelViewport.LVState.MovingSelection)
					{
						Vec2 snappedOffset = Math.Snap(this._selectionMoveOffset, this._editor.tileGridSize.x, this._editor.tileGridSize.y);
						Vec2 snappedMouseMove = Math.Snap(this.mousePosition, this._editor.tileGridSize.x, this._editor.tileGridSize.y);
						drawPosition = drawPosition - (snappedOffset - snappedMouseMove);
					}
					// The hovered tile gets an outline at depth 10 at its stored position.
					// Otherwise a hovered or selected tile is outlined at its drawn position, just
					// above its layer.
					if (tile == this._hover && !Draw.uiFocused)
					{
						Draw.Rect(new Vec2(tile.position.x - 1f, tile.position.y - 1f), new Vec2(tile.position.x + tile.grid.x, tile.position.y + tile.grid.y), Color.White, 10, false, 1f);
					}
					else if (tile == this._hover | selected)
					{
						Draw.Rect(new Vec2(drawPosition.x - 1f, drawPosition.y - 1f), new Vec2(drawPosition.x + tile.grid.x, drawPosition.y + tile.grid.y), Color.White, layerDepth + 1, false, 1f);
					}
					// Source cell in the tileset: the tile's column and row times its cell size.
					Rectangle? source = new Rectangle(tile.tileX * tile.grid.x, tile.tileY * tile.grid.y, tile.grid.x, tile.grid.y);
					Color tint;
					// Only tiles of the active layer on the tile tab keep full color; all others
					// are grayed.
					if (this._editor._selectedTab == 0 && layer.Key == this._editor._layers[this._editor._selectedLayer])
					{
						tint = Color.White;
					}
					else
					{
						tint = Color.Gray;
					}
					Draw.Tex2D(tile.texture.texture, drawPosition, source, tint, 0f, Vec2.Zero, Vec2.One, (selected ? layerDepth + 2 : layerDepth), false, false);
				}
			}
			layerDepth = layerDepth + 2;
			layerIndex++;
		}
		// With the selection tool active, the pencil's picked thing is cleared every frame.
		if (this._editor.selectedTool == LevelEditor.SelectionTool)
		{
			this.selectedThing = null;
		}
		foreach (Thing thing in this._editor.placedThings.all)
		{
			Vec2 drawPosition = thing.position;
			bool selected = this._selection.Contains(thing);
			if (selected && this._state == LevelViewport.LVState.MovingSelection)
			{
				Vec2 snappedOffset = Math.Snap(this._selectionMoveOffset, this._editor.tileGridSize.x, this._editor.tileGridSize.y);
				Vec2 snappedMouseMove = Math.Snap(this.mousePosition, this._editor.tileGridSize.x, this._editor.tileGridSize.y);
				Vec2 moveDelta = snappedOffset - snappedMouseMove;
				drawPosition = drawPosition - moveDelta;
			}
			// Holding F lifts things 100 depth units for this draw only. Depth and position are
			// restored after rendering, so the stored values stay unchanged.
			int depthBoost = 0;
			if (Keyboard.Down(Keys.F))
			{
				depthBoost = 100;
			}
			thing.depth = thing.depth + depthBoost;
			Vec2 originalPosition = thing.position;
			// The position is swapped to the draw position before rendering and outlining, so the
			// outline follows an item being moved.
			thing.position = drawPosition;
			thing.System_Do_EditorRender();
			thing.depth = thing.depth - depthBoost;
			if (this.selectedThing == thing)
			{
				Draw.Rect(thing.rect, Color.LightBlue, 100, false, 1f);
			}
			else if (selected)
			{
				Draw.Rect(thing.rect, Color.White, 100, false, 1f);
			}
			thing.position = originalPosition;
		}
		if (this._editor.selectedTool == LevelEditor.PencilTool)
		{
			if (this._hoverThing != null && this.selectedThing != this._hoverThing && !Draw.uiFocused)
			{
				Vec2 hoverTopLeft = this._hoverThing.tl;
				Vec2 hoverBottomRight = this._hoverThing.br;
				Draw.Rect(hoverTopLeft, hoverBottomRight, Color.White, 100, false, 1f);
			}
			if (this.selectedThing != null)
			{
				// Dragging is applied here, by writing the thing's position from the mouse during
				// rendering. Non-grid things are centered in the snapped cell; grid things get
				// their bottom-left at the snapped corner plus one tile height in y.
				if (this._draggingThing)
				{
					if (this._noSnap)
					{
						this.selectedThing.position = this.mousePosition;
					}
					else if (!this.selectedThing.isGridObject)
					{
						// With 16-pixel tiles, a snapped point of (32, 48) puts a non-grid thing
						// at (40, 56).
						Vec2 snappedDrag = Math.Snap(this.mousePosition + this._thingDragOffset, this._editor.tileGridSize.x, this._editor.tileGridSize.y);
						this.selectedThing.position = snappedDrag + this._editor.tileGridSize.toVec2() / 2f;
					}
					else
					{
						this.selectedThing.bottomLeft = snappedMouse + new Vec2(0f, this._editor.tileGridSize.y);
					}
				}
			}
			else if (this._editor._selectedTab == 1 && this.inFocus && this.selectedPlacementThing != null)
			{
				Vec2 placePosition = snappedMouse;
				// No preview while a placed thing is hovered, matching Update, which only creates
				// things when nothing is hovered.
				if (this._hoverThing == null)
				{
					if (!this._noSnap)
					{
						if (!this.selectedPlacementThing.isGridObject)
						{
							this.selectedPlacementThing.position = placePosition + this._editor.tileGridSize.toVec2() / 2f;
							this.selectedPlacementThing.System_Do_EditorRender();
						}
						else
						{
							this.selectedPlacementThing.bottomLeft = placePosition + new Vec2(0f, this._editor.tileGridSize.y);
							this.selectedPlacementThing.System_Do_EditorRender();
						}
					}
					else
					{
						this.selectedPlacementThing.position = this.mousePosition;
						this.selectedPlacementThing.System_Do_EditorRender();
					}
				}
			}
		}
		// Tile tab preview of what a left click would paint, hidden while painting or erasing.
		if (this._editor.selectedTool == LevelEditor.PencilTool && !this._removing && !this._placing && this._editor._selectedTab == 0 && this.inFocus)
		{
			// Without a multi-tile pick, only the single selected tile is previewed at the snapped
			// cursor.
			if (this._editor._tileWindow._selectedTiles.Count <= 0)
			{
				Draw.Tex2D(this._editor.tileset.texture, snappedMouse, new Rectangle(this._editor.selectedTileX * this._editor.tileGridSize.x, this._editor.selectedTileY * this._editor.tileGridSize.y, this._editor.tileGridSize.x, this._editor.tileGridSize.y), Color.White, 0f, Vec2.Zero, Vec2.One, 0, false, false);
			}
			else
			{
				// Multi-tile picks keep their tileset layout relative to the first picked tile:
				// with 16-pixel cells, tiles at columns 2 and 4 of one row draw 0 and 32 pixels
				// right of the cursor cell.
				int firstTileX = this._editor._tileWindow.GetTileX(this._editor._tileWindow._selectedTiles[0]);
				int firstTileY = this._editor._tileWindow.GetTileY(this._editor._tileWindow._selectedTiles[0]);
				foreach (int selectedTile in this._editor._tileWindow._selectedTiles)
				{
					int tileX = this._editor._tileWindow.GetTileX(selectedTile);
					int tileY = this._editor._tileWindow.GetTileY(selectedTile);
					Vec2 offset = new Vec2((tileX - firstTileX) * this._editor.tileGridSize.x, (tileY - firstTileY) * this._editor.tileGridSize.y);
					Draw.Tex2D(this._editor.tileset.texture, snappedMouse + offset, new Rectangle(tileX * this._editor.tileGridSize.x, tileY * this._editor.tileGridSize.y, this._editor.tileGridSize.x, this._editor.tileGridSize.y), Color.White, 0f, Vec2.Zero, Vec2.One, 0, false, false);
				}
			}
		}
		if (this._state == LevelViewport.LVState.MakingSelection)
		{
			// A translucent fill under a white outline.
			Draw.Rect(this.selectionRectangle.tl, this.selectionRectangle.br, Color.LightBlue * 0.4f, 5, true, 1f);
			Draw.Rect(this.selectionRectangle.tl, this.selectionRectangle.br, Color.White, 5, false, 1f);
		}
	}

	public override void Update()
	{
		base.Update();
		// _hover is recomputed every frame; the rest of the input is ignored unless the viewport
		// is focused and the UI unlocked.
		this._hover = null;
		if (this.inFocus && !Draw.uiLocked)
		{
			// Holding Ctrl while idle with another tool switches to the selection tool and
			// remembers the tool to return to.
			if (this._state == LevelViewport.LVState.None && this._editor.selectedTool != LevelEditor.SelectionTool && (Keyboard.Down(Keys.LeftControl) || Keyboard.Down(Keys.RightControl)))
			{
				this._returnTool = this._editor.selectedTool;
				this._editor.selectedTool = LevelEditor.SelectionTool;
			}
			if (this._editor.selectedTool != LevelEditor.SelectionTool)
			{
				// Only the pencil and selection tools act in this viewport; any other tool stops
				// here.
				if (this._editor.selectedTool != LevelEditor.PencilTool)
				{
					return;
				}
				bool eyeDropping = false;
				// On the object tab, Alt means free placement when nothing is hovered or a thing
				// is being dragged; otherwise it means eyedropper. _hoverThing still holds last
				// frame's hover here, because the object tab recomputes it further down. Once free
				// placement is on, it lasts until Alt is released.
				if ((Keyboard.Down(Keys.LeftAlt) || Keyboard.Down(Keys.RightAlt)) && !this._noSnap)
				{
					if (this._editor._selectedTab == 1 && (this._hoverThing == null || this._draggingThing))
					{
						this._noSnap = true;
					}
					else
					{
						eyeDropping = true;
						EditorBase.cursor = EditorCursor.EyeDropper;
					}
				}
				if (!Keyboard.Down(Keys.LeftAlt) && !Keyboard.Down(Keys.RightAlt))
				{
					this._noSnap = false;
				}
				if (this._editor._selectedTab == 0)
				{
					PlacedTile hoveredTile = null;
					int hoverLayer = -1;
					// Eyedropping takes focus from the viewport and locks the UI.
					if (eyeDropping)
					{
						this.inFocus = false;
						Draw.uiLocked = true;
					}
					// The last tile under the cursor, in list order, becomes _hover. hoverLayer
					// counts hits at the same position as the previous hit, minus one: -1 for an
					// empty cell, 0 for one tile, 1 for two stacked tiles.
					foreach (PlacedTile tile in this._editor.tiles)
					{
						if (this.mousePosition.x < tile.position.x || this.mousePosition.x >= tile.position.x + tile.grid.x || this.mousePosition.y < tile.position.y || this.mousePosition.y >= tile.position.y + tile.grid.y)
						{
							continue;
						}
						if (hoveredTile == null || hoveredTile != null && hoveredTile.position == tile.position)
						{
							hoverLayer++;
						}
						hoveredTile = tile;
						this._hover = hoveredTile;
					}
					Vec2 placePosition = Math.Snap(this.mousePosition, this._editor.tileGridSize.x, this._editor.tileGridSize.y);
					if (!this._placing && !this._removing)
					{
						if (Mouse.left == InputState.Pressed)
						{
							// The eyedropper takes the hovered tile's tileset and tile index and
							// drops any multi-tile pick.
							if (eyeDropping)
							{
								if (this._hover != null)
								{
									this._editor._selectedTileset = this._editor._tilesetSprites.IndexOf(this._hover.texture);
									this._editor.selectedTile = this._hover.tile;
									this._editor._tileWindow._selectedTiles.Clear();
								}
							}
							else
							{
								// An opaque selected tile pressed on an existing tile clears that
								// cell first and paints in replace mode, with the press depth
								// reset to -1. The index is checked against the map's size before
								// the lookup.
								this._nonTransparentPlace = false;
								if (this._hover != null)
								{
									if (this._editor.tileset._transparencyMap == null || this._editor.tileset._transparencyGridSize != this._editor.tileGridSize)
									{
										this._editor.tileset.CalculateTransparency(this._editor.tileGridSize);
									}
									if (this._editor.selectedTile < this._editor.tileset._transparencyMap.Count && !this._editor.tileset._transparencyMap[this._editor.selectedTile])
									{
										this._editor.RemoveTiles(this._hover.position, null);
										hoverLayer = -1;
										this._nonTransparentPlace = true;
									}
								}
								// The stack depth at the press decides which cells the held button
								// keeps affecting.
								this._multiHoverLayer = hoverLayer;
								this._placing = true;
							}
						}
						else if (Mouse.right == InputState.Pressed && this._hover != null)
						{
							this._multiHoverLayer = hoverLayer;
							this._removing = true;
						}
					}
					// A press on an empty cell records -1, so the stroke paints only empty cells
					// and never stacks on existing tiles. Replace mode also paints over cells
					// holding exactly one tile, removing that tile first.
					if (hoverLayer == this._multiHoverLayer || this._placing && this._nonTransparentPlace && hoverLayer == 0)
					{
						if (!this._placing)
						{
							// Erasing removes only the hovered tile, one per frame as the cursor
							// passes over cells.
							if (this._removing && this._hover != null)
							{
								this._editor.RemoveTile(this._hover, null);
							}
						}
						else if (this._editor._tileWindow._selectedTiles.Count <= 0)
						{
							if (this._nonTransparentPlace && this._hover != null)
							{
								this._editor.RemoveTiles(this._hover.position, null);
							}
							this._editor.AddTile(new PlacedTile()
							{
								position = placePosition,
								texture = this._editor.tileset,
								tile = this._editor.selectedTile,
								grid = this._editor.tileGridSize
							}, null);
						}
						else
						{
							// Each picked tile is placed at the same layout offset as in the
							// preview in BeginRendering.
							int firstTileX = this._editor._tileWindow.GetTileX(this._editor._tileWindow._selectedTiles[0]);
							int firstTileY = this._editor._tileWindow.GetTileY(this._editor._tileWindow._selectedTiles[0]);
							foreach (int selectedTile in this._editor._tileWindow._selectedTiles)
							{
								int tileX = this._editor._tileWindow.GetTileX(selectedTile);
								int tileY = this._editor._tileWindow.GetTileY(selectedTile);
								Vec2 offset = new Vec2((tileX - firstTileX) * this._editor.tileGridSize.x, (tileY - firstTileY) * this._editor.tileGridSize.y);
								if (this._nonTransparentPlace && this._hover != null)
								{
									this._editor.RemoveTiles(placePosition + offset, null);
								}
								this._editor.AddTile(new PlacedTile()
								{
									position = placePosition + offset,
									texture = this._editor.tileset,
									tile = selectedTile,
									grid = this._editor.tileGridSize
								}, null);
							}
						}
					}
					// Releasing a button ends its stroke.
					if (Mouse.left == InputState.Released)
					{
						this._placing = false;
					}
					if (Mouse.right == InputState.Released)
					{
						this._removing = false;
					}
				}
				else
				{
					// For any tab other than 0, hover is recomputed from scratch every frame.
					this._hover = null;
					this._hoverThing = null;
					Vec2 snappedMouse = Math.Snap(this.mousePosition, this._editor.tileGridSize.x, this._editor.tileGridSize.y);
					foreach (Thing thing in this._editor.placedThings.all)
					{
						bool hovered = false;
						// Non-grid things are hit-tested against their corner box, with the mouse
						// shifted by the offset between position and collision center. Grid things
						// are tested as one tile-sized cell starting one tile height before
						// bottomLeft in y, against the snapped mouse.
						if (!thing.isGridObject)
						{
							Vec2 center = thing.topLeft + thing.collisionSize / 2f;
							Vec2 centerOffset = thing.position - center;
							hovered = Mouse.Check(thing.topLeft, thing.bottomRight - thing.topLeft, this.mousePosition - centerOffset);
						}
						else
						{
							hovered = Mouse.Check(thing.bottomLeft + new Vec2(0f, -this._editor.tileGridSize.y), this._editor.tileGridSize.toVec2(), snappedMouse);
						}
						// Hover needs the object tab and focus; when things overlap, the last in
						// list order wins. A left press selects it and records where it was
						// grabbed.
						if (hovered && this._editor._selectedTab == 1 && this.inFocus)
						{
							this._hoverThing = thing;
							if (Mouse.left == InputState.Pressed && !eyeDropping)
							{
								this.selectedThing = thing;
								this._thingClickMousePos = this.mousePosition;
								this._thingDragOffset = thing.position - this.mousePosition;
								this._hoverClick = true;
							}
						}
					}
					if (eyeDropping)
					{
						// The eyedropper duplicates the hovered thing through serialization and
						// makes the copy the placement thing, ending this frame's input.
						if (this._hoverThing != null && Mouse.left == InputState.Pressed)
						{
							this.eyeDropperThing = LevelEditor.LoadThing(this._hoverThing.System_Do_Serialize());
							this._editor.SelectPlacementThing(this.eyeDropperThing);
							return;
						}
					}
					else
					{
						// Without a selected thing, a held left button creates a new placement
						// thing on every frame in which no placed thing is under the cursor, using
						// the same snap rules as dragging.
						if (this.selectedThing == null)
						{
							if (this.selectedPlacementThing != null)
							{
								this.selectedPlacementThing.GetPreview();
								Vec2 placePosition = snappedMouse;
								if (Mouse.left == InputState.Down && this._hoverThing == null)
								{
									Thing newThing = LevelEditor.CreateThing(this.selectedPlacementThing.GetType());
									if (this._noSnap)
									{
										newThing.position = this.mousePosition;
									}
									else if (!newThing.isGridObject)
									{
										newThing.position = placePosition + this._editor.tileGridSize.toVec2() / 2f;
									}
									else
									{
										newThing.bottomLeft = placePosition + new Vec2(0f, this._editor.tileGridSize.y);
									}
									this._editor.AddThing(newThing);
								}
							}
							// A held right button deletes each hovered thing, unless this right
							// press began by deselecting; _deselectingClick is cleared once the
							// button is up.
							if (Mouse.right != InputState.Down)
							{
								if (this._deselectingClick)
								{
									this._deselectingClick = false;
								}
							}
							else if (Mouse.right == InputState.Down && !this._deselectingClick && this._hoverThing != null)
							{
								this._editor.RemoveThing(this._hoverThing);
								if (this.selectedThing == this._hoverThing)
								{
									this.selectedThing = null;
								}
							}
						}
						else if (Mouse.right == InputState.Pressed && this.inFocus)
						{
							this.selectedThing = null;
							this._draggingThing = false;
							this._deselectingClick = true;
						}
						// A plain click selects a thing without nudging it, because dragging needs
						// a press that started on the thing and more than 3 units of mouse travel.
						if (Mouse.left == InputState.Down && this.inFocus && this._hoverClick && (this._thingClickMousePos - this.mousePosition).length > 3f)
						{
							this._draggingThing = true;
						}
						if (Mouse.left == InputState.Released && this.inFocus)
						{
							this._draggingThing = false;
							this._hoverClick = false;
						}
					}
				}
			}
			else
			{
				// Selection tool while idle: shortcuts, Delete, and the presses that start a box
				// or a move.
				if (this._state == LevelViewport.LVState.None)
				{
					if (Keyboard.Down(Keys.LeftControl) || Keyboard.Down(Keys.RightControl))
					{
						if (Keyboard.Pressed(Keys.A))
						{
							// Select all commits the current selection first, then selects every
							// tile or every thing, depending on the tab.
							this.PlopSelection(true);
							if (this._editor._selectedTab == 0)
							{
								foreach (PlacedTile tile in this._editor.tiles)
								{
									this._selection.Add(tile);
								}
							}
							else if (this._editor._selectedTab == 1)
							{
								foreach (Thing thing in this._editor.placedThings.all)
								{
									this._selection.Add(thing);
								}
							}
						}
						else if (Keyboard.Pressed(Keys.C))
						{
							// Copy stores duplicates made by a serialization round trip, so later
							// edits to the originals do not change the clipboard.
							this._copiedSelection.Clear();
							foreach (object selected in this._selection)
							{
								if (selected is PlacedTile)
								{
									Data tileData = (selected as PlacedTile).Serialize(this._editor);
									this._copiedSelection.Add(PlacedTile.Deserialize(tileData, this._editor._tileContainer));
								}
								else if (selected is Thing)
								{
									Thing copiedThing = LevelEditor.LoadThing((selected as Thing).System_Do_Serialize());
									this._copiedSelection.Add(copiedThing);
								}
							}
						}
						else if (Keyboard.Pressed(Keys.X))
						{
							// Cut puts the removed objects themselves on the clipboard and empties
							// the selection.
							this._copiedSelection.Clear();
							foreach (object selected in this._selection)
							{
								if (selected is PlacedTile)
								{
									this._copiedSelection.Add(selected);
									this._editor.RemoveTile(selected as PlacedTile, null);
								}
								else if (selected is Thing)
								{
									this._copiedSelection.Add(selected);
									this._editor.RemoveThing(selected as Thing);
								}
							}
							this._selection.Clear();
						}
						else if (Keyboard.Pressed(Keys.V) && this._copiedSelection.Count > 0)
						{
							// Paste adds a fresh duplicate of each clipboard entry, shifted one
							// grid cell in x and y, and selects the duplicates. The clipboard
							// stays unchanged, so every paste lands at the same offset from the
							// copied positions.
							this.PlopSelection(true);
							foreach (object copied in this._copiedSelection)
							{
								if (copied is PlacedTile)
								{
									PlacedTile pastedTile = copied as PlacedTile;
									pastedTile = PlacedTile.Deserialize(pastedTile.Serialize(this._editor), this._editor._tileContainer);
									pastedTile.position.x += this._editor.tileGridSize.x;
									pastedTile.position.y += this._editor.tileGridSize.y;
									this._editor.AddTile(pastedTile, null);
									this._selection.Add(pastedTile);
								}
								else if (copied is Thing)
								{
									Thing pastedThing = copied as Thing;
									pastedThing = LevelEditor.LoadThing(pastedThing.System_Do_Serialize());
									pastedThing.x += this._editor.tileGridSize.x;
									pastedThing.y += this._editor.tileGridSize.y;
									this._editor.AddThing(pastedThing);
									this._selection.Add(pastedThing);
								}
							}
						}
					}
					// Delete removes every selected item, then returns to the tool Ctrl switched
					// from, if any.
					if (Keyboard.Pressed(Keys.Delete))
					{
						foreach (object selected in this._selection)
						{
							if (selected is PlacedTile)
							{
								this._editor.RemoveTile(selected as PlacedTile, null);
							}
							else if (selected is Thing)
							{
								this._editor.RemoveThing(selected as Thing);
							}
						}
						this._selection.Clear();
						if (this._returnTool >= 0)
						{
							this._editor.selectedTool = this._returnTool;
							this._returnTool = -1;
						}
						Draw.uiLocked = true;
					}
					// Letting go of Ctrl with nothing selected returns to the previous tool; with
					// items selected, the selection tool stays active.
					if ((Keyboard.Released(Keys.LeftControl) || Keyboard.Released(Keys.RightControl)) && this._selection.Count == 0 && this._returnTool >= 0)
					{
						this._editor.selectedTool = this._returnTool;
						this._returnTool = -1;
						Draw.uiLocked = true;
					}
					// A press on a selected item without Shift starts moving the selection; any
					// other press starts a new box.
					if (Mouse.left == InputState.Pressed)
					{
						object clicked = null;
						foreach (object selected in this._selection)
						{
							if (selected is PlacedTile && Collision.Point(this.mousePosition, (selected as PlacedTile).rect))
							{
								clicked = selected;
								break;
							}
							if (selected is Thing && Collision.Point(this.mousePosition, (selected as Thing).rect))
							{
								clicked = selected;
								break;
							}
						}
						if (clicked != null && !Keyboard.Down(Keys.LeftShift) && !Keyboard.Down(Keys.RightShift))
						{
							this._state = LevelViewport.LVState.MovingSelection;
							this._selectionMoveOffset = this.mousePosition;
						}
						else
						{
							this._state = LevelViewport.LVState.MakingSelection;
							this._selectionDrag = this.mousePosition;
						}
					}
					// A right press commits and clears the selection; if Ctrl had switched tools,
					// it also switches back and skips the rest of the frame.
					if (Mouse.right == InputState.Pressed)
					{
						this.PlopSelection(true);
						if (this._returnTool >= 0)
						{
							this._editor.selectedTool = this._returnTool;
							this._returnTool = -1;
							Draw.uiLocked = true;
							return;
						}
					}
				}
				if (this._state == LevelViewport.LVState.MakingSelection)
				{
					Draw.uiLocked = true;
					// With Shift held, the selection at the press is kept and the box adds to it.
					// The box contents are rebuilt every frame, so shrinking the box removes items
					// again. The kept items are skipped in the box pass and appended at the end,
					// so nothing is listed twice.
					if (Keyboard.Down(Keys.LeftShift) || Keyboard.Down(Keys.RightShift))
					{
						if (Mouse.left == InputState.Pressed)
							this._additionalSelection = new List<object>(this._selection);
					}
					else
					{
						this._additionalSelection.Clear();
					}
					this._selection.Clear();
					if (this._editor._selectedTab == 0)
					{
						// Tiles are tested against the box by their rect and things by their
						// previewRect.
						foreach (PlacedTile tile in this._editor.tiles)
						{
							if (!Collision.Rect(this.selectionRectangle, tile.rect) || this._additionalSelection.Contains(tile))
							{
								continue;
							}
							this._selection.Add(tile);
						}
					}
					else if (this._editor._selectedTab == 1)
					{
						foreach (Thing thing in this._editor.placedThings.all)
						{
							if (!Collision.Rect(this.selectionRectangle, thing.previewRect) || this._additionalSelection.Contains(thing))
							{
								continue;
							}
							this._selection.Add(thing);
						}
					}
					// Release returns to idle, but the kept items are still appended in this
					// frame.
					if (Mouse.left == InputState.Released)
					{
						this._state = LevelViewport.LVState.None;
					}
					this._selection.AddRange(this._additionalSelection);
				}
				if (this._state == LevelViewport.LVState.MovingSelection)
				{
					Draw.uiLocked = true;
					// The move is applied on release. For a snapped press at (16, 16) and a
					// snapped mouse at (48, 32), the delta is (-32, -16) and every item moves by
					// (32, 16). Each move is recorded as an action whose two delegates subtract
					// and add that delta.
					if (Mouse.left == InputState.Released)
					{
						foreach (object selected in this._selection)
						{
							Vec2 snappedOffset = Math.Snap(this._selectionMoveOffset, this._editor.tileGridSize.x, this._editor.tileGridSize.y);
							Vec2 snappedMouse = Math.Snap(this.mousePosition, this._editor.tileGridSize.x, this._editor.tileGridSize.y);
							Vec2 moveDelta = snappedOffset - snappedMouse;
							if (selected is PlacedTile)
							{
								PlacedTile movedTile = selected as PlacedTile;
								movedTile.position = movedTile.position - moveDelta;
								this._editor.currentActionList.Add(new EditorAction<PlacedTile, Vec2>((PlacedTile t, Vec2 p) => t.position = t.position - p, (PlacedTile t, Vec2 p) => t.position = t.position + p, selected as PlacedTile, moveDelta));
							}
							else if (selected is Thing)
							{
								Thing movedThing = selected as Thing;
								movedThing.position = movedThing.position - moveDelta;
								this._editor.currentActionList.Add(new EditorAction<Thing, Vec2>((Thing t, Vec2 p) => t.position = t.position - p, (Thing t, Vec2 p) => t.position = t.position + p, selected as Thing, moveDelta));
							}
						}
						// Tiles are committed with the selection kept, so the moved items stay
						// selected.
						this.PlopSelection(false);
						this._state = LevelViewport.LVState.None;
					}
				}
			}
		}
	}
}
