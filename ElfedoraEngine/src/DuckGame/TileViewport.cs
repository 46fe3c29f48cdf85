/*
 * Editor panel that draws the current tileset sheet over a background grid and lets the user pick
 * tiles from it. Tile indices run row by row, and the number of columns is the sheet width divided
 * by the editor's tile grid width. Update turns a click into selectedTile and a drag into a list
 * of indices with a bounding box. With the pencil tool, holding Alt moves the cursor onto the
 * selected tile. BeginRendering draws the grid, sheet, hover cell and selection outlines from that
 * state.
 */
using System;
using System.Collections.Generic;

namespace DuckGame {
    public class TileViewport : LevelEditorViewport {
        public int selectedTile;

        private Vec2 _oldMousePos;

        private bool _pickingTile;

        private bool _dragSelecting;

        public Vec2 _selectionDrag;

        public int selectedTileX {
            get {
                return GetTileX(selectedTile);
            }
        }

        public int selectedTileY {
            get {
                return GetTileY(selectedTile);
            }
        }

        /// <summary>
        /// Converts an index to its column. A 64-pixel sheet with a 16-pixel grid has 4 columns, so
        /// tile 9 is column 1 and, through GetTileY, row 2. A sheet narrower than one cell returns
        /// 0 instead of dividing by zero.
        /// </summary>
        public int GetTileX(int pTile) {
            int columns = tileset.width / _editor.tileGridSize.x;
            if ( columns == 0 )
                return 0;
            return pTile % columns;
        }

        public int GetTileY(int pTile) {
            int columns = tileset.width / _editor.tileGridSize.x;
            if (columns == 0)
                return 0;
            return pTile / columns;
        }

        /// <summary>
        /// Indices from a drag selection, numbered row by row like selectedTile. The list is
        /// rebuilt every drag frame and cleared by a new click or a right click.
        /// </summary>
        public List<int> _selectedTiles = new List<int>();

        /// <summary>
        /// Bounding cell corners of the drag selection, in sheet pixels; Update reseeds them to
        /// far-off values before each rebuild so the first hit cell replaces them.
        /// </summary>
        private Vec2 _tileSelectTL = new Vec2(99999f, 99999f);

        private Vec2 _tileSelectBR;

        private Sprite _defaultTileset = "engine/notexture";

        public TileViewport( EditorBase pEditor, string pName, Point pPosition, Point pSize ) : base( pEditor, pName, pPosition, pSize ) {
            color = new Color(199, 199, 199);
            depth = Layer.UI.depth + 10f;
            _renderTargetToScreen = false;
        }

        public Rectangle selectionRectangle {
            get {
                // The drag start and the current mouse position are swapped per axis so width and
                // height are never negative. Dragging from (40,30) to (10,50) gives x 10, y 30,
                // width 30 and height 20.
                Vec2 tL = _selectionDrag;
                Vec2 bR = mousePosition;
                if (tL.x > bR.x) {
                    float x = tL.x;
                    tL.x = bR.x;
                    bR.x = x;
                }
                if (tL.y > bR.y) {
                    float y = tL.y;
                    tL.y = bR.y;
                    bR.y = y;
                }
                return new Rectangle(tL.x, tL.y, bR.x - tL.x, bR.y - tL.y);
            }
        }

