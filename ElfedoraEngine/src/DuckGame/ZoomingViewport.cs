/*
 * Layer that renders into its own render target through a camera and adds focus, pan and zoom
 * handling for editor panels. Update decides whether the cursor is over the panel, or whether a
 * pan or the first forced zoom is pending. It then applies arrow-key scrolling, Ctrl+R reset,
 * wheel zoom anchored at the cursor, and middle-button or Space+left panning. inFocus and
 * _frameClicked expose this state to subclasses, and mousePosition gives the cursor in camera
 * space.
 */
using System;

namespace DuckGame {
    public class ZoomingViewport : Layer {
        protected EditorBase _baseEditorType;
        protected Point _viewPosition;
        protected float _scale;
        protected Point _viewSize;
        private Vec2 _panAnchor;
        protected bool _didPan;
        public bool inFocus;
        private bool _spacePan;
        /// <summary>
        /// Set by a left press while the panel has focus and cleared once the button is up, so a
        /// drag counts only if it began in this panel.
        /// </summary>
        public bool _frameClicked;
        /// <summary>
        /// Zoom steps 1 to 4 size the camera to 1/8, 1/4, 1/2 or all of the target; the panel
        /// starts at step 2.
        /// </summary>
        private int _zoomLevel = 2;
        /// <summary>
        /// Forces one pass through the zoom code on the first update, so the camera is sized and
        /// positioned even without wheel input.
        /// </summary>
        private bool _fakeScroll = true;

        public Point viewPosition {
            get {
                return _viewPosition;
            }
            set {
                _viewPosition = value;
            }
        }

        /// <summary>
        /// The layer is placed at the panel position times the scale, and its camera starts at the
        /// panel size.
        /// </summary>
        public ZoomingViewport( string pName, Point pPosition, Point pSize, float pScale, EditorBase pEditor ) : base( pName, -999999f, new Camera( 0.0f, 0.0f, pSize.x, pSize.y, -1f, -1f ), new RenderTex2D(pSize.x, pSize.y, true, false), pPosition.toVec2() * pScale) {
            _viewPosition = pPosition;
            _viewSize = pSize;
            _scale = pScale;
            _baseEditorType = pEditor;
        }

        public Vec2 mousePosition {
            get {
                // Subtracts the panel origin, scaled by 4, from the screen cursor, then maps the
                // result through the camera.
                return camera.transformScreenVector(Mouse.positionScreen - new Vec2(_viewPosition.x, _viewPosition.y) * 4f);
            }
        }

