/*
 * Runs a pixel-editor tray on the UI layer. It has a 4×8 palette whose slots can be selected,
 * dragged to swap or Ctrl-dragged to copy, and tabbed HSV, HSL and RGB bars that edit the selected
 * slot. Each palette color lives in three index-aligned lists, one per color model, built lazily
 * on the first RenderLayer call and rewritten together after every edit or drop. RenderLayer
 * finishes any drop first, then draws and hit-tests the palette, then calls System_DrawBars for
 * each selected tab. Bar-drag state lives in fields kept across frames, so a press seen in one
 * frame takes effect in the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class PixelEditor : Level
{
    /// <summary>
    /// Chooses which list System_DrawBars edits and what its three bars mean: hue/saturation/value,
    /// hue/saturation/luminosity, or red/green/blue.
    /// </summary>
    private enum ColorMode
    {
        HSV,
        HSL,
        RGB
    }
    Sprite _colorBar;

    /// <summary>
    /// Mouse position the horizontal drag delta is measured from; it is reset to the lock point
    /// after every adjusting frame.
    /// </summary>
    Vec2 _adjustingPosition = Vec2.Zero;
    /// <summary>
    /// Which bar is being dragged. The names follow HSV, but in every mode they stand for the
    /// first, second and third bar (for RGB: red, green, blue).
    /// </summary>
    bool _adjustingHue = false;
    bool _adjustingSaturation = false;
    bool _adjustingValue = false;
    /// <summary>
    /// Where the press began; the mouse is warped back here on each adjusting frame, so movement is
    /// read as a per-frame delta.
    /// </summary>
    Vec2 _mouseLockPosition;
    /// <summary>
    /// Value of the dragged bar normalised to 0..1, whatever the bar's own range.
    /// </summary>
    float _adjust;

    /// <summary>
    /// Parallel lists holding the same 32 palette colors in three models. Index i in each list is
    /// slot i, so every write must update all three.
    /// </summary>
    private List<Color> _paletteColorsRGB;
    private List<HSVColor> _paletteColorsHSV;
    private List<HSLColor> _paletteColorsHSL;

    /// <summary>
    /// Slot the bars edit and the large preview square shows.
    /// </summary>
    int _selectedPaletteColor = 0;

    /// <summary>
    /// Slot under the mouse, set during the palette loop; -1 when the mouse is outside every slot.
    /// </summary>
    int _hoveredPaletteColor = 0;

    /// <summary>
    /// Slot being dragged, or -1 when no drag is active.
    /// </summary>
    int _draggingColor = -1;

    public override void Initialize()
    {
        _colorBar = new Sprite("engine/pixeleditor/color_bar", 30, 4);

        base.Initialize();
    }

    /// <summary>
    /// Draws three 31-column gradient bars 7 px apart starting at pos, each with a numeric label at
    /// x 33, and edits the selected slot through them. Each mode branch first applies any drag in
    /// progress, then hit-tests and draws the bars. It then stores the color and derives the other
    /// two models from it.
    /// </summary>
    void System_DrawBars(Vec2 pos, ColorMode colorMode)
    {
        if (colorMode == ColorMode.HSV)
        {
            HSVColor curColor = _paletteColorsHSV[_selectedPaletteColor];
            if (_adjustingHue || _adjustingSaturation || _adjustingValue)
            {
                // Converts horizontal mouse travel into a change of 1/360 of the range per pixel,
                // clamped to 0..1. Example: _adjust 0.5 and a 36 px move right give (180 + 36) /
                // 360 = 0.6, so hue becomes 216 degrees.
                _adjust = Math.Max(0, Math.Min((_adjust * 360 + (Mouse.position.x - _adjustingPosition.x)) / 360, 1));
                // Warping back to the lock point and taking it as the new reference keeps the
                // cursor still, so the next frame's delta counts only new movement.
                Mouse.position = _mouseLockPosition;
                _adjustingPosition = Mouse.position;

                if (_adjustingHue)
                    curColor.hue = _adjust * 360;
                else if (_adjustingSaturation)
                    curColor.saturation = _adjust;
                else if (_adjustingValue)
                    curColor.value = _adjust;
            }

            Vec2 p = pos;
            Vec2 size = new Vec2(30, 4);

            bool hoverHue = false;
            // The hit area is the bar's 30×4 rectangle, edges excluded. A press starts a drag, but
            // the value only changes from the next call, because the adjust step above has already
            // run.
            if (Mouse.x > p.x && Mouse.x < p.x + size.x && Mouse.y > p.y && Mouse.y < p.y + 4)
            {
                if (Mouse.left == InputState.Pressed)
                {
                    _adjustingHue = true;
                    _adjustingPosition = Mouse.position;
                    _mouseLockPosition = Mouse.position;
                    // Seeds the drag from the current hue so the bar does not jump on press.
                    _adjust = (float)(curColor.hue / 360);
                }
                hoverHue = true;
            }
            // Hue bar: 31 columns covering 0..360 at full saturation and value, independent of the
            // current color.
            for (int i = 0; i < 31; i++)
            {
                HSVColor c = new HSVColor(i / 30f * 360, 1, 1);
                // Marks the column holding the current hue with a taller line, white while hovered
                // or dragged. Example: hue 200 gives (int)(200 / 360 * 30) = 16, so column 16 is
                // marked.
                if ((int)(c.hue / 360 * 30) == (int)(curColor.hue / 360 * 30))
                {
                    Draw.Line(p + new Vec2(i, -1), p + new Vec2(i, 5), _adjustingHue || hoverHue ? Color.White : c.ToRGB());
                }
                else
                {
                    Draw.Line(p + new Vec2(i, 0), p + new Vec2(i, 4), c.ToRGB());
                }
            }
            // Hue is shown as whole degrees; saturation and value below are shown as truncated
            // percentages.
            Draw.Text(((int)curColor.hue).ToString(), new Vec2(33, 2), Color.Black, 0.15f);

            p += new Vec2(0, 7);
            bool hoverSaturation = false;
            if (Mouse.x > p.x && Mouse.x < p.x + size.x && Mouse.y > p.y && Mouse.y < p.y + 4)
            {
                if (Mouse.left == InputState.Pressed)
                {
                    _adjustingSaturation = true;
                    _adjustingPosition = Mouse.position;
                    _mouseLockPosition = Mouse.position;
                    _adjust = (float)curColor.saturation;
                }
                hoverSaturation = true;
            }
            for (int i = 0; i < 31; i++)
            {
                // The saturation gradient keeps the current hue and value, so it previews the
                // actual result; the value bar likewise keeps hue and saturation.
                HSVColor c = new HSVColor(curColor.hue, i / 30f, curColor.value);
                if ((int)(c.saturation * 30) == (int)(curColor.saturation * 30))
                {
                    Draw.Line(p + new Vec2(i, -1), p + new Vec2(i, 5), _adjustingSaturation || hoverSaturation ? Color.White : c.ToRGB());
                }
                else
                {
                    Draw.Line(p + new Vec2(i, 0), p + new Vec2(i, 4), c.ToRGB());
                }
            }
            Draw.Text(((int)(curColor.saturation * 100)).ToString(), new Vec2(33, p.y), Color.Black, 0.15f);
            p += new Vec2(0, 7);

            bool hoverValue = false;
            if (Mouse.x > p.x && Mouse.x < p.x + size.x && Mouse.y > p.y && Mouse.y < p.y + 4)
            {
                if (Mouse.left == InputState.Pressed)
                {
                    _adjustingValue = true;
                    _adjustingPosition = Mouse.position;
                    _mouseLockPosition = Mouse.position;
                    _adjust = (float)curColor.value;
                }
                hoverValue = true;
            }
            for (int i = 0; i < 31; i++)
            {
                HSVColor c = new HSVColor(curColor.hue, curColor.saturation, i / 30f);
                if ((int)(c.value * 30) == (int)(curColor.value * 30))
                {
                    Draw.Line(p + new Vec2(i, -1), p + new Vec2(i, 5), _adjustingValue || hoverValue ? Color.White : c.ToRGB());
                }
                else
                {
                    Draw.Line(p + new Vec2(i, 0), p + new Vec2(i, 4), c.ToRGB());
                }
            }
            Draw.Text(((int)(curColor.value * 100)).ToString(), new Vec2(33, p.y), Color.Black, 0.15f);

            // The HSV list takes curColor as edited; RGB is converted from it and HSL from that
            // RGB, so the three lists agree again.
            _paletteColorsHSV[_selectedPaletteColor] = curColor;
            _paletteColorsRGB[_selectedPaletteColor] = curColor.ToRGB();
            _paletteColorsHSL[_selectedPaletteColor] = _paletteColorsRGB[_selectedPaletteColor].ToHSL();
            return;
        }
        else if (colorMode == ColorMode.RGB)
        {
            Color curColor = _paletteColorsRGB[_selectedPaletteColor];
            if (_adjustingHue || _adjustingSaturation || _adjustingValue)
            {
                // Same drag formula as the HSV branch, scaled to 0..255 below; the clamp keeps the
                // byte cast in range. Example: _adjust 0.6 gives (byte)153.
                _adjust = Math.Max(0, Math.Min((_adjust * 360 + (Mouse.position.x - _adjustingPosition.x)) / 360, 1));
                Mouse.position = _mouseLockPosition;
                _adjustingPosition = Mouse.position;

                if (_adjustingHue)
                    curColor.r = (byte)(_adjust * 255);
                else if (_adjustingSaturation)
                    curColor.g = (byte)(_adjust * 255);
                else if (_adjustingValue)
                    curColor.b = (byte)(_adjust * 255);
            }

            Vec2 p = pos;
            Vec2 size = new Vec2(30, 4);

            bool hoverHue = false;
            if (Mouse.x > p.x && Mouse.x < p.x + size.x && Mouse.y > p.y && Mouse.y < p.y + 4)
            {
                if (Mouse.left == InputState.Pressed)
                {
                    _adjustingHue = true;
                    _adjustingPosition = Mouse.position;
                    _mouseLockPosition = Mouse.position;
                    _adjust = (curColor.r / 255f);
                }
                hoverHue = true;
            }
            for (int i = 0; i < 31; i++)
            {
                // Red bar: black to full red, with the other channels fixed at zero regardless of
                // the current color.
                Color c = new Color((byte)(i / 30f * 255), (byte)0, (byte)0);
                // The marker column is the red value scaled to 0..30 and truncated; red 128 gives
                // (int)15.06 = 15.
                if ((int)(curColor.r / 255f * 30) == i)
                {
                    Draw.Line(p + new Vec2(i, -1), p + new Vec2(i, 5), _adjustingHue || hoverHue ? Color.White : c);
                }
                else
                {
                    Draw.Line(p + new Vec2(i, 0), p + new Vec2(i, 4), c);
                }
            }
            // Channel values are shown as 0..255.
            Draw.Text(((int)curColor.r).ToString(), new Vec2(33, 2), Color.Black, 0.15f);

            p += new Vec2(0, 7);
            bool hoverSaturation = false;
            if (Mouse.x > p.x && Mouse.x < p.x + size.x && Mouse.y > p.y && Mouse.y < p.y + 4)
            {
                if (Mouse.left == InputState.Pressed)
                {
                    _adjustingSaturation = true;
                    _adjustingPosition = Mouse.position;
                    _mouseLockPosition = Mouse.position;
                    _adjust = (curColor.g / 255f);
                }
                hoverSaturation = true;
            }
            for (int i = 0; i < 31; i++)
            {
                Color c = new Color((byte)0, (byte)(i / 30f * 255), (byte)0);
                if ((int)(curColor.g / 255f * 30) == i)
                {
                    Draw.Line(p + new Vec2(i, -1), p + new Vec2(i, 5), _adjustingSaturation || hoverSaturation ? Color.White : c);
                }
                else
                {
                    Draw.Line(p + new Vec2(i, 0), p + new Vec2(i, 4), c);
                }
            }
            Draw.Text(((int)(curColor.g)).ToString(), new Vec2(33, p.y), Color.Black, 0.15f);
            p += new Vec2(0, 7);

            bool hoverValue = false;
            if (Mouse.x > p.x && Mouse.x < p.x + size.x && Mouse.y > p.y && Mouse.y < p.y + 4)
            {
                if (Mouse.left == InputState.Pressed)
                {
                    _adjustingValue = true;
                    _adjustingPosition = Mouse.position;
                    _mouseLockPosition = Mouse.position;
                    _adjust = (curColor.b / 255f);
                }
                hoverValue = true;
            }
            for (int i = 0; i < 31; i++)
            {
                Color c = new Color((byte)0, (byte)0, (byte)(i / 30f * 255));
                if ((int)(curColor.b / 255f * 30) == i)
                {
                    Draw.Line(p + new Vec2(i, -1), p + new Vec2(i, 5), _adjustingValue || hoverValue ? Color.White : c);
                }
                else
                {
                    Draw.Line(p + new Vec2(i, 0), p + new Vec2(i, 4), c);
                }
            }
            Draw.Text(((int)(curColor.b)).ToString(), new Vec2(33, p.y), Color.Black, 0.15f);

            // RGB is the source here; HSV and HSL are both derived from it.
            _paletteColorsRGB[_selectedPaletteColor] = curColor;
            _paletteColorsHSV[_selectedPaletteColor] = curColor.ToHSV();
            _paletteColorsHSL[_selectedPaletteColor] = curColor.ToHSL();
            return;
        }
        else if (colorMode == ColorMode.HSL)
        {
            HSLColor curColor = _paletteColorsHSL[_selectedPaletteColor];
            if (_adjustingHue || _adjustingSaturation || _adjustingValue)
            {
                _adjust = Math.Max(0, Math.Min((_adjust * 360 + (Mouse.position.x - _adjustingPosition.x)) / 360, 1));
                Mouse.position = _mouseLockPosition;
                _adjustingPosition = Mouse.position;

                if (_adjustingHue)
                    curColor.hue = _adjust * 360;
                else if (_adjustingSaturation)
                    curColor.saturation = _adjust;
                else if (_adjustingValue)
                    curColor.luminosity = _adjust;
            }

            Vec2 p = pos;
            Vec2 size = new Vec2(30, 4);

            bool hoverHue = false;
            if (Mouse.x > p.x && Mouse.x < p.x + size.x && Mouse.y > p.y && Mouse.y < p.y + 4)
            {
                if (Mouse.left == InputState.Pressed)
                {
                    _adjustingHue = true;
                    _adjustingPosition = Mouse.position;
                    _mouseLockPosition = Mouse.position;
                    _adjust = (float)(curColor.hue / 360);
                }
                hoverHue = true;
            }
            for (int i = 0; i < 31; i++)
            {
                // The HSL hue bar uses full saturation and luminosity 0.5.
                HSLColor c = new HSLColor(i / 30f * 360, 1, 0.5);
                if ((int)(c.hue / 360 * 30) == (int)(curColor.hue / 360 * 30))
                {
                    Draw.Line(p + new Vec2(i, -1), p + new Vec2(i, 5), (_adjustingHue || hoverHue) ? Color.White : c.ToRGB());
                }
                else
                {
                    Draw.Line(p + new Vec2(i, 0), p + new Vec2(i, 4), c.ToRGB());
                }
            }
            Draw.Text(((int)curColor.hue).ToString(), new Vec2(33, 2), Color.Black, 0.15f);

            p += new Vec2(0, 7);
            bool hoverSaturation = false;
            if (Mouse.x > p.x && Mouse.x < p.x + size.x && Mouse.y > p.y && Mouse.y < p.y + 4)
            {
                if (Mouse.left == InputState.Pressed)
                {
                    _adjustingSaturation = true;
                    _adjustingPosition = Mouse.position;
                    _mouseLockPosition = Mouse.position;
                    _adjust = (float)curColor.saturation;
                }
                hoverSaturation = true;
            }
            for (int i = 0; i < 31; i++)
            {
                // Unlike in HSV mode, the saturation gradient fixes luminosity at 0.5 instead of
                // using the current one.
                HSLColor c = new HSLColor(curColor.hue, i / 30f, 0.5);
                if ((int)(c.saturation * 30) == (int)(curColor.saturation * 30))
                {
                    Draw.Line(p + new Vec2(i, -1), p + new Vec2(i, 5), _adjustingSaturation || hoverSaturation ? Color.White : c.ToRGB());
                }
                else
                {
                    Draw.Line(p + new Vec2(i, 0), p + new Vec2(i, 4), c.ToRGB());
                }
            }
            Draw.Text(((int)(curColor.saturation * 100)).ToString(), new Vec2(33, p.y), Color.Black, 0.15f);
            p += new Vec2(0, 7);

            bool hoverValue = false;
            if (Mouse.x > p.x && Mouse.x < p.x + size.x && Mouse.y > p.y && Mouse.y < p.y + 4)
            {
                if (Mouse.left == InputState.Pressed)
                {
                    _adjustingValue = true;
                    _adjustingPosition = Mouse.position;
                    _mouseLockPosition = Mouse.position;
                    _adjust = (float)curColor.luminosity;
                }
                hoverValue = true;
            }
            for (int i = 0; i < 31; i++)
            {
                // The luminosity bar keeps the current hue and saturation.
                HSLColor c = new HSLColor(curColor.hue, curColor.saturation, i / 30f);
                if ((int)(c.luminosity * 30) == (int)(curColor.luminosity * 30))
                {
                    Draw.Line(p + new Vec2(i, -1), p + new Vec2(i, 5), _adjustingValue || hoverValue ? Color.White : c.ToRGB());
                }
                else
                {
                    Draw.Line(p + new Vec2(i, 0), p + new Vec2(i, 4), c.ToRGB());
                }
            }
            Draw.Text(((int)(curColor.luminosity * 100)).ToString(), new Vec2(33, p.y), Color.Black, 0.15f);

            // RGB comes from the edited HSL color and HSV from that RGB, while the HSL list keeps
            // curColor unconverted.
            _paletteColorsRGB[_selectedPaletteColor] = curColor.ToRGB();
            _paletteColorsHSV[_selectedPaletteColor] = _paletteColorsRGB[_selectedPaletteColor].ToHSV();
            _paletteColorsHSL[_selectedPaletteColor] = curColor;
            return;
        }
    }

    /// <summary>
    /// On the UI layer, each frame ends bar drags and palette drops, then draws the tray, palette,
    /// preview squares and buttons, then the tabbed bars and the cursor. Other layers only reach
    /// the base call.
    /// </summary>
    public override void RenderLayer(Layer pLayer)
    {
        // Builds the palette on first use: 32 slots, one per cell of the 4×8 grid, all blue in
        // each model.
        if (_paletteColorsRGB == null)
        {
            _paletteColorsRGB = new List<Color>();
            _paletteColorsHSV = new List<HSVColor>();
            _paletteColorsHSL = new List<HSLColor>();
            for (int i = 0; i < 32; i++)
            {
                _paletteColorsRGB.Add(Color.Blue);
                _paletteColorsHSV.Add(Color.Blue.ToHSV());
                _paletteColorsHSL.Add(Color.Blue.ToHSL());
            }
        }
        if (pLayer == Layer.UI)
        {
            // Any button state other than held ends a bar drag. A fresh press also clears the
            // flags here, but System_DrawBars runs later in the frame and sets them again.
            if (Mouse.left != InputState.Down)
            {
                _adjustingHue = false;
                _adjustingSaturation = false;
                _adjustingValue = false;
            }

            // Either Ctrl key turns a drop into a copy and changes the drag preview to match.
            bool clone = (Keyboard.Down(Keys.LeftControl) || Keyboard.Down(Keys.RightControl));
            // Drop handling uses the hover from the previous frame, because this frame's hover is
            // only found in the palette loop below. Dropping outside the palette (hover -1) just
            // ends the drag.
            if (Mouse.left == InputState.Released && _draggingColor != -1)
            {
                if (_hoveredPaletteColor != -1)
                {
                    // Swap
                    Color temp = _paletteColorsRGB[_hoveredPaletteColor];
                    HSVColor tempHSV = _paletteColorsHSV[_hoveredPaletteColor];
                    HSLColor tempHSL = _paletteColorsHSL[_hoveredPaletteColor];

                    // The target slot takes the dragged color in all three lists. Without Ctrl the
                    // source gets the target's old color, making a swap; with Ctrl it keeps its
                    // own, making a copy. Either way the target becomes selected.
                    _paletteColorsRGB[_hoveredPaletteColor] = _paletteColorsRGB[_draggingColor];
                    _paletteColorsHSV[_hoveredPaletteColor] = _paletteColorsHSV[_draggingColor];
                    _paletteColorsHSL[_hoveredPaletteColor] = _paletteColorsHSL[_draggingColor];
                    if (!clone)
                    {
                        _paletteColorsRGB[_draggingColor] = temp;
                        _paletteColorsHSV[_draggingColor] = tempHSV;
                        _paletteColorsHSL[_draggingColor] = tempHSL;
                    }
                    _selectedPaletteColor = _hoveredPaletteColor;
                }
                _draggingColor = -1;
            }

            Vec2 editorTrayTopleft = new Vec2(10, 10);
            Vec2 editorTraySize = new Vec2(53, 85);
            int depth = 0;

            Draw.UIBox("engine/pixeleditor/editor_tray", editorTrayTopleft, editorTrayTopleft + editorTraySize, false, depth);

            // Draw Palette
            bool hoveringPalette = false;
            for (int y = 0; y < 4; y++)
            {
                for (int x = 0; x < 8; x++)
                {
                    // Slots are 5 px squares on a 6 px pitch inside the tray.
                    Vec2 pos = editorTrayTopleft + new Vec2(3 + x * 6, 3 + y * 6);

                    int colorIndex = y * 8 + x;
                    // The hit box runs from one pixel above and left of the swatch to pos + 5, so
                    // neighbouring 6 px boxes meet without gap or overlap. Example: column 1 has
                    // pos.x 19 and accepts mouse x from 18 up to but not including 24.
                    if (Mouse.x >= pos.x - 1 && Mouse.x < pos.x + 5 && Mouse.y >= pos.y - 1 && Mouse.y < pos.y + 5)
                    {
                        _hoveredPaletteColor = colorIndex;
                        hoveringPalette = true;
                    }

                    Color drawColor = _paletteColorsRGB[colorIndex];
                    // While dragging, the drawn colors preview the drop: the hovered slot shows
                    // the dragged color and, without Ctrl, the selected slot (the drag source)
                    // shows the hovered slot's color.
                    if (_draggingColor != -1)
                    {
                        if (!clone && colorIndex == _selectedPaletteColor && _hoveredPaletteColor != -1)
                        {
                            drawColor = _paletteColorsRGB[_hoveredPaletteColor];
                        }
                        else if (colorIndex == _hoveredPaletteColor)
                        {
                            drawColor = _paletteColorsRGB[_draggingColor];
                        }
                    }
                    // The enlarged framed swatch marks the selected slot when idle, or the drop
                    // target while dragging. Pressing on it starts a drag of the selected slot.
                    if ((_draggingColor == -1 && _selectedPaletteColor == colorIndex) || (_draggingColor != -1 && colorIndex == _hoveredPaletteColor))
                    {
                        pos += new Vec2(-2, -2);
                        Draw.Rect(pos, pos + new Vec2(9, 9), new Color(27, 38, 49), depth);
                        pos += new Vec2(1, 1);
                        Draw.Rect(pos, pos + new Vec2(7, 7), drawColor, depth);
                        if (Mouse.left == InputState.Pressed && colorIndex == _hoveredPaletteColor)
                        {
                            _draggingColor = _selectedPaletteColor;
                        }
                    }
                    else if (_hoveredPaletteColor == colorIndex)
                    {
                        // A hovered slot that is not selected shrinks to 3×3; pressing it selects
                        // it and starts dragging it in the same frame.
                        pos += new Vec2(1, 1);
                        Draw.Rect(pos, pos + new Vec2(3, 3), drawColor, depth);
                        if (Mouse.left == InputState.Pressed)
                        {
                            _selectedPaletteColor = _hoveredPaletteColor;
                            _draggingColor = _selectedPaletteColor;
                        }
                    }
                    else
                    {
                        Draw.Rect(pos, pos + new Vec2(5, 5), drawColor, depth);
                    }
                }
            }
            // No slot was hit this frame, so the hover is cleared; the drop and drag code treat -1
            // as none.
            if (!hoveringPalette)
                _hoveredPaletteColor = -1;

            Vec2 colorViewTopLeft = editorTrayTopleft + new Vec2(4, 28);
            Vec2 colorViewSize = new Vec2(12, 12);
            // 12×12 preview of the selected color, overlapped by a red square offset by 3 px.
            Draw.Rect(colorViewTopLeft, colorViewTopLeft + colorViewSize, _paletteColorsRGB[_selectedPaletteColor], depth);

            Vec2 miniColorViewTopLeft = colorViewTopLeft + new Vec2(3, 3);
            Draw.Rect(miniColorViewTopLeft, miniColorViewTopLeft + colorViewSize, Color.Red, depth);

            Vec2 bottomControlTop = editorTrayTopleft + new Vec2(20, 28);
            Vec2 bottomControlSize = new Vec2(30, 22);
            Draw.UIBox("engine/pixeleditor/editor_tray_inner", bottomControlTop, bottomControlTop + bottomControlSize, false, depth);

            Vec2 colorButtonTop = editorTrayTopleft + new Vec2(22, 30);
            Draw.UIBox("engine/pixeleditor/editor_tray_button", colorButtonTop, colorButtonTop + new Vec2(8, 8), false, depth);

            Vec2 toolButtonTop = colorButtonTop + new Vec2(0, 10);
            Draw.UIBox("engine/pixeleditor/editor_tray_button", toolButtonTop, toolButtonTop + new Vec2(8, 8), false, depth);

            // The tab box spans 47×31; each selected tab's bars are drawn between UIStartTabBox
            // and UIEndTabBox.
            Vec2 colorFinderTopLeft = editorTrayTopleft + new Vec2(3, 51);
            Vec2 colorFinderSize = new Vec2(47, 31);
            Draw.UIStartTabBox("engine/pixeleditor/editor_tray_tab_unselected", "engine/pixeleditor/editor_tray_tab_selected", "engine/pixeleditor/editor_tray_inner", colorFinderTopLeft, colorFinderTopLeft + colorFinderSize, depth, "HSV", "HSL", "RGB");
            if (Draw.UITabSelected("HSV"))
            {
                System_DrawBars(new Vec2(1.5f, 2), PixelEditor.ColorMode.HSV);
            }
            if (Draw.UITabSelected("HSL"))
            {
                System_DrawBars(new Vec2(1.5f, 2), PixelEditor.ColorMode.HSL);
            }
            if (Draw.UITabSelected("RGB"))
            {
                System_DrawBars(new Vec2(1.5f, 2), PixelEditor.ColorMode.RGB);
            }
            Draw.UIEndTabBox();

            // While a bar is dragged the mouse is pinned to the lock point, so the cursor sprite
            // is hidden.
            if (!_adjustingHue && !_adjustingSaturation && !_adjustingValue)
                Draw.Sprite("engine/editor/cursor:(10, 10), f(0)", Mouse.position, 1000);
        }

        // Runs for every layer, including UI after the tray has been drawn.
        base.RenderLayer(pLayer);
    }
}