        public override void Update() {
            if (inFocus) {
                // The snapped cell corner is offset by -1; the +1 in the click handling below
                // removes that offset before dividing by the grid size.
                Vec2 cellCorner = Math.Snap(mousePosition, _editor.tileGridSize.x, _editor.tileGridSize.y) + new Vec2(-1f, -1f);
                if (_dragSelecting) {
                    // While dragging, every sheet cell is tested against selectionRectangle each
                    // frame.
                    _selectedTiles.Clear();
                    _tileSelectTL = new Vec2(99999f, 99999f);
                    _tileSelectBR = new Vec2(-99999f, -99999f);
                    for (int tY = 0; tY < tileset.height / _editor.tileGridSize.y; ++tY) {
                        for (int tX = 0; tX < tileset.width / _editor.tileGridSize.x; ++tX) {
                            Vec2 cell = new Vec2(_editor.tileGridSize.x * tX, _editor.tileGridSize.y * tY);
                            if (Collision.Rect(selectionRectangle, new Rectangle(cell.x, cell.y, _editor.tileGridSize.x, _editor.tileGridSize.y))) {
                                _selectedTiles.Add(tY * (tileset.width / _editor.tileGridSize.x) + tX);
                                // Cells are scanned row by row. A hit cell becomes the top-left
                                // corner if it lies left of or above it, and the bottom-right
                                // corner if it lies right of or below it.
                                if (cell.x < _tileSelectTL.x || cell.y < _tileSelectTL.y)
                                    _tileSelectTL = cell;
                                if (cell.x > _tileSelectBR.x || cell.y > _tileSelectBR.y)
                                    _tileSelectBR = cell;
                            }
                        }
                    }
                    if (Mouse.left == InputState.Released)
                        _dragSelecting = false;
                }
                else {
                    // Only clicks strictly inside the sheet select a tile or start a drag.
                    if (mousePosition.x > 0f && mousePosition.x < tileset.width && (mousePosition.y > 0f && mousePosition.y < tileset.height)) {
                        if (Mouse.left == InputState.Pressed) {
                            _selectedTiles.Clear();
                            // For a corner of (32,16) with a 16-pixel grid this gives column 2 and
                            // row 1; on a 64-wide sheet that is tile 2 + 1*4 = 6.
                            int column = (int)((cellCorner.x + 1.0) / _editor.tileGridSize.x);
                            int row = (int)((cellCorner.y + 1.0) / _editor.tileGridSize.y);
                            selectedTile = column + row * (tileset.w / _editor.tileGridSize.x);
                            // The press point becomes the drag start.
                            _selectionDrag = mousePosition;
                        }
                        // A drag selection starts only after the rectangle grows past 3 pixels on
                        // either side while the click that began in this panel is still held.
                        if (_frameClicked && Mouse.left == InputState.Dragging && (selectionRectangle.width > 3f || selectionRectangle.height > 3f))
                            _dragSelecting = true;
                    }
                    if (Mouse.right == InputState.Pressed)
                        _selectedTiles.Clear();
                }
                if (_editor.selectedTool == LevelEditor.PencilTool) {
                    if (!_pickingTile && (Keyboard.Pressed(Keys.LeftAlt) || Keyboard.Pressed(Keys.RightAlt))) {
                        _oldMousePos = Mouse.position;
                        // Pixel position of selectedTile in the sheet; tile 6 on a 4-column sheet
                        // with a 16-pixel grid is at (32, 16).
                        float tileX = selectedTile % (tileset.width / _editor.tileGridSize.x) * _editor.tileGridSize.x;
                        float tileY = selectedTile / (tileset.width / _editor.tileGridSize.x) * _editor.tileGridSize.y;
                        Vec2 tilePosition = new Vec2(tileX, tileY);
                        // Moves the cursor to the centre of that tile on screen, applying the same
                        // viewPosition*4 offset that mousePosition subtracts.
                        Mouse.positionScreen = camera.transformWorldVector(tilePosition) + new Vec2(_viewPosition.x, _viewPosition.y) * 4f + new Vec2(_editor.tileGridSize.x / 2, _editor.tileGridSize.y / 2);
                        _pickingTile = true;
                    }
                    // Once both Alt keys are up, the cursor returns to where it was before
                    // picking.
                    if (_pickingTile && !Keyboard.Down(Keys.LeftAlt) && !Keyboard.Down(Keys.RightAlt)) {
                        Mouse.position = _oldMousePos;
                        _pickingTile = false;
                    }
                }
            }
            base.Update();
        }

        public Sprite tileset {
            get {
                // With one or fewer loaded tileset entries, or a negative selection, the
                // placeholder sprite is shown.
                if (_editor._tilesetSprites.Count <= 1 || _editor._selectedTileset < 0)
                    return _defaultTileset;
                return _editor._tilesetSprites[_editor._selectedTileset];
            }
        }

        public override void BeginRendering() {
            base.BeginRendering();
            Vec2 position = camera.position;
            // The grid origin is moved back to a multiple of two cells so the repeated grid
            // texture stays aligned as the camera moves. With a 16-pixel grid, camera x 70 leaves
            // 6, so the origin is 64.
            position.x %= _editor.tileGridSize.x * 2;
            position.y %= _editor.tileGridSize.y * 2;
            Vec2 gridOrigin = camera.position - position;
            Vec2 gridStart = new Vec2(-(_editor.tileGridSize.x * 2), -(_editor.tileGridSize.y * 2)) + gridOrigin;
            // Covers 128 by 128 cells starting two cells before that origin, with the texture
            // repeated once per two cells, 64 times on each axis.
            Vec2 gridSize = new Vec2(128 * _editor.tileGridSize.x, 128 * _editor.tileGridSize.y);
            Draw.Repeating("engine/leveleditor/levelGrid", gridStart, gridSize, Color.White, 0f, Vec2.Zero, (int)(gridSize.x / _editor.tileGridSize.x) / 2, (int)(gridSize.y / _editor.tileGridSize.y) / 2);
            Draw.Sprite(tileset, Vec2.Zero);
            if (_dragSelecting) {
                Draw.Rect(selectionRectangle.tl, selectionRectangle.br, Color.LightBlue * 0.4f, 5, true, 1f);
                Draw.Rect(selectionRectangle.tl, selectionRectangle.br, Color.White, 5, false, 1f);
            }
            else if (inFocus && mousePosition.x > 0f && (mousePosition.x < tileset.width && mousePosition.y > 0f) && mousePosition.y < tileset.height) {
                Vec2 hoverCell = Math.Snap(mousePosition, _editor.tileGridSize.x, _editor.tileGridSize.y);
                Draw.Rect(hoverCell, hoverCell + new Vec2(_editor.tileGridSize.x, _editor.tileGridSize.y), Color.White, 0, false, 1f);
            }
            // A drag selection outlines its bounding box, widened by one cell so the last cell is
            // enclosed. Otherwise the editor's selected tile gets a one-cell outline.
            if (_selectedTiles.Count > 0)
                Draw.Rect(_tileSelectTL, _tileSelectBR + new Vec2(_editor.tileGridSize.x, _editor.tileGridSize.y), Color.White, 3, false, 1f);
            else {
                float tileX = _editor.selectedTileX * _editor.tileGridSize.x;
                float tileY = _editor.selectedTileY * _editor.tileGridSize.y;
                Draw.Rect(new Vec2(tileX, tileY), new Vec2(tileX + _editor.tileGridSize.x, tileY + _editor.tileGridSize.y), Color.White, 0, false, 1f);
            }
        }
    }
}
