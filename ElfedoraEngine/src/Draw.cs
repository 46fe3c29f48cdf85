/*
 * Immediate-mode drawing and editor UI: sprite, texture, line, rectangle and text calls end in
 * Graphics.renderer's DrawTex2D or DrawRepeatingTexture, and widgets are drawn and hit-tested anew
 * on every call. Dropdowns, textboxes and buttons are identified by call order. System_UpdateUI
 * must reset their counters each frame before any widget runs, and the open or pressed widget is
 * stored as such an index. A stack of UIState records, pushed by strips and tab boxes, supplies a
 * draw offset and depth that Tex2D, Tex2DNoOriginScale and Repeating add while _applyOffset is on
 * and no target render is active. StartTargetRender and EndTargetRender must be paired.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

public static class Draw
{
    /// <summary>
    /// Shader passed to every DrawTex2D and DrawRepeatingTexture call made from this class; the
    /// backing field starts out null until a caller assigns one.
    /// </summary>
    public static Shader shader
    {
        get { return _shader; }
        set { _shader = value; }
    }
    private static Shader _shader;

    /// <summary>
    /// Renderer that replaces Graphics.renderer between StartTargetRender and EndTargetRender; the
    /// same instance is reused for every target render.
    /// </summary>
    private static Renderer _targetRenderer = new Renderer();

    /// <summary>
    /// Holds Keyboard.input for the open UITextBox; it is reset to an empty string whenever a
    /// textbox is opened by a click.
    /// </summary>
    private static string _currentTextboxString;
    /// <summary>
    /// Size of the most recent UI item. System_UpdateUIPositioning and System_PopUI read these two
    /// fields to advance the enclosing layout, so every widget that takes part in layout sets them
    /// before either runs.
    /// </summary>
    private static float _lastUIDrawWidth;
    private static float _lastUIDrawHeight;

    /// <summary>
    /// The position is written into the sprite itself before rendering, so the sprite keeps it
    /// afterwards; the depth overloads below also leave their depth on the sprite.
    /// </summary>
    public static void Sprite(Sprite pSprite, Vec2 pPosition)
    {
        pSprite.position = pPosition;
        pSprite.System_Render();
    }

    public static void Sprite(Sprite pSprite, float pX, float pY)
    {
        pSprite.position = new Vec2(pX, pY);
        pSprite.System_Render();
    }

    public static void Sprite(Sprite pSprite, Vec2 pPosition, int pDepth)
    {
        pSprite.position = pPosition;
        pSprite.depth = pDepth;
        pSprite.System_Render();
    }

    public static void Sprite(Sprite pSprite, float pX, float pY, int pDepth)
    {
        pSprite.position = new Vec2(pX, pY);
        pSprite.depth = pDepth;
        pSprite.System_Render();
    }

    /// <summary>
    /// Scale is the requested size divided by the current frame texture size, so the texture covers
    /// pSize exactly: a 16x8 frame drawn at size 64x24 gets scale (4, 3), with no UI offset
    /// handling of its own beyond what Tex2D adds.
    /// </summary>
    public static void Stretched(Sprite pSprite, Vec2 pPosition, Vec2 pSize, Color pColor, float pRotation, Vec2 pOrigin, int pDepth)
    {
        Draw.Tex2D(pSprite.frameTexture, pPosition, null, pColor, pRotation, pOrigin, new Vec2(pSize.x / pSprite.frameTexture.width, pSize.y / pSprite.frameTexture.height), pDepth, false, false);
    }

    /// <summary>
    /// Repeat counts are the size divided by the frame size, so a 64-wide area over a 16-wide frame
    /// repeats the texture 4 times across; a 40-wide area gives 2.5, passed on unrounded.
    /// </summary>
    public static void Repeating(Sprite pSprite, Vec2 pPosition, Vec2 pSize, Color pColor, float pRotation, Vec2 pOrigin, int pDepth)
    {
        Repeating(pSprite, pPosition, pSize, pColor, pRotation, pOrigin, pSize.x / pSprite.frameTexture.width, pSize.y / pSprite.frameTexture.height, pDepth);
    }

    public static void Repeating(Sprite pSprite, Vec2 pPosition, Vec2 pSize, Color pColor, float pRotation, Vec2 pOrigin, float pRepeatX, float pRepeatY, int pDepth = 0)
    {
        // The UI offset and depth are added as in Tex2D, so tiled parts line up with the corners.
        if (_applyOffset && Draw._oldRenderer == null && Draw.uistate != null)
        {
            pPosition += Draw.uistate.drawOffset;
            pDepth += Draw.uistate.depth + 1;
        }
        // Wrapping must be on before DrawRepeatingTexture so the texture can tile; the flag is
        // left set on the texture for any later draw that uses it.
        pSprite.frameTexture.wrap = true;
        Graphics.renderer.DrawRepeatingTexture(pPosition, pSize, pSprite.frameTexture, pColor, pRotation, pOrigin, pDepth, shader, pRepeatX, pRepeatY);
    }

    /// <summary>
    /// Unscaled version of Tex2D.
    /// </summary>
    /// <param name="pTexture">
    /// A <see cref="Tex2D"/>
    /// </param>
    /// <param name="pPosition">
    /// A <see cref="Vec2"/>
    /// </param>
    public static void Tex2D(Tex2D pTexture, Vec2 pPosition, short pDepth = 0)
    {
        // Draws the whole texture at its own size, untinted, unrotated and with origin zero; the
        // short depth widens to int for the full overload.
        Draw.Tex2D(pTexture, pPosition, null, Color.White, 0, Vec2.Zero, Vec2.One, pDepth, false, false);
    }

    /// <summary>
    /// Gets or sets whether to apply a UI drawing offset to the next call to Tex2D.
    /// Used only as an internal drawing optimization, do not modify this yourself.
    /// </summary>
    private static bool _applyOffset = true;

    public static void Tex2D(Tex2D pTexture, Vec2 pPosition, Rectangle? pSourceRectangle, Color pColor)
    {
        Tex2D(pTexture, pPosition, pSourceRectangle, pColor, 0, Vec2.Zero, Vec2.One, 0);
    }

    /// <summary>
    /// Builds the destination rectangle from the source rectangle, or the whole texture when none
    /// is given, multiplied by pScale; pOrigin is multiplied by pScale too, so it is given in
    /// source pixels. Example: a 32x16 texture at scale (2, 2) with origin (16, 8) becomes a 64x32
    /// rectangle with origin (32, 16).
    /// </summary>
    public static void Tex2D(Tex2D pTexture, Vec2 pPosition, Rectangle? pSourceRectangle, Color pColor, float pRotation, Vec2 pOrigin, Vec2 pScale, int pDepth, bool hFlip = false, bool vFlip = false)
    {
        // Inside a strip or tab box the top state's draw offset is added and the draw goes one
        // above the state's depth. Callers that already pass uistate.position turn _applyOffset
        // off so the offset is not added twice; during a target render it is skipped as well.
        if (_applyOffset && Draw._oldRenderer == null && Draw.uistate != null)
        {
            pPosition += Draw.uistate.drawOffset;
            pDepth += Draw.uistate.depth + 1;
        }

        float scaleW = pTexture.width;
        float scaleH = pTexture.height;
        if (pSourceRectangle.HasValue)
        {
            scaleW = pSourceRectangle.Value.width;
            scaleH = pSourceRectangle.Value.height;
        }
        // Scaling the origin with the size keeps it on the same point of the image whatever the
        // scale.
        pOrigin *= new Vec2(pScale.x, pScale.y);
        scaleW *= pScale.x;
        scaleH *= pScale.y;
        Vec4 _pos = new Vec4(pPosition.x, pPosition.y, scaleW, scaleH);

        Graphics.renderer.DrawTex2D(pTexture, _pos, pSourceRectangle, pColor, pRotation, pOrigin, pDepth, shader, hFlip, vFlip);
    }

    /// <summary>
    /// Same as Tex2D except that pOrigin is passed on unscaled and flips are off; Line relies on
    /// this so its (0.5, 0.5) origin is not multiplied by the line length it scales the square to.
    /// </summary>
    public static void Tex2DNoOriginScale(Tex2D pTexture, Vec2 pPosition, Rectangle? pSourceRectangle, Color pColor, float pRotation, Vec2 pOrigin, Vec2 pScale, int pDepth)
    {
        if (_applyOffset && Draw._oldRenderer == null && Draw.uistate != null)
        {
            pPosition += Draw.uistate.drawOffset;
            pDepth += Draw.uistate.depth + 1;
        }

        float scaleW = pTexture.width * pScale.x;
        float scaleH = pTexture.height * pScale.y;
        if (pSourceRectangle.HasValue)
        {
            scaleW = pSourceRectangle.Value.width * pScale.x;
            scaleH = pSourceRectangle.Value.height * pScale.y;
        }
        Vec4 _pos = new Vec4(pPosition.x, pPosition.y, scaleW, scaleH);

        Graphics.renderer.DrawTex2D(pTexture, _pos, pSourceRectangle, pColor, pRotation, pOrigin, pDepth, shader, false, false);
    }

    /// <summary>
    /// Renderer saved by StartTargetRender; it is non-null only between Start and End, and while it
    /// is set the texture draws skip the UI offset.
    /// </summary>
    private static Renderer _oldRenderer = null;
    /// <summary>
    /// Binds and clears the target, begins the shared target renderer with a camera spanning
    /// viewportWidth by viewportHeight from the origin, then makes that renderer current. Calls
    /// must not nest: a second Start overwrites _oldRenderer, and End would then restore the target
    /// renderer instead of the outer one.
    /// </summary>
    public static void StartTargetRender(RenderTex2D target, Color clearColor, float viewportWidth, float viewportHeight)
    {
        Graphics.SetRenderTarget(target);
        Graphics.Clear(clearColor);
        Camera cam = new Camera(0, 0, viewportWidth, viewportHeight, -1, -1);

        _targetRenderer.Begin(cam.matrix);
        _oldRenderer = Graphics.renderer;
        Graphics.renderer = _targetRenderer;
    }

    /// <summary>
    /// The target renderer is ended while the target is still bound; afterwards the saved renderer
    /// comes back and _oldRenderer is cleared, which turns the UI offset back on.
    /// </summary>
    public static void EndTargetRender()
    {
        _targetRenderer.End();
        Graphics.SetRenderTarget(null);
        Graphics.renderer = _oldRenderer;
        _oldRenderer = null;
    }

    public static void Rect(Rectangle pRect, Color pColor, int pDepth = 0, bool pFilled = true, float pBorderThickness = 1)
    {
        Rect(pRect.tl, pRect.br, pColor, pDepth, pFilled, pBorderThickness);
    }

    /// <summary>
    /// A fractional depth is truncated toward zero, so 2.9 becomes 2, and the rectangle is drawn
    /// filled with a one-pixel border setting.
    /// </summary>
    public static void Rect(Vec2 pTL, Vec2 pBR, Color pColor, float depth)
    {
        Rect(pTL, pBR, pColor, (int)depth);
    }

    /// <summary>
    /// Filled rectangles stretch Graphics.blankWhiteSquare by the corner difference, written as
    /// -(pTL - pBR): from (10, 10) to (30, 20) the scale is (20, 10).
    /// </summary>
    public static void Rect(Vec2 pTL, Vec2 pBR, Color pColor, int pDepth = 0, bool pFilled = true, float pBorderThickness = 1)
    {
        if (pFilled)
        {
            Draw.Tex2D(Graphics.blankWhiteSquare, pTL, null, pColor, 0, Vec2.Zero, new Vec2(-(pTL.x - pBR.x), -(pTL.y - pBR.y)), pDepth);
            return;
        }
        
        // Outlines pull the bottom-right corner in by one before drawing, so for pBR (30, 20) the
        // edges run to (29, 19).
        pBR += new Vec2(-1, -1);
        
        // Top, left, bottom and right edges in that order, all at the same thickness and depth.
        Line(new Vec2(pTL.x, pTL.y), new Vec2(pBR.x, pTL.y), pColor, pBorderThickness, pDepth);
        Line(new Vec2(pTL.x, pTL.y), new Vec2(pTL.x, pBR.y), pColor, pBorderThickness, pDepth);
        Line(new Vec2(pTL.x, pBR.y), new Vec2(pBR.x, pBR.y), pColor, pBorderThickness, pDepth);
        Line(new Vec2(pBR.x, pTL.y), new Vec2(pBR.x, pBR.y), pColor, pBorderThickness, pDepth);
    }

    /// <summary>
    /// Both ends move half a pixel in the same direction, +0.5 on an axis where the line runs
    /// forward and -0.5 where it runs back. The length adds one so both end pixels are covered: (0,
    /// 0) to (10, 0) becomes (0.5, 0.5) to (10.5, 0.5), angle 0 and a square scaled to (11,
    /// pThickness).
    /// </summary>
    public static void Line(Vec2 pStartPoint, Vec2 pEndPoint, Color pColor, float pThickness = 1, int pDepth = 0)
    {
        Vec2 startPoint = new Vec2(pStartPoint.x <= pEndPoint.x ? pStartPoint.x + 0.5f : pStartPoint.x - 0.5f,
                                    pStartPoint.y <= pEndPoint.y ? pStartPoint.y + 0.5f : pStartPoint.y - 0.5f);
        Vec2 endPoint = new Vec2(pStartPoint.x <= pEndPoint.x ? pEndPoint.x + 0.5f : pEndPoint.x - 0.5f,
                                  pStartPoint.y <= pEndPoint.y ? pEndPoint.y + 0.5f : pEndPoint.y - 0.5f);
        var angle = (float)System.Math.Atan2(endPoint.y - startPoint.y, endPoint.x - startPoint.x);
        var length = (startPoint - endPoint).length + 1;
        Tex2DNoOriginScale(Graphics.blankWhiteSquare, startPoint, null, pColor, Math.RadToDeg(angle), new Vec2(0.5f, 0.5f), new Vec2(length, pThickness), pDepth);
    }

    public static void TexturedLine(Tex2D pTexture, Vec2 pStartPoint, Vec2 pEndPoint, Color pColor, float pThickness = 1, int pDepth = 0)
    {
        Vec2 startPoint = new Vec2(pStartPoint.x <= pEndPoint.x ? pStartPoint.x + 0.5f : pStartPoint.x - 0.5f,
                                    pStartPoint.y <= pEndPoint.y ? pStartPoint.y + 0.5f : pStartPoint.y - 0.5f);
        Vec2 endPoint = new Vec2(pStartPoint.x <= pEndPoint.x ? pEndPoint.x + 0.5f : pEndPoint.x - 0.5f,
                                  pStartPoint.y <= pEndPoint.y ? pEndPoint.y + 0.5f : pEndPoint.y - 0.5f);
        startPoint = pStartPoint;
        endPoint = pEndPoint;
        // Angle and length are taken between pStartPoint and pEndPoint; (0, 0) to (0, 10) gives 90
        // degrees and a length of 11.
        var angle = (float)System.Math.Atan2(endPoint.y - startPoint.y, endPoint.x - startPoint.x);
        var length = (startPoint - endPoint).length + 1;
        // Origin y is half the texture height in texture pixels, since Tex2DNoOriginScale leaves
        // the origin unscaled.
        Tex2DNoOriginScale(pTexture, startPoint, null, pColor, Math.RadToDeg(angle), new Vec2(0.5f, pTexture.height / 2), new Vec2(length, pThickness), pDepth);
    }

    /// <summary>
    /// The current style font is scaled only for this call and then set to (1, 1), not to whatever
    /// scale it had before.
    /// </summary>
    public static void Text(string pText, Vec2 pPosition, Color pColor, float pScale = 1, int pDepth = 0)
    {
        Style.currentStyle.text.font.scale = new Vec2(pScale);
        Style.currentStyle.text.font.Render(pText, pPosition, pColor, pDepth);
        Style.currentStyle.text.font.scale = new Vec2(1, 1);
    }

    /// <summary>
    /// The style's scale, wrap width, character count and line spacing are copied onto lStyle.font
    /// before rendering and remain set on it after the call returns.
    /// </summary>
    public static void Text(string pText, Vec2 pPosition, Style.Text? pStyle = null, int pDepth = 0)
    {
        Style.Text lStyle = pStyle ?? Style.currentStyle.text;
        lStyle.font.scale = lStyle.scale;
        lStyle.font.maxWidth = lStyle.wrapWidth;
        lStyle.font.numCharactersToDraw = lStyle.numCharactersToDraw;
        lStyle.font.lineSpacing = lStyle.lineSpacing;
        lStyle.font.Render(pText, pPosition, lStyle.color, pDepth);
    }

    /// <summary>
    /// Measures at pScale by temporarily scaling the current style font, then sets the scale to 1
    /// rather than restoring its earlier value.
    /// </summary>
    public static float TextWidth(string pText, float pScale = 1)
    {
        Style.currentStyle.text.font.scale = new Vec2(pScale);
        var width = Style.currentStyle.text.font.GetWidth(pText);
        Style.currentStyle.text.font.scale = new Vec2(1);
        return width;
    }

    public static float TextHeight(string pText, float pScale = 1)
    {
        Style.currentStyle.text.font.scale = new Vec2(pScale);
        var width = Style.currentStyle.text.font.GetWidth(pText);
        Style.currentStyle.text.font.scale = new Vec2(1);

        // The result is the font's tallestSprite read after the scale is back at 1, but never
        // below 8: a tallest sprite of 6 yields 8.
        return Math.Max(Style.currentStyle.text.font.tallestSprite, 8);
    }

    /// <summary>
    /// Layout record on the UI stack. drawOffset is added to plain texture draws, position is where
    /// the next item goes and advances after each one, and startPosition anchors the tray or tab
    /// box. size tracks the largest cross-axis extent (height in a horizontal strip, width in a
    /// vertical one), and boxDimensions is the inner area reported by uiSize.
    /// </summary>
    public class UIState
    {
        public Vec2 drawOffset;
        public Vec2 position;
        public Vec2 startPosition;
        public float size;
        public bool horizontal;
        public float spacing;
        public Vec2 boxDimensions;
        public int depth;
    }

    /// <summary>
    /// Subtype that lets the strip property tell strips apart from tab boxes on the shared stack.
    /// </summary>
    internal class StripState : UIState
    {

    }

    /// <summary>
    /// id is the concatenated tab names and keys the remembered selection, br is the box's
    /// bottom-right corner, and position walks right as each tab header is drawn.
    /// </summary>
    internal class TabBoxState : UIState
    {
        public string id;
        public Vec2 br;
        public List<string> tabs;
        public Sprite tabSprite;
        public Sprite tabSelectedSprite;
        public Sprite boxSprite;
    }

    /// <summary>
    /// Lock set while a dropdown, textbox, dialogue or file browser is open, and by a hovered
    /// checkbox. Widgets called after it in the same frame stop reacting to the mouse;
    /// System_UpdateUI clears it.
    /// </summary>
    private static bool _uiItemOpened = false;
    /// <summary>
    /// Call-order index the next dropdown will get this frame; _openDropdownIndex keeps the
    /// expanded dropdown's index across frames, or -1 when none is open.
    /// </summary>
    private static int _dropdownIndex = 0;
    private static int _openDropdownIndex = -1;
    /// <summary>
    /// Becomes true once the mouse enters the open list, after which the current selection is no
    /// longer highlighted by default.
    /// </summary>
    private static bool _dropdownHovered;
    /// <summary>
    /// One shared Textbox serves whichever UITextBox is open; it is moved over the clicked box when
    /// opened and back to its constructed coordinates when closed.
    /// </summary>
    private static Textbox _uiTextbox = new Textbox(-999999, -999999, 999999, 32, 0.5f, int.MaxValue, "");
    /// <summary>
    /// Call-order index of the next UITextBox this frame; _openTextboxIndex keeps the open one's
    /// index across frames, or -1.
    /// </summary>
    private static int _textboxIndex = 0;
    private static int _openTextboxIndex = -1;
    /// <summary>
    /// Text kept by UIGridSizeDialogue and UITextboxDialogue between frames; when null, the next
    /// dialogue call seeds it from pDefault.
    /// </summary>
    private static string _currentTextboxDialogueString = null;

    /// <summary>
    /// Subfolder below pPath being browsed, empty at the root and otherwise ending in '/'; the
    /// scroll offset is the index of the first listed entry.
    /// </summary>
    private static string _fileBrowserSubfolder = "";
    private static int _fileBrowserScrollOffset = 0;

    /// <summary>
    /// Call-order index of the next button. _clickedButton keeps the index of the button the press
    /// began on until the mouse is fully up, so a release activates only that button.
    /// </summary>
    private static int _uiButtonIndex = 0;
    private static int _clickedButton = -1;

    /// <summary>
    /// Must run once per frame before any widget: it restarts the call-order counters so each
    /// widget gets the same index as in the last frame, clears the lock and updates the shared
    /// textbox. The open dropdown and textbox indices survive on purpose.
    /// </summary>
    public static void System_UpdateUI()
    {
        _dropdownIndex = 0;
        _textboxIndex = 0;
        _uiButtonIndex = 0;
        _uiItemOpened = false;
        _uiTextbox.Update();
    }

    public static void System_PostUpdateUI()
    {
        // The pressed button is forgotten only once the left button reads None, after the Released
        // frame in which buttons check it for activation.
        if (Mouse.left == InputState.None && _clickedButton >= 0)
            _clickedButton = -1;
    }    

    /// <summary>
    /// Pass a 9-slice box sprite that visually represents the whole mouse hitbox.
    /// Sliced nine-painted appropriately.
    /// </summary>
    public static UIButtonState UIButton(string pText, Sprite pStyle, Sprite pStylePressed)
    {
        // Outside any UI state nothing is drawn and None is returned.
        if (Draw.uistate == null)
            return UIButtonState.None;
        // The offset is switched off because the button is placed at uistate.position directly;
        // the layout then advances by the size the button recorded.
        Draw._applyOffset = false;
        var result = Draw.UIButton(pText, pStyle, pStylePressed, Draw.uistate.position, Draw.uistate.depth);
        Draw._applyOffset = true;
        System_UpdateUIPositioning();

        return result;
    }

    /// <summary>
    /// Draws three layers at one depth: the overlay stretched and the background tiled over the
    /// same inner area, then the nine-slice border over the whole box. The inner area runs from pTL
    /// + backgroundOffsetTL to pBR + backgroundOffsetBR; null sprite arguments fall back to the
    /// current style's dialogue box sprites.
    /// </summary>
    public static void UIDialogueBox(Vec2 pTL, Vec2 pBR, Color pColor, int pDepth = 0, Sprite pBackgroundStyle = null, Sprite pOverlayStyle = null, Sprite pBorderStyle = null)
    {
        if (pBackgroundStyle == null)
            pBackgroundStyle = Style.currentStyle.dialogueBox.background;
        if (pOverlayStyle == null)
            pOverlayStyle = Style.currentStyle.dialogueBox.overlay;
        if (pBorderStyle == null)
            pBorderStyle = Style.currentStyle.dialogueBox.border;
        Stretched(pOverlayStyle,
                  (pTL + Style.currentStyle.dialogueBox.backgroundOffsetTL), (pBR - (pTL + Style.currentStyle.dialogueBox.backgroundOffsetTL)) + Style.currentStyle.dialogueBox.backgroundOffsetBR, pColor,
                  0, Vec2.Zero, pDepth);
        Repeating(pBackgroundStyle,
                  (pTL + Style.currentStyle.dialogueBox.backgroundOffsetTL), (pBR - (pTL + Style.currentStyle.dialogueBox.backgroundOffsetTL)) + Style.currentStyle.dialogueBox.backgroundOffsetBR, pColor,
                  0, Vec2.Zero, pDepth);
        UIBox(pBorderStyle, pTL, pBR, false, pDepth);
    }

    public static void UIBox(Sprite pStyle, Vec2 pTL, Vec2 pBR, bool pStretch = false, int pDepth = 0)
    {
        Draw.UIBox(pStyle, pTL, pBR, Color.White, pStretch, pDepth);
    }

    public static void UIBox(Sprite pStyle, float pX, float pY, float pWidth, float pHeight, bool pStretch = false, int pDepth = 0)
    {
        Draw.UIBox(pStyle, new Vec2(pX, pY), new Vec2(pX + pWidth, pY + pHeight), Color.White, pStretch, pDepth);
    }

    public static void UIBox(Sprite pStyle, float pX, float pY, float pWidth, float pHeight, Color pColor, bool pStretch = false, int pDepth = 0)
    {
        Draw.UIBox(pStyle, new Vec2(pX, pY), new Vec2(pX + pWidth, pY + pHeight), pColor, pStretch, pDepth);
    }

    /// <summary>
    /// Treats the sprite as a 3x3 grid: frames 0, 2, 6 and 8 are corners drawn as sprites, 1, 3, 5
    /// and 7 are edges and 4 is the centre. The box is inclusive, so pTL (0, 0) to pBR (31, 23) is
    /// 32x24; with 8-pixel frames the top edge spans 16 pixels from x 8 and the centre is 16x8.
    /// </summary>
    public static void UIBox(Sprite pStyle, Vec2 pTL, Vec2 pBR, Color pColor, bool pStretch = false, int pDepth = 0)
    {
        // A sprite without 9 frames is cut into frames a third of its texture size, and that cut
        // stays on the sprite for later calls.
        if (pStyle.numFrames != 9)
            pStyle.System_SetAnimationFrameSize(pStyle.texture.w / 3, pStyle.texture.h / 3, true);
        pStyle.animationFrame = 0;
        pStyle.depth = pDepth;
        var w = pStyle.width;
        var h = pStyle.height;

        var width = pBR.x - pTL.x + 1;
        var height = pBR.y - pTL.y + 1;

        // h was read from pStyle.height just above, so the y scale set here is the ratio of the
        // two readings; the x scale is kept as it is.
        pStyle.scale = new Vec2(pStyle.scale.x, h / pStyle.height);
        Draw.Sprite(pStyle, pTL.x, pTL.y);
        pStyle.animationFrame = 1;
        // With pStretch, a one-pixel-wide column taken where the middle frame starts is scaled to
        // the edge length; otherwise the whole frame is tiled through Repeating.
        if (pStretch)
            Draw.Tex2D(pStyle.texture, new Vec2(pTL.x + w, pTL.y), new Rectangle(pStyle.width, 0, 1, pStyle.height), pColor, 0, Vec2.Zero, new Vec2(width - w * 2, h / pStyle.height), pDepth);
        else
            Draw.Repeating(pStyle, new Vec2(pTL.x + w, pTL.y), new Vec2(width - w * 2, h), pColor, 0, Vec2.Zero, pDepth);
        pStyle.animationFrame = 2;
        pStyle.scale = new Vec2(pStyle.scale.x, h / pStyle.height);
        Draw.Sprite(pStyle, pTL.x + (width - w), pTL.y);
        pStyle.depth = pDepth;
        pStyle.animationFrame = 3;
        if (pStretch)
            Draw.Tex2D(pStyle.texture, new Vec2(pTL.x, pTL.y + h), new Rectangle(0, pStyle.height, pStyle.width, 1), pColor, 0, Vec2.Zero, new Vec2(1, height - h * 2), pDepth);
        else
            Draw.Repeating(pStyle, new Vec2(pTL.x, pTL.y + h), new Vec2(w, height - h * 2), pColor, 0, Vec2.Zero, pDepth);
        pStyle.animationFrame = 4;
        // The centre is always stretched from a single pixel at frame 4's top-left, scaled to the
        // inner width and height.
        Draw.Tex2D(pStyle.texture, new Vec2(pTL.x + w, pTL.y + h), new Rectangle(pStyle.width, pStyle.height, 1, 1), pColor, 0, Vec2.Zero, new Vec2(width - w * 2, height - h * 2), pDepth);
        pStyle.animationFrame = 5;
        if (pStretch)
            Draw.Tex2D(pStyle.texture, new Vec2(pTL.x + (width - w), pTL.y + h), new Rectangle(pStyle.width * 2, pStyle.height, pStyle.width, 1), pColor, 0, Vec2.Zero, new Vec2(1, height - h * 2), pDepth);
        else
            Draw.Repeating(pStyle, new Vec2(pTL.x + (width - w), pTL.y + h), new Vec2(w, height - h * 2), pColor, 0, Vec2.Zero, pDepth);
        pStyle.animationFrame = 6;
        pStyle.depth = pDepth;
        pStyle.scale = new Vec2(pStyle.scale.x, h / pStyle.height);
        Draw.Sprite(pStyle, pTL.x, pTL.y + (height - h));
        pStyle.animationFrame = 7;
        if (pStretch)
            Draw.Tex2D(pStyle.texture, new Vec2(pTL.x + w, pTL.y + (height - h)), new Rectangle(pStyle.width, pStyle.height * 2, 1, pStyle.height), pColor, 0, Vec2.Zero, new Vec2(width - w * 2, h / pStyle.height), pDepth);
        else
            Draw.Repeating(pStyle, new Vec2(pTL.x + w, pTL.y + (height - h)), new Vec2(width - w * 2, h), pColor, 0, Vec2.Zero, pDepth);
        pStyle.animationFrame = 8;
        pStyle.scale = new Vec2(pStyle.scale.x, h / pStyle.height);
        Draw.Sprite(pStyle, pTL.x + (width - w), pTL.y + (height - h));
    }

    public static bool uiFocused
    {
        get
        {
            // True while an item is open in this frame or the mouse is over UI; UITabs checks it
            // before accepting a click.
            return Draw._uiItemOpened || Mouse.hoveringUI;
        }
    }

    /// <summary>
    /// Direct access to the lock; setting it true makes later buttons, checkboxes and file entries
    /// in this frame ignore the mouse until System_UpdateUI clears it.
    /// </summary>
    public static bool uiLocked
    {
        get
        {
            return Draw._uiItemOpened;
        }
        set
        {
            _uiItemOpened = value;
        }
    }

    /// <summary>
    /// Draws the closed box, then handles input by call-order index. A press inside the closed box
    /// opens it, and scrolling over it steps the selection. While open, it lists every option below
    /// and returns the clicked row's index; a right click or a left click away from the rows closes
    /// it and returns pSelection. While another item holds the lock it is only drawn.
    /// </summary>
    public static int UIDropdown(List<string> pOptions, int pSelection, Vec2 pPosition, Vec2 pSize, int pDepth = 0, List<Sprite> icons = null, bool pSmall = false, Sprite pButtonDropdown = null, Sprite pButtonDropdownPressed = null, bool navigable = false)
    {
        // The small variant halves the dropdown font for the label and the list; every return
        // below sets the scale back to (1, 1).
        if (pSmall)
            Style.currentStyle.dropdown.font.font.scale = new Vec2(0.5f, 0.5f);
        else
            Style.currentStyle.dropdown.font.font.scale = new Vec2(1, 1);
        // A custom button replaces the bordered box and label, and its sprite size becomes the hit
        // area.
        if (pButtonDropdown != null)
        {
            UIButton(pButtonDropdown, pButtonDropdownPressed, pPosition, pDepth);
            pSize = new Vec2(pButtonDropdown.width, pButtonDropdown.height);
        }
        else
        {
            UIBox(Style.currentStyle.dropdown.border, pPosition, pPosition + pSize, Color.White, true, pDepth);
            var b = pSmall ? Style.currentStyle.dropdown.buttonSmall : Style.currentStyle.dropdown.button;
            // The arrow button's right side lines up with the box's inclusive right edge at
            // pPosition.x + pSize.x.
            UIButton(b, b, pPosition + new Vec2(pSize.x - b.w + 1, 0), pDepth);
            // A negative selection shows no label; when icons are given the selected icon is drawn
            // instead of the text.
            if (pSelection >= 0)
            {
                if (icons != null)
                {
                    Sprite(icons[pSelection],
                           pPosition + new Vec2(2, 2),
                           pDepth);
                }
                else
                {
                    Style.currentStyle.dropdown.font.font.Render(pOptions[pSelection],
                                         pPosition + new Vec2(2, 2),
                                         Style.currentStyle.dropdown.font.color, pDepth, false, pSmall ? (pSize.x - 8) : (pSize.x - 12));
                }
            }
        }

        if (Draw._uiItemOpened)
        {
            Style.currentStyle.dropdown.font.font.scale = new Vec2(1, 1);
            return pSelection;
        }

        // The list's rows draw at this depth + 2, 12 above the closed box, and its frame at + 1,
        // so the open list covers nearby widgets.
        pDepth += 10;
        // Bounds are exclusive, so a mouse exactly on the edge does not count, and nothing here
        // reacts while any dropdown is open.
        if (Draw._openDropdownIndex == -1 &&
            Mouse.x > pPosition.x &&
            Mouse.x < pPosition.x + pSize.x &&
            Mouse.y > pPosition.y &&
            Mouse.y < pPosition.y + pSize.y)
        {
            Mouse.mouseUIHoverCount++;
            if (Mouse.left == InputState.Pressed)
            {
                // Opening records this dropdown's index; the list first appears on the next frame
                // because this branch and the open branch below exclude each other.
                Draw._openDropdownIndex = Draw._dropdownIndex;
                Draw._dropdownHovered = false;
            }
            // Negative scroll steps back and positive forward, clamped to 0 and Count - 1:
            // selection 0 scrolled back stays 0.
            if (Mouse.scroll < 0)
            {
                pSelection--;
                if (pSelection < 0)
                    pSelection = 0;
            }
            else if (Mouse.scroll > 0)
            {
                pSelection++;
                if (pSelection >= pOptions.Count)
                    pSelection = pOptions.Count - 1;
            }
        }
        else if (Draw._openDropdownIndex == Draw._dropdownIndex)
        {
            // Locks only the widgets called after this dropdown in the frame.
            Draw._uiItemOpened = true;
            if (Mouse.right == InputState.Pressed)
            {
                Draw._openDropdownIndex = -1;
                Draw._dropdownHovered = false;
                Style.currentStyle.dropdown.font.font.scale = new Vec2(1, 1);
                return pSelection;
            }

            // The list starts 2 pixels right of and below the closed box. Its width is the widest
            // option or icon but never narrower than the box, and rows step by elemHeight + 1, so
            // 8-pixel text rows step by 9.
            var position = pPosition + new Vec2(2, pSize.y + 2);
            float width = 0;
            float elemHeight = 0;

            if (icons != null)
            {
                float iconHeight = 0;
                foreach (var img in icons)
                {
                    width = Math.Max(img.w + 1, width);
                    iconHeight = Math.Max(img.h + 1, iconHeight);
                }
                elemHeight = iconHeight;
            }
            else
            {
                foreach (var str in pOptions)
                {
                    width = System.Math.Max(Style.currentStyle.dropdown.font.font.GetWidth(str), width);
                }
                elemHeight = Style.currentStyle.dropdown.font.font.characterHeight;
            }
            if (width < pSize.x)
                width = pSize.x;

            int i = 0;
            foreach (var option in pOptions)
            {
                bool hovering = Mouse.Check(position + new Vec2(-2, -2), new Vec2(width + 3, elemHeight + 2));
                // A row is highlighted when hovered, when it is the first row and the mouse has
                // entered the list and moved above it, when it is the last row and the mouse is
                // below it, or, before the mouse has entered the list, when it is the current
                // selection.
                if (hovering || (Draw._dropdownHovered && i == 0 && Mouse.y <= (position.y - 2)) || (i == pOptions.Count - 1 && Mouse.y >= (position.y + elemHeight))
                    || (!Draw._dropdownHovered && i == pSelection))
                {
                    if (hovering)
                    {
                        Mouse.mouseUIHoverCount++;
                        Draw._dropdownHovered = true;
                    }
                    Draw.Rect(position + new Vec2(-1, -1), position + new Vec2(width, elemHeight), Style.currentStyle.dropdown.selectionColor, pDepth + 2);
                    // Both a press and a hover are needed; clicking a row closes the list and
                    // returns that row's index.
                    if (Mouse.left == InputState.Pressed & hovering)
                    {
                        Draw._openDropdownIndex = -1;
                        Style.currentStyle.dropdown.font.font.scale = new Vec2(1, 1);
                        return i;
                    }
                }
                // Entries equal to "@LOAD" or "@ADD" show a fixed editor icon and "..." instead of
                // their own text.
                if (option == "@LOAD")
                {
                    Draw.Sprite("engine/editor/dropdownLoadIcon",
                                position + new Vec2(-1, -1),
                                pDepth + 2);
                    Style.currentStyle.dropdown.font.font.Render("...",
                                        position + new Vec2(12, 0),
                                        Style.currentStyle.dropdown.font.color, pDepth + 2, false);
                }
                else if (option == "@ADD")
                {
                    Draw.Sprite("engine/editor/dropdownAddIcon",
                                position + new Vec2(-1, -1),
                                pDepth + 2);
                    Style.currentStyle.dropdown.font.font.Render("...",
                                        position + new Vec2(12, 0),
                                        Style.currentStyle.dropdown.font.color, pDepth + 2, false);
                }
                else if (icons != null)
                {
                    Draw.Sprite(icons[i], position, pDepth + 2);
                }
                else
                {
                    Style.currentStyle.dropdown.font.font.Render(option,
                                        position,
                                        Style.currentStyle.dropdown.font.color, pDepth + 2, false);
                }
                position.y += elemHeight + 1;
                i++;
            }
            // Reached only when the press was not on a row, since a press on a hovered row has
            // already returned, so the list closes with the selection unchanged.
            if (Mouse.left == InputState.Pressed)
            {
                Draw._openDropdownIndex = -1;
                Draw._dropdownHovered = false;
                Style.currentStyle.dropdown.font.font.scale = new Vec2(1, 1);
                return pSelection;
            }
            // The list frame starts below the closed box and is (elemHeight + 1) per option plus
            // one tall: three 8-pixel rows give 28.
            Draw.UIBox(Style.currentStyle.textbox,
                       pPosition + new Vec2(0, pSize.y),
                       pPosition + new Vec2(width + 2, (elemHeight + 1) * pOptions.Count + 1 + pSize.y),
                       Color.White, true, pDepth + 1);
        }

        // The counter moves on only on this path and the open-branch returns leave it as it is.
        Draw._dropdownIndex++;
        Style.currentStyle.dropdown.font.font.scale = new Vec2(1, 1);
        return pSelection;
    }

    public static bool UICheckBox(bool pValue, Vec2 pPosition, int pDepth = 0, bool pHoverFrame = true, bool navigable = false)
    {
        // Uses the current style's checkbox sprite; the navigable flag is not passed on.
        return Draw.UICheckBox(Style.currentStyle.checkbox, pValue, pPosition, pDepth, pHoverFrame);
    }

    public static bool UICheckBox(Sprite pStyle, bool pValue, Vec2 pPosition, int pDepth = 0, bool pHoverFrame = true)
    {
        bool hovering = false;
        // The hit area is always the current style checkbox's size, whatever sprite pStyle is.
        if (!Draw.uiLocked &&
            Collision.Point(Mouse.position, new Rectangle(pPosition.x, pPosition.y, Style.currentStyle.checkbox.w, Style.currentStyle.checkbox.h)))
        {
            // Hovering sets the lock, so buttons and checkboxes called after this one in the frame
            // ignore the mouse.
            Draw.uiLocked = true;
            Mouse.mouseUIHoverCount++;
            hovering = true;
            if (Mouse.left == InputState.Pressed)
                pValue = !pValue;
        }

        // Frame 1 shows checked and 0 unchecked; when hovered, frame 2 is drawn on top at the same
        // depth as an overlay.
        pStyle.frame = pValue ? 1 : 0;
        Draw.Sprite(pStyle,
                    pPosition,
                    pDepth);
        if (hovering && pHoverFrame)
        {
            pStyle.frame = 2;
            Draw.Sprite(pStyle,
                        pPosition,
                        pDepth);
        }
        return pValue;
    }

    public static bool previousTextboxWasFocused
    {
        get
        {
            // True when the UITextBox called just before this point is the open one, since every
            // UITextBox return advances _textboxIndex by one.
            return Draw._openTextboxIndex == Draw._textboxIndex - 1;
        }
    }

    /// <summary>
    /// Edits int, float or string values in a textbox. A press inside records its call-order index
    /// and moves the shared _uiTextbox over it. While open, the shared textbox is rendered, and
    /// when it loses focus its text is converted back to T. Floats are shown with two decimals, so
    /// 1.234 appears as 1.23.
    /// </summary>
    public static T UITextBox<T>(T pValue, Vec2 pPosition, Vec2 pSize, int pDepth = 0, int pCutoffBias = 0, bool pRightAlign = false)
    {
        // A null string becomes empty so the ToString call below has a value to work on.
        if (typeof(T) == typeof(string) && pValue == null)
            pValue = (T)(object)"";

        Draw.UIBox(Style.currentStyle.textbox,
                                    pPosition,
                                    pPosition + pSize, Color.White, true, pDepth);

        string valueStr = pValue.ToString();
        if (typeof(T) == typeof(float))
        {
            valueStr = ((float)(object)pValue).ToString("0.00");
        }

        // While this box is open the shared textbox does the editing and drawing, and the method
        // returns before the label is drawn.
        if (Draw._openTextboxIndex == Draw._textboxIndex)
        {
            Draw._uiItemOpened = true;
            Draw._uiTextbox.Render();
            // Losing focus commits the edit. Convert.ToInt32 and ToSingle parse the text, and a
            // failed parse leaves pValue unchanged while the box still closes.
            if (Draw._uiTextbox.inFocus == false)
            {
                try
                {
                    if (typeof(T) == typeof(int))
                        pValue = (T)Convert.ChangeType(Convert.ToInt32(Draw._uiTextbox.text), typeof(T));
                    else if (typeof(T) == typeof(float))
                        pValue = (T)Convert.ChangeType(Convert.ToSingle(Draw._uiTextbox.text), typeof(T));
                    else if (typeof(T) == typeof(string))
                        pValue = (T)Convert.ChangeType(Draw._uiTextbox.text, typeof(T));
                }
                catch (Exception)
                {
                }

                // The shared textbox goes back to the coordinates it was constructed with, and no
                // textbox is open any more.
                Draw._uiTextbox.position = new Vec2(-999999, -999999);
                Draw._openTextboxIndex = -1;
            }
            Draw._textboxIndex++;
            return pValue;
        }
        else if (Draw._openTextboxIndex == Draw._textboxIndex && Draw._currentTextboxString != null)
            valueStr = Draw._currentTextboxString;

        // Right alignment makes the text end at pSize.x; both branches cap the drawn width at
        // pSize.x - 2 + pCutoffBias.
        if (pRightAlign)
        {
            Style.currentStyle.text.font.Render(valueStr, pPosition + new Vec2(pSize.x - Style.currentStyle.text.font.GetWidth(valueStr), 2), Style.currentStyle.text.color, pDepth, false, pSize.x - 2 + pCutoffBias);
        }
        else
        {
            Style.currentStyle.text.font.Render(valueStr, pPosition + new Vec2(2, 2), Style.currentStyle.text.color, pDepth, false, pSize.x - 2 + pCutoffBias);
        }

        // Another item holds the lock, so this box is only drawn.
        if (Draw._uiItemOpened)
        {
            Draw._textboxIndex++;
            return pValue;
        }

        // Bounds are exclusive, and nothing reacts while any textbox is open.
        if (Draw._openTextboxIndex == -1 &&
            Mouse.x > pPosition.x &&
            Mouse.x < pPosition.x + pSize.x &&
            Mouse.y > pPosition.y &&
            Mouse.y < pPosition.y + pSize.y)
        {
            Mouse.mouseUIHoverCount++;
            EditorBase.cursor = EditorCursor.EditText;
            if (Mouse.left == InputState.Pressed)
            {
                // Opening copies position, a size 16 wider than the box, the current text, font
                // scale and depth onto the shared textbox, clears Keyboard.input, gives it focus
                // and updates it once straight away.
                Draw._openTextboxIndex = Draw._textboxIndex;
                Keyboard.input = "";
                Draw._currentTextboxString = "";
                Draw._uiTextbox.position = pPosition + new Vec2(2, 2);
                Draw._uiTextbox.size = new Vec2(pSize.x + 16, pSize.y);
                Draw._uiTextbox.text = valueStr;
                Draw._uiTextbox.enterConfirms = true;
                Draw._uiTextbox.Reset();
                Draw._uiTextbox.font.scale = Style.currentStyle.text.font.scale;
                Draw._uiTextbox.depth = pDepth;
                Draw._uiTextbox.GainFocus(true);
                Draw._uiTextbox.Update();
            }
            // Positive scroll decrements and clamps at 0, and negative scroll increments: 0
            // scrolled up stays 0.
            if (typeof(T) == typeof(int))
            {
                int value = (int)(object)pValue;
                if (Mouse.scroll > 0)
                {
                    value--;
                    if (value < 0)
                        value = 0;
                }
                else if (Mouse.scroll < 0)
                    value++;
                pValue = (T)(object)value;
            }
        }
        else if (Draw._openTextboxIndex == Draw._textboxIndex)
        {
            Draw._uiItemOpened = true;
            if (Mouse.right == InputState.Pressed)
            {
                Draw._openTextboxIndex = -1;
                Draw._textboxIndex++;
                return pValue;
            }
            Draw._currentTextboxString = Keyboard.input;
            if (Keyboard.Pressed(Keys.ENTER))
            {
                try
                {
                    if (typeof(T) == typeof(int))
                        pValue = (T)Convert.ChangeType(Convert.ToInt32(Draw._currentTextboxString), typeof(T));
                    else if (typeof(T) == typeof(float))
                        pValue = (T)Convert.ChangeType(Convert.ToSingle(Draw._currentTextboxString), typeof(T));
                    else if (typeof(T) == typeof(string))
                        pValue = (T)Convert.ChangeType(Draw._currentTextboxString, typeof(T));
                }
                catch (Exception)
                {
                }
                Draw._openTextboxIndex = -1;
                Draw._textboxIndex++;
                return pValue;
            }
        }

        Draw._textboxIndex++;
        return pValue;
    }

    /// <summary>
    /// Tabs run left to right and each overlaps the previous by one pixel. The selected tab uses
    /// frame 0 at pDepth and the others frame 1 two below it, with the caption centred 4 pixels
    /// down. A press sets the selection only while uiFocused is false; otherwise pSelectedTab is
    /// returned unchanged.
    /// </summary>
    public static int UITabs(Sprite pTabStyle, List<string> pTabs, int pSelectedTab, Vec2 pPosition, int pDepth = 0)
    {
        int i = 0;
        foreach (var tab in pTabs)
        {
            bool selected = pSelectedTab == i;
            pTabStyle.frame = selected ? 0 : 1;
            Draw.Sprite(pTabStyle,
                        pPosition,
                        selected ? pDepth : pDepth - 2);
            Style.currentStyle.textCaption.font.scale = new Vec2(1, 1);
            Style.currentStyle.textCaption.font.Render(tab,
                                   pPosition + new Vec2((float)(pTabStyle.w / 2), 4) - new Vec2(Style.currentStyle.textCaption.font.GetWidth(tab) / 2, 0),
                                   Style.currentStyle.text.color,
                                   pDepth);
            
            if (!Draw.uiFocused && 
                Mouse.x > pPosition.x &&
                Mouse.x < pPosition.x + pTabStyle.width &&
                Mouse.y > pPosition.y &&
                Mouse.y < pPosition.y + pTabStyle.height)
            {
                if (Mouse.left == InputState.Pressed)
                    pSelectedTab = i;
            }

            pPosition += new Vec2(pTabStyle.width - 1, 0);
            i++;
        }

        return pSelectedTab;
    }

    public static int UIConfirmationDialogue(string pCaption, string pText, string pOption1, string pOption2)
    {
        return Draw.UIConfirmationDialogue(pCaption, pText, new string[] { pOption1, pOption2 });
    }

    /// <summary>
    /// Modal dialogue centred in Layer.Current at depth 500, over the camera view covered with
    /// black scaled by 0.5. It is called every frame until it returns the clicked option's index;
    /// -1 means no choice yet.
    /// </summary>
    public static int UIConfirmationDialogue(string pCaption, string pText, string[] pOptions)
    {
        Style.currentStyle.textCaption.scale = 1;

        int depth = 500;
        float width = 0;
        foreach(var opt in pOptions)
        {
            width += Style.currentStyle.textCaption.font.GetWidth(opt) + 12;
        }
        var caption = Style.currentStyle.textCaption.font.GetWidth(pCaption);
        // The width is the largest of the button row (each option plus 12), the caption and 100:
        // options 20 and 30 wide give 74, so 100 is used.
        var w = System.Math.Max(System.Math.Max(width, caption), 100);
        // maxWidth is set only while the height is measured and cleared before drawing; the body
        // font is left at scale 0.5 when the method returns.
        Style.currentStyle.text.font.maxWidth = (int)w;
        Style.currentStyle.text.font.scale = new Vec2(0.5f, 0.5f);
        // The height fits the wrapped body at half scale plus two character heights and 18 pixels.
        var h = Style.currentStyle.text.font.GetHeight(pText) + Style.currentStyle.text.font.characterHeight * 2 + 18;
        Vec2 c = new Vec2(Layer.Current.width / 2, Layer.Current.height / 2);
        Draw.Rect(Layer.Current.camera.tl, Layer.Current.camera.br, Color.Black * 0.5f, depth - 1);
        var tl = c - new Vec2(w / 2, h / 2);
        var br = c + new Vec2(w / 2, h / 2);
        Draw.UIBox(Style.currentStyle.windowbox, tl, br, pDepth: depth);

        Style.currentStyle.text.font.maxWidth = 0;
        var pos = tl + new Vec2(w / 2, 12);
        // Each wrapped line is centred on the box's middle; lines step by character height times
        // the vertical scale plus one, so 8-pixel characters at 0.5 step by 5.
        foreach (var p in Style.currentStyle.text.font.BreakIntoLines(pText, (int)w))
        {
            Style.currentStyle.text.font.Render(p, pos - new Vec2(Style.currentStyle.text.font.GetWidth(p) / 2, 0), Style.currentStyle.text.color, depth);
            pos.y += Style.currentStyle.text.font.characterHeight * Style.currentStyle.text.font.scale.y + 1;
        }

        Style.currentStyle.textCaption.font.Render(pCaption,
                               tl + new Vec2((w / 2) - (Style.currentStyle.textCaption.font.GetWidth(pCaption) / 2), 3),
                               Style.currentStyle.text.color, depth);

        // The button row starts so its summed width is centred, one character height plus 6 above
        // the bottom edge.
        var cur = new Vec2(tl.x + w / 2 - (width / 2), br.y - Style.currentStyle.text.font.characterHeight - 6);
        int i = 0;
        foreach (var opt in pOptions)
        {
            if (Draw.UIButton(opt,
                              Style.currentStyle.button,
                              Style.currentStyle.buttonPressed,
                              cur, depth) == UIButtonState.Activated)
            {
                return i;
            }
            cur.x += Style.currentStyle.textCaption.font.GetWidth(opt) + 12;
            i++;
        }
        
        // Set after the buttons so they still take input in this frame, while widgets called later
        // are locked.
        Draw._uiItemOpened = true;
        return -1;
    }
    
    /// <summary>
    /// Same layout and results as UITextboxDialogue with pValue as the body text: it returns the
    /// edited string on OK, an empty string on CANCEL and null while undecided.
    /// </summary>
    public static string UIGridSizeDialogue(string pCaption, string pValue, string pDefault)
    {
        if (Draw._currentTextboxDialogueString == null)
            Draw._currentTextboxDialogueString = pDefault;
        int depth = 500;

        string[] options = new string[] { "OK", "CANCEL" };
        float width = 0;

        foreach (var opt in options)
        {
            width += Style.currentStyle.text.font.GetWidth(opt) + 12;
        }
        var caption = Style.currentStyle.text.font.GetWidth(pCaption);
        // The buttons are measured with the body font at the scale it has on entry: OK 10 wide and
        // CANCEL 30 wide give 64, so the minimum of 140 is used.
        var w = System.Math.Max(System.Math.Max(width, caption), 140);
        Style.currentStyle.text.font.maxWidth = (int)w;
        Style.currentStyle.text.font.scale = new Vec2(0.5f, 0.5f);
        var h = Style.currentStyle.text.font.GetHeight(pValue) + Style.currentStyle.text.font.characterHeight * 2 + 23;
        Vec2 c = new Vec2(Layer.Current.width / 2, Layer.Current.height / 2);

        Draw.Rect(Layer.Current.camera.tl, Layer.Current.camera.br, Color.Black * 0.5f, depth - 1);
        var tl = c - new Vec2(w / 2, h / 2);
        var br = c + new Vec2(w / 2, h / 2);
        Draw.UIBox(Style.currentStyle.windowbox, tl, br, pDepth: depth);

        Style.currentStyle.text.font.maxWidth = 0;
        var pos = tl + new Vec2(w / 2, 12);
        foreach (var p in Style.currentStyle.text.font.BreakIntoLines(pValue, (int)w))
        {
            Style.currentStyle.text.font.Render(p, pos - new Vec2(Style.currentStyle.text.font.GetWidth(p) / 2, 0), Style.currentStyle.text.color, depth);
            pos.y += Style.currentStyle.text.font.characterHeight * Style.currentStyle.text.font.scale.y + 1;
        }
        // The scale goes back to 1 for the caption, the text field and the buttons.
        Style.currentStyle.text.font.scale = new Vec2(1, 1);
        Style.currentStyle.text.font.Render(pCaption,
                               tl + new Vec2((w / 2) - (Style.currentStyle.text.font.GetWidth(pCaption) / 2), 3),
                               Style.currentStyle.text.color, depth);

        // The text field starts 4 pixels in from the box's left edge, below the last body line,
        // and is w - 8 wide by 8 high.
        var textCL = pos - new Vec2(w / 2 - 4, 0);

        // Going through UITextBox gives the field a textbox call-order index, and the shared
        // textbox edits it once clicked.
        Draw._currentTextboxDialogueString = Draw.UITextBox(Draw._currentTextboxDialogueString, textCL, new Vec2(w - 8, 8), depth);
        var cur = new Vec2(tl.x + w / 2 - (width / 2), br.y - Style.currentStyle.text.font.characterHeight - 6);
        int i = 0;
        foreach (var opt in options)
        {
            if (Draw.UIButton(opt,
                              Style.currentStyle.button,
                              Style.currentStyle.buttonPressed,
                              cur, depth) == UIButtonState.Activated)
            {
                if (i == 0)
                    return Draw._currentTextboxDialogueString;
                else
                    return "";
            }
            cur.x += Style.currentStyle.text.font.GetWidth(opt) + 12;
            i++;
        }

        // Set after the buttons so they stay clickable this frame while widgets called later are
        // locked.
        Draw._uiItemOpened = true;
        return null;
    }
    
    /// <summary>
    /// Prompts for text: it returns the edited string on OK, an empty string on CANCEL and null
    /// while undecided, so it is called each frame until the result is non-null.
    /// </summary>
    public static string UITextboxDialogue(string pCaption, string pText, string pDefault)
    {
        if (Draw._currentTextboxDialogueString == null)
            Draw._currentTextboxDialogueString = pDefault;
        int depth = 500;

        string[] options = new string[] { "OK", "CANCEL" };
        float width = 0;

        foreach(var opt in options)
        {
            width += Style.currentStyle.text.font.GetWidth(opt) + 12;
        }
        var caption = Style.currentStyle.text.font.GetWidth(pCaption);
        var w = System.Math.Max(System.Math.Max(width, caption), 140);
        Style.currentStyle.text.font.maxWidth = (int)w;
        Style.currentStyle.text.font.scale = new Vec2(0.5f, 0.5f);
        var h = Style.currentStyle.text.font.GetHeight(pText) + Style.currentStyle.text.font.characterHeight * 2 + 23;
        Vec2 c = new Vec2(Layer.Current.width / 2, Layer.Current.height / 2);

        Draw.Rect(Layer.Current.camera.tl, Layer.Current.camera.br, Color.Black * 0.5f, depth - 1);
        var tl = c - new Vec2(w / 2, h / 2);
        var br = c + new Vec2(w / 2, h / 2);
        Draw.UIBox(Style.currentStyle.windowbox, tl, br, pDepth: depth);

        Style.currentStyle.text.font.maxWidth = 0;
        var pos = tl + new Vec2(w / 2, 12);
        foreach (var p in Style.currentStyle.text.font.BreakIntoLines(pText, (int)w))
        {
            Style.currentStyle.text.font.Render(p, pos - new Vec2(Style.currentStyle.text.font.GetWidth(p) / 2, 0), Style.currentStyle.text.color, depth);
            pos.y += Style.currentStyle.text.font.characterHeight * Style.currentStyle.text.font.scale.y + 1;
        }
        Style.currentStyle.text.font.scale = new Vec2(1, 1);
        Style.currentStyle.text.font.Render(pCaption,
                               tl + new Vec2((w / 2) - (Style.currentStyle.text.font.GetWidth(pCaption) / 2), 3),
                               Style.currentStyle.text.color, depth);

        var textCL = pos - new Vec2(w / 2 - 4, 0);

        Draw._currentTextboxDialogueString = Draw.UITextBox(Draw._currentTextboxDialogueString, textCL, new Vec2(w - 8, 8), depth);
        var cur = new Vec2(tl.x + w / 2 - (width / 2), br.y - Style.currentStyle.text.font.characterHeight - 6);
        int i = 0;
        foreach (var opt in options)
        {
            if (Draw.UIButton(opt,
                              Style.currentStyle.button,
                              Style.currentStyle.buttonPressed,
                              cur, depth) == UIButtonState.Activated)
            {
                if (i == 0)
                    return Draw._currentTextboxDialogueString;
                else
                    return "";
            }
            cur.x += Style.currentStyle.text.font.GetWidth(opt) + 12;
            i++;
        }

        // Set after the buttons so they stay clickable this frame while widgets called later are
        // locked.
        Draw._uiItemOpened = true;
        return null;
    }
    
    public static string UIFileBrowser(string pTitle, string pPath, string pFilter, bool pSave, Vec2 pPosition, Vec2 pSize, int pDepth)
    {
        pPath += Draw._fileBrowserSubfolder;
        Rectangle rect = new Rectangle(pPosition, pSize);
        Draw.Rect(Layer.Current.camera.tl, Layer.Current.camera.br, Color.Black * 0.5f, pDepth - 1);
        Draw.UIBox(Style.currentStyle.windowboxWhite, pPosition, pPosition + pSize, pDepth: pDepth);
        if (Draw.UIButton(Style.currentStyle.windowX,
                          Style.currentStyle.windowX,
                          pPosition + new Vec2(pSize.x - Style.currentStyle.windowX.w + 1, 0),
                          pDepth) == UIButtonState.Activated)
        {
            Draw._fileBrowserScrollOffset = 0;
            return "@CANCEL";
        }
        var w = Style.currentStyle.textCaption.font.GetWidth(pTitle);
        Style.currentStyle.textCaption.font.scale = new Vec2(1, 1);
        Style.currentStyle.textCaption.font.Render(pTitle,
                               pPosition + new Vec2(pSize.x / 2 - w / 2 - 8, 2),
                               Style.currentStyle.text.color, pDepth);

        var objs = new List<string>();
        var dirs = new List<string>(Assets.GetDirectories(pPath, true));
        if (Draw._fileBrowserSubfolder != "") dirs.Insert(0, "..");
        objs.AddRange(dirs);
        var files = Assets.GetFiles(pPath, pFilter, true);
        objs.AddRange(files);
        if (pSave) objs.Add("New File...");

        float scrollBarWidth = 5;
        bool scroll = false;
        // Rows that fit are the height over the row height, minus one for the title row: a
        // 100-high box with 8-pixel characters fits 11 - 1 = 10.
        int visibleObjects = (int)(rect.height / (Style.currentStyle.text.font.characterHeight + 1)) - 1;
        if (objs.Count > visibleObjects)
        {
            scroll = true;

            var tl = rect.tr + new Vec2(-1 - scrollBarWidth, 11);
            var br = rect.br + new Vec2(-1, -1);
            Draw.Rect(tl,
                      br,
                      (Color)0xc7c7c7u, pDepth + 4);
            // The thumb height is the visible fraction, at least 0.2, times 80% of the box height:
            // 10 of 40 entries gives 0.25 x 0.8 x 100 = 20. Its top moves over the rest of the
            // track in proportion to the offset.
            var scrollH = (float)visibleObjects / objs.Count;
            if (scrollH < 0.2f) scrollH = 0.2f;
            scrollH *= rect.height * 0.8f;
            var scrollHB = br.y - tl.y - scrollH;
            var scrollY = (float)Draw._fileBrowserScrollOffset / (float)(objs.Count - visibleObjects);
            var scrollPos = tl + new Vec2(0, scrollY * scrollHB);

            Draw.Rect(scrollPos,
                      scrollPos + new Vec2(scrollBarWidth, scrollH),
                      (Color)0x575757u, pDepth + 4);
            // Positive scroll moves the first visible entry one further down the list; the offset
            // is then clamped to 0 through count - visible.
            if (Mouse.scroll > 0)
                Draw._fileBrowserScrollOffset++;
            else if (Mouse.scroll < 0)
                Draw._fileBrowserScrollOffset--;

            if (Draw._fileBrowserScrollOffset < 0)
                Draw._fileBrowserScrollOffset = 0;
            else if (Draw._fileBrowserScrollOffset > objs.Count - visibleObjects)
                Draw._fileBrowserScrollOffset = objs.Count - visibleObjects;
        }

        var cur = pPosition + new Vec2(2, 11);
        int i = 0;
        foreach (var obj in objs)
        {
            // Only entries in the scroll window are drawn, but i counts every entry so the folder
            // test below can compare it with the directory count.
            if (i >= Draw._fileBrowserScrollOffset && i < Draw._fileBrowserScrollOffset + visibleObjects)
            {
                // The display name has pPath and every ".xnb" removed.
                string path = obj.Replace(pPath, "");
                path = path.Replace(".xnb", "");
                // Directories, including "..", come first in objs, so an index below their count
                // marks a folder.
                bool isFolder = i < Enumerable.Count(dirs);
                if (!Draw.uiLocked && Mouse.Check(cur + new Vec2(-2, -1), new Vec2(pSize.x, Style.currentStyle.text.font.characterHeight + 1)))
                {
                    Mouse.mouseUIHoverCount++;
                    Draw.Rect(cur + new Vec2(-1, -1),
                              cur + new Vec2(pSize.x - (scroll ? (scrollBarWidth + 4) : 2), Style.currentStyle.text.font.characterHeight),
                              Style.currentStyle.dropdown.selectionColor, pDepth);
                    if (Mouse.left == InputState.Pressed)
                    {
                        if (isFolder)
                        {
                            // Going up drops the last folder: "a/b/" becomes "a/", and "a/"
                            // becomes the empty root.
                            if (Draw._fileBrowserSubfolder != "" & i == 0)
                            {
                                Draw._fileBrowserSubfolder = Draw._fileBrowserSubfolder.Substring(0, Draw._fileBrowserSubfolder.LastIndexOf("/"));
                                if (!Draw._fileBrowserSubfolder.Contains("/"))
                                    Draw._fileBrowserSubfolder = "";
                                else
                                    Draw._fileBrowserSubfolder = Draw._fileBrowserSubfolder.Substring(0, Draw._fileBrowserSubfolder.LastIndexOf("/") + 1);
                            }
                            else
                            {
                                // Entering appends the name and a slash, so "" followed by "maps"
                                // gives "maps/".
                                Draw._fileBrowserSubfolder = Draw._fileBrowserSubfolder + path + "/";
                            }
                            // Another folder's listing starts at its first entry.
                            Draw._fileBrowserScrollOffset = 0;
                        }
                        else
                        {
                            Draw._fileBrowserScrollOffset = 0;
                            // The returned path is relative to pPath: the subfolder plus the
                            // display name, with ".xnb" already removed.
                            return Draw._fileBrowserSubfolder + path;
                        }
                    }
                    // Hovering a .png shows a preview built from the path without ".png", at half
                    // scale above 32 pixels wide and quarter scale above 128, in a box at the
                    // row's right end.
                    if (!isFolder && path.Contains(".png"))
                    {
                        Sprite sprite = (Draw._fileBrowserSubfolder + path.Replace(".png", ""));
                        sprite.scale = new Vec2(1, 1);
                        if (sprite.w > 32)
                            sprite.scale = new Vec2(0.5f, 0.5f);
                        if (sprite.w > 128)
                            sprite.scale = new Vec2(0.25f, 0.25f);
                        var tl = cur + new Vec2(pSize.x - 8, -4);
                        Draw.UIBox(Style.currentStyle.box,
                                   tl,
                                   tl + new Vec2(sprite.w * sprite.scale.x + 3, sprite.h * sprite.scale.y + 3), false, pDepth + 1);
                        Draw.Sprite(sprite, tl + new Vec2(2, 2), pDepth + 1);
                    }
                }
                if (isFolder)
                {
                    Draw.Sprite("engine/editor/folderIcon",
                                cur + new Vec2(-1, 0),
                                pDepth);
                    Style.currentStyle.text.font.Render(path,
                                        cur + new Vec2(8, 0),
                                        Style.currentStyle.text.color, pDepth, false, pSize.x - 16);
                }
                else
                {
                    Style.currentStyle.text.font.Render(path,
                                        cur,
                                        Style.currentStyle.text.color, pDepth, false, pSize.x - 16);
                }
                // Rows step by character height + 1, the same height used to compute
                // visibleObjects.
                cur.y += Style.currentStyle.text.font.characterHeight + 1;
            }
            i++;
        }
        // Locks every widget called after the browser in this frame, even when it only lists.
        Draw._uiItemOpened = true;

        return null;
    }

    public static UIButtonState UIButton(string pText, Sprite pStyle, Sprite pStylePressed, float x, float y, int pDepth = 0, float pWidth = 0, float pHeight = 0)
    {
        return Draw.UIButton(pText, pStyle, pStylePressed, new Vec2(x, y), pDepth, pWidth, pHeight);
    }

    /// <summary>
    /// Draws a UI button.
    /// </summary>
    /// <param name="pText">Text.</param>
    /// <param name="pPosition">Position.</param>
    public static UIButtonState UIButton(string pText, Sprite pStyle, Sprite pStylePressed, Vec2 pPosition, int pDepth = 0, float pWidth = 0, float pHeight = 0)
    {
        pStyle.depth = pDepth;
        var textw = Style.currentStyle.textCaption.font.GetWidth(pText);
        if (pWidth != 0)
            _lastUIDrawWidth = pWidth;
        else
            _lastUIDrawWidth = textw + 8;
        var texth = Style.currentStyle.textCaption.font.GetHeight(pText);
        if (pHeight != 0)
            _lastUIDrawHeight = pHeight;
        else
            _lastUIDrawHeight = texth + 4;

        UIButtonState result = UIButtonState.None;
        bool pressed = false;
        if (!Draw.uiLocked &&
            Mouse.x > pPosition.x &&
            Mouse.y > pPosition.y &&
            Mouse.x < pPosition.x + _lastUIDrawWidth &&
            Mouse.y < pPosition.y + _lastUIDrawHeight)
        {
            result = UIButtonState.Hover;
            if (Mouse.left == InputState.Pressed)
            {
                _clickedButton = _uiButtonIndex;
            }
            if (Mouse.left == InputState.Down || Mouse.left == InputState.Released)
            {
                if (Mouse.left == InputState.Released && _clickedButton == _uiButtonIndex)
                    result = UIButtonState.Activated;
                pressed = true;
            }
        }

        // The caption is centred on half the height plus one, one more pixel down when pressed: a
        // height of 12 with 8-pixel characters at scale 1 puts its top at 7 - 4 = 3, or 4 when
        // pressed.
        var textOffset = _lastUIDrawHeight / 2 + 1;
        if (pressed)
        {
            // When one sprite serves both states, frame 1 marks pressed and frame 0 normal.
            if (pStyle == pStylePressed)
                pStylePressed.frame = 1;
            Draw.UIBox(pStylePressed,
                       pPosition,
                       pPosition + new Vec2(_lastUIDrawWidth + 2, _lastUIDrawHeight), true, pDepth);
            textOffset += 1;
        }
        else
        {
            if (pStyle == pStylePressed)
                pStyle.frame = 0;
            Draw.UIBox(pStyle,
                       pPosition,
                       pPosition + new Vec2(_lastUIDrawWidth + 2, _lastUIDrawHeight), true, pDepth);
        }
        Style.currentStyle.textCaption.font.Render(pText,
                               pPosition + new Vec2(_lastUIDrawWidth / 2 - textw / 2 + 2, textOffset - (Style.currentStyle.textCaption.font.characterHeight * Style.currentStyle.textCaption.font.scale.y) / 2),
                               Style.currentStyle.text.color,
                               pDepth + 1);

        _uiButtonIndex++;
        return result;
    }

    /// <summary>
    /// Uses the same press logic as the text button, but the hit area is the sprite's own size and
    /// the sprite is drawn directly rather than as a nine-slice box.
    /// </summary>
    public static UIButtonState UIButton(Sprite pStyle, Sprite pStylePressed, Vec2 pPosition, int pDepth = 0)
    {
        pStyle.depth = pDepth;
        _lastUIDrawWidth = pStyle.width;
        _lastUIDrawHeight = pStyle.height;

        UIButtonState result = UIButtonState.None;
        bool pressed = false;
        if (!Draw.uiLocked &&
            Mouse.x > pPosition.x &&
            Mouse.y > pPosition.y &&
            Mouse.x < pPosition.x + _lastUIDrawWidth &&
            Mouse.y < pPosition.y + _lastUIDrawHeight)
        {
            result = UIButtonState.Hover;
            if (Mouse.left == InputState.Pressed)
            {
                _clickedButton = _uiButtonIndex;
            }
            if (Mouse.left == InputState.Down || Mouse.left == InputState.Released)
            {
                if (Mouse.left == InputState.Released && _clickedButton == _uiButtonIndex)
                    result = UIButtonState.Activated;
                pressed = true;
            }
        }

        if (pressed)
        {
            if (pStyle == pStylePressed)
                pStylePressed.frame = 1;
            Sprite(pStylePressed,
                   pPosition,
                   pDepth);
        }
        else
        {
            if (pStyle == pStylePressed)
                pStyle.frame = 0;
            Draw.Sprite(pStyle,
                       pPosition,
                       pDepth); 
        }

        _uiButtonIndex++;
        return result;
    }

    public static bool applyUIOffset
    {
        get
        {
            return _applyOffset;
        }
    }
    

    public static Vec2 uiSize
    {
        get
        {
            // Zero outside any UI state; strips never set boxDimensions, so only tab boxes report
            // a non-zero size.
            if (Draw.uistate != null)
            {
                return Draw.uistate.boxDimensions;
            }
            return Vec2.Zero;
        }
    }

    public static float uiWidth
    {
        get
        {
            if (Draw.uistate != null)
            {
                return Draw.uistate.boxDimensions.x;
            }
            return 0;
        }
    }

    public static float uiHeight
    {
        get
        {
            if (Draw.uistate != null)
            {
                return Draw.uistate.boxDimensions.y;
            }
            return 0;
        }
    }

    /// <summary>
    /// Nested layout states; the top one supplies offsets and positioning. Each UIStartStrip or
    /// UIStartTabBox push is paired with a pop in UIEndStrip or UIEndTabBox.
    /// </summary>
    private static Stack<UIState> _uiStateStack = new Stack<UIState>();

    public static UIState uistate
    {
        get
        {
            if (_uiStateStack.Count > 0)
            {
                return _uiStateStack.Peek();
            }
            return null;
        }
    }

    /// <summary>
    /// Null when the stack is empty or its top is a tab box; tabBox below works the same way for
    /// tab boxes.
    /// </summary>
    private static StripState strip
    {
        get
        {
            if (_uiStateStack.Count > 0)
                return _uiStateStack.Peek() as StripState;
            return null;
        }
    }

    private static TabBoxState tabBox
    {
        get
        {
            if (_uiStateStack.Count > 0)
                return _uiStateStack.Peek() as TabBoxState;
            return null;
        }
    }

    /// <summary>
    /// Starts a strip at pPosition. Position, start and draw offset all begin there, so plain
    /// texture draws are relative to pPosition while uistate-based widgets follow the advancing
    /// position.
    /// </summary>
    public static void UIStartStrip(Vec2 pPosition, bool pHorizontal, int pDepth = 0, float pSpacing = 2)
    {
        var state = new StripState();
        state.position = state.startPosition = state.drawOffset = pPosition;
        state.horizontal = pHorizontal;
        state.spacing = pSpacing;
        state.depth = pDepth;
        _uiStateStack.Push(state);
    }

    /// <summary>
    /// Nests a strip in the current one and then sets the new strip's direction; with no strip on
    /// top nothing is pushed or changed.
    /// </summary>
    public static void UIStartStrip(bool pHorizontal)
    {
        UIStartStrip();
        if (strip != null)
            strip.horizontal = pHorizontal;
    }

    public static void UIStartStrip()
    {
        // The child starts at the parent's current position and copies its direction, spacing and
        // depth; nothing happens unless a strip is on top.
        if (strip == null) return;
        var state = new StripState();
        state.position = state.startPosition = state.drawOffset = strip.position;
        state.horizontal = strip.horizontal;
        state.spacing = strip.spacing;
        state.depth = strip.depth;
        _uiStateStack.Push(state);
    }

    /// <summary>
    /// Closes the top strip. It computes a tray around what was placed, optionally draws pTrayStyle
    /// one depth below, counts a hover over it, then pops and advances the parent. It returns the
    /// tray's bottom-right, or zero when the top is not a strip. Without a tray style, the parent
    /// advances by the last item's size.
    /// </summary>
    public static Vec2 UIEndStrip(Sprite pTrayStyle = null, float pSidePadding = 0)
    {
        if (strip == null) return Vec2.Zero;
        Draw._applyOffset = false;
        // With pSidePadding 0, raised to 2, a horizontal strip started at (10, 10) whose position
        // reached (60, 10) with size 12 gives tl (8, 8) and br (60, 24).
        pSidePadding += 2;
        Vec2 tl;
        Vec2 br;
        if (strip.horizontal)
        {
            tl = strip.startPosition + new Vec2(-pSidePadding, -2);
            br = new Vec2(strip.position.x + (pSidePadding - 2), strip.position.y + 2 + strip.size);
        }
        else
        {
            tl = strip.startPosition + new Vec2(-2, -pSidePadding);
            br = new Vec2(strip.position.x + 2 + strip.size, strip.position.y + (pSidePadding - 1));
        }
        
        if (pTrayStyle != null)
        {
            Draw.UIBox(pTrayStyle, tl, br, pDepth: strip.depth - 1);
            _lastUIDrawWidth = br.x - tl.x;
            _lastUIDrawHeight = br.y - tl.y;
        }

        if (Mouse.position.x > tl.x &&
            Mouse.position.y > tl.y &&
            Mouse.position.x < br.x &&
            Mouse.position.y < br.y)
        {
            Mouse.mouseUIHoverCount++;
        }

        Draw._applyOffset = true;
        System_PopUI();
        return br;
    }

    /// <summary>
    /// Draws at the top strip's position and depth, then advances the layout by the image size; it
    /// reads strip directly, so a strip must be on top of the stack.
    /// </summary>
    public static void UIImage(Sprite pImage)
    {
        Draw._applyOffset = false;
        pImage.depth = strip.depth;
        Draw.Sprite(pImage, strip.position);
        Draw._lastUIDrawWidth = pImage.width;
        Draw._lastUIDrawHeight = pImage.height;
        Draw._applyOffset = true;
        Draw.System_UpdateUIPositioning();
    }

    /// <summary>
    /// Selected tab index per tab-box id, kept across frames; tab boxes with identical tab names
    /// share one entry.
    /// </summary>
    private static Dictionary<string, int> _tabBoxSelections = new Dictionary<string, int>();

    /// <summary>
    /// The draw offset is 6 right and 25 down from pTL, and the inner size is the box less 11 by
    /// 30: (0, 0) to (200, 150) gives offset (6, 25) and dimensions 189x120. An id seen for the
    /// first time selects tab 0.
    /// </summary>
    public static void UIStartTabBox(Sprite pTabSprite, Sprite pTabSelectedSprite, Sprite pBoxSprite, Vec2 pTL, Vec2 pBR, int pDepth, params string[] pTabs)
    {
        string id = "";
        foreach (var tab in pTabs)
            id += tab;
        var state = new TabBoxState();
        state.id = id;
        state.tabs = new List<string>(pTabs);
        state.tabSprite = pTabSprite;
        state.tabSelectedSprite = pTabSelectedSprite;
        state.boxSprite = pBoxSprite;
        state.position = state.startPosition = pTL;
        state.drawOffset = state.position + new Vec2(6, 25);
        state.boxDimensions = new Vec2(pBR.x - pTL.x - 11, pBR.y - pTL.y - 30);
        state.br = pBR;
        state.depth = pDepth;
        if (!Draw._tabBoxSelections.ContainsKey(id))
            Draw._tabBoxSelections[id] = 0;
        Draw._uiStateStack.Push(state);
    }

    /// <summary>
    /// Draws one header at the tab box's running position and returns whether that tab is selected,
    /// so its content goes inside an if around the call. Headers are text width + 10 by text height
    /// + 14 and overlap by one pixel, and a press selects one in the same frame. Without a tab box
    /// on top or with an unknown name it draws nothing and returns false.
    /// </summary>
    public static bool UITabSelected(string pTab)
    {
        if (Draw.tabBox == null) return false;
        int index = Draw.tabBox.tabs.IndexOf(pTab);
        if (index < 0) return false;
        Draw._applyOffset = false;
        var w = Draw.TextWidth(pTab, 1);
        var h = Draw.TextHeight(pTab, 1);
        var br = Draw.tabBox.position + new Vec2(w + 10, h + 14);

        if (Mouse.x > Draw.tabBox.position.x &&
            Mouse.y > Draw.tabBox.position.y &&
            Mouse.x < br.x &&
            Mouse.y < br.y &&
            Mouse.left == InputState.Pressed)
        {
            Draw._tabBoxSelections[Draw.tabBox.id] = index;
        }

        if (Draw._tabBoxSelections[Draw.tabBox.id] == index)
            Draw.UIBox(Draw.tabBox.tabSelectedSprite, Draw.tabBox.position, br, 
                       pDepth: Draw.tabBox.depth);
        else
            Draw.UIBox(Draw.tabBox.tabSprite, Draw.tabBox.position, br, 
                       pDepth: Draw.tabBox.depth - 2);

        Draw.Text(pTab, Draw.tabBox.position + new Vec2(6, 8), Color.Black, 
                  pDepth: Draw.tabBox.depth + 1);

        Draw.tabBox.position += new Vec2(w + 9, 0);
        Draw._applyOffset = true;
        return Draw._tabBoxSelections[Draw.tabBox.id] == index;
    }

    /// <summary>
    /// Draws the box body from 21 below the start to br, one depth below the tab box, counts a
    /// hover over the whole area and pops the state; with no tab box on top it does nothing.
    /// </summary>
    public static void UIEndTabBox()
    {
        if (Draw.tabBox == null) return;
        Draw._applyOffset = false;
        Draw.UIBox(Draw.tabBox.boxSprite, Draw.tabBox.startPosition + new Vec2(0, 21), Draw.tabBox.br, pDepth: Draw.tabBox.depth - 1);
        if (Mouse.position.x > Draw.tabBox.startPosition.x &&
            Mouse.position.y > Draw.tabBox.startPosition.y &&
            Mouse.position.x < Draw.tabBox.br.x &&
            Mouse.position.y < Draw.tabBox.br.y)
        {
            Mouse.mouseUIHoverCount++;
        }
        Draw._applyOffset = true;
        Draw.System_PopUI();
    }

    /// <summary>
    /// Advances the current layout past the item just drawn, by its size + 2 + spacing along the
    /// strip, and raises size to the largest cross-axis extent: a 40-wide button with spacing 2
    /// moves x by 44.
    /// </summary>
    private static void System_UpdateUIPositioning()
    {
        if (Draw.uistate == null) return;
        if (Draw.uistate.horizontal)
        {
            Draw.uistate.position.x += Draw._lastUIDrawWidth + 2 + Draw.uistate.spacing;
            Draw.uistate.size = System.Math.Max(Draw.uistate.size, Draw._lastUIDrawHeight);
        }
        else
        {
            Draw.uistate.position.y += Draw._lastUIDrawHeight + 2 + Draw.uistate.spacing;
            Draw.uistate.size = System.Math.Max(Draw.uistate.size, Draw._lastUIDrawWidth);
        }
    }


    /// <summary>
    /// After the pop, the parent advances by the child's recorded size plus spacing, without the
    /// extra 2 used for single items; UIEndStrip records the tray size first when a tray is drawn.
    /// </summary>
    private static void System_PopUI()
    {
        Draw._uiStateStack.Pop();
        if (Draw.uistate != null)
        {
            if (Draw.uistate.horizontal)
            {
                Draw.uistate.position.x += Draw._lastUIDrawWidth + Draw.uistate.spacing;
                Draw.uistate.size = System.Math.Max(Draw.uistate.size, Draw._lastUIDrawHeight);
            }
            else
            {
                Draw.uistate.position.y += Draw._lastUIDrawHeight + Draw.uistate.spacing;
                Draw.uistate.size = System.Math.Max(Draw.uistate.size, Draw._lastUIDrawWidth);
            }
        }
    }

    /// <summary>
    /// Button results: None when the mouse is not over the button or the lock is set, Hover while
    /// over it, and Activated on the release that ends a press begun on the same button.
    /// </summary>
    public enum UIButtonState
    {
        None,
        Hover,
        Down,
        Activated
    }

    private static Sprite _defaultUIBox = new Sprite("engine/editor/tray", 0, 0);
}