        public override void Update() {
            inFocus = false;
            // The hover test uses the panel size divided by the scale. An active pan or the
            // pending first zoom keeps this block running even with the cursor outside the panel
            // or the UI focused.
            if ((Mouse.x > (double)_viewPosition.x && Mouse.x < (double)_viewPosition.x + _viewSize.x / _scale && (Mouse.y > (double)_viewPosition.y && Mouse.y < (double)_viewPosition.y + _viewSize.y / _scale) && !Draw.uiFocused || (_didPan || _fakeScroll))) {
                if ((Keyboard.Down(Keys.LeftControl) || Keyboard.Down(Keys.RightControl)) && Keyboard.Pressed(Keys.R)) {
                    // Ctrl+R recentres the view: level viewports centre on the level (cell count
                    // times cell size, halved), and other viewports return to the origin.
                    if (this as LevelViewport != null)
                        camera.center = (_baseEditorType as LevelEditor).level.info.levelSize.toVec2() * (_baseEditorType as LevelEditor).level.info.gridSize.toVec2() * 0.5f;
                    else
                        camera.position = Vec2.Zero;
                }
                if (Keyboard.Down(Keys.Left))
                    camera.x -= 4f;
                if (Keyboard.Down(Keys.Right))
                    camera.x += 4f;
                if (Keyboard.Down(Keys.Up))
                    camera.y -= 4f;
                if (Keyboard.Down(Keys.Down))
                    camera.y += 4f;
                inFocus = true;
                if (Mouse.left == InputState.Pressed)
                    _frameClicked = true;
                float scroll = Mouse.scroll;
                if (Mouse.scroll != 0f || _fakeScroll) {
                    // Only the sign of the wheel value counts, so each update moves at most one
                    // step, and the clamp keeps the step between 1 and 4.
                    int zoomStep = Math.Sign(scroll);
                    Vec2 mousePosition = this.mousePosition;
                    Vec2 oldSize = new Vec2(camera.width, camera.height);
                    _zoomLevel += zoomStep;
                    if (_zoomLevel < 1)
                        _zoomLevel = 1;
                    if (_zoomLevel > 4)
                        _zoomLevel = 4;
                    if ( _zoomLevel == 1) {
                        camera.width = target.width / 8f;
                        camera.height = target.height / 8f;
                    }
                    else if (_zoomLevel == 2) {
                        camera.width = target.width / 4f;
                        camera.height = target.height / 4f;
                    }
                    else if (_zoomLevel == 3) {
                        camera.width = target.width / 2f;
                        camera.height = target.height / 2f;
                    }
                    else if (_zoomLevel == 4) {
                        camera.width = target.width;
                        camera.height = target.height;
                    }
                    Vec2 position = camera.position;
                    // Computes (position - cursor) * sizeRatio + cursor so the point under the
                    // cursor stays in place. Going from step 2 to step 3 doubles the size; with
                    // the camera at (0,0) and the cursor at (100,50), the position becomes
                    // (-100,-50).
                    Matrix matrix = Matrix.CreateTranslation(new Vec3(position.x, position.y, 0.0f)) * Matrix.CreateTranslation(new Vec3(-mousePosition.x, -mousePosition.y, 0.0f)) * Matrix.CreateScale(camera.width / oldSize.x, camera.height / oldSize.y, 1f) * Matrix.CreateTranslation(new Vec3(mousePosition.x, mousePosition.y, 0.0f));
                    Vec3 scale;
                    Quaternion rot;
                    Vec3 pos;
                    matrix.Decompose(out scale, out rot, out pos);
                    // The new position is snapped to whole units.
                    Vec2 snapped = Math.Snap(new Vec2(pos.x, pos.y), 1f, 1f);
                    camera.position = new Vec2(snapped.x, snapped.y);
                    // On the first pass only, after sizing, the camera is reset as with Ctrl+R and
                    // the flag is cleared.
                    if (_fakeScroll) {
                        if (this as LevelViewport != null)
                            camera.center = (_baseEditorType as LevelEditor).level.info.levelSize.toVec2() * (_baseEditorType as LevelEditor).level.info.gridSize.toVec2() * 0.5f;
                        else
                            camera.position = Vec2.Zero;
                        _fakeScroll = false;
                    }
                }
                if (Keyboard.Down(Keys.Space)) {
                    EditorBase.cursor = EditorCursor.Hand;
                    _spacePan = true;
                }
                if (Mouse.middle == InputState.Pressed || (_spacePan && Mouse.left == InputState.Pressed))
                    _panAnchor = Mouse.position;
                if (Mouse.middle == InputState.Dragging || (_spacePan && Mouse.left == InputState.Dragging)) {
                    Vec2 moved = Mouse.position - _panAnchor;
                    _panAnchor = Mouse.position;
                    // Scales mouse movement by the camera size relative to a quarter of the
                    // target, so a drag moves the view the same apparent distance at every zoom;
                    // at step 4 one mouse unit pans four camera units.
                    float panScale = camera.width / (target.width / 4);
                    if (moved.length > 0.01f)
                        _didPan = true;
                    camera.x -= moved.x * panScale;
                    camera.y -= moved.y * panScale;
                    EditorBase.cursor = EditorCursor.HandGrab;
                    // While panning, UI input is locked and focus is dropped, so subclass Update
                    // code guarded by inFocus ignores the drag.
                    Draw.uiLocked = true;
                    inFocus = false;
                }
                if (Mouse.middle == InputState.Released || (_spacePan && Mouse.left == InputState.Released)) {
                    _didPan = false;
                }
            }
            // Checked even outside the viewport, so a release elsewhere, or Space let go with the
            // button up, still ends a click or a Space pan.
            if (Mouse.left == InputState.Released || Mouse.left == InputState.None) {
                // Space panning stays on until both Space and the left button are up.
                if (!Keyboard.Down(Keys.Space))
                    _spacePan = false;
                _frameClicked = false;
            }
            // For as long as Space panning is on, UI input stays locked and focus stays off every
            // frame, even outside the panel.
            if (_spacePan) {
                Draw.uiLocked = true;
                inFocus = false;
            }
            base.Update();
        }

        public override void BeginRendering() {
            if (_didPan)
                ++Mouse.mouseUIHoverCount;
            base.BeginRendering();
        }
    }
}
