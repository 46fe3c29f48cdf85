using System.Collections.Generic;

/// <summary>
/// A bitmap font cut from the sprite sheet of its name: square cells of the size after the last
/// '_' in the name (8 without one), 16 to a row, from ' ' (32) on. A character's width is its
/// cell up to the last column that has a visible pixel; a blank cell is half a cell wide.
/// </summary>
public class Font
{
    private const int FirstCharacter = 32;
    private const int CharactersPerRow = 16;

    private string _name;
    private Tex2D _texture;
    private int _cellSize = 8;
    private int[] _widths;

    public Vec2 scale { get; set; } = Vec2.One;
    /// <summary>
    /// Lines longer than this (in scaled pixels) break at spaces; 0 never breaks.
    /// </summary>
    public int maxWidth { get; set; }
    /// <summary>
    /// Only this many characters are drawn; 0 draws all.
    /// </summary>
    public int numCharactersToDraw { get; set; }
    public int lineSpacing { get; set; } = 1;

    public Font(string pName)
    {
        _name = pName;
        int size;
        int cut = pName.LastIndexOf('_');
        if (cut >= 0 && int.TryParse(pName.Substring(cut + 1), out size) && size > 0)
            _cellSize = size;
    }

    public float characterHeight { get { return _cellSize; } }
    public int tallestSprite { get { return _cellSize; } }

    /// <summary>
    /// The sheet is read on first use, when the engine's content is there.
    /// </summary>
    private void System_Load()
    {
        if (_widths != null)
            return;
        _texture = Assets.Load<Tex2D>(_name);
        _widths = new int[CharactersPerRow * (_texture.height / _cellSize)];
        Color[] pixels = _texture.GetData();
        for (int c = 0; c < _widths.Length; c++)
        {
            int x0 = (c % CharactersPerRow) * _cellSize, y0 = (c / CharactersPerRow) * _cellSize;
            int width = 0;
            for (int x = 0; x < _cellSize && x0 + x < _texture.width; x++)
                for (int y = 0; y < _cellSize; y++)
                    if (pixels[x0 + x + (y0 + y) * _texture.width].a != 0)
                        width = x + 1;
            _widths[c] = width == 0 ? _cellSize / 2 : width;
        }
    }

    /// <summary>
    /// Unscaled advance of one character: its width and one pixel.
    /// </summary>
    private int Advance(char c)
    {
        System_Load();
        int i = c - FirstCharacter;
        if (i < 0 || i >= _widths.Length)
            return _cellSize / 2 + 1;
        return _widths[i] + 1;
    }

    private float LineWidth(string pLine)
    {
        float w = 0;
        foreach (char c in pLine)
            w += Advance(c);
        return w * scale.x;
    }

    private List<string> Lines(string pText)
    {
        if (maxWidth > 0)
            return BreakIntoLines(pText, maxWidth);
        return new List<string>(pText.Split('\n'));
    }

    /// <summary>
    /// Scaled width of the widest line.
    /// </summary>
    public float GetWidth(string pText)
    {
        float w = 0;
        foreach (string line in Lines(pText))
            w = System.Math.Max(w, LineWidth(line));
        return w;
    }

    public float GetHeight(string pText)
    {
        return Lines(pText).Count * (characterHeight + lineSpacing) * scale.y;
    }

    /// <summary>
    /// Splits at new lines, and before a word that would pass pWidth scaled pixels; a word longer
    /// than that stands alone.
    /// </summary>
    public List<string> BreakIntoLines(string pText, int pWidth)
    {
        List<string> lines = new List<string>();
        foreach (string paragraph in pText.Split('\n'))
        {
            string line = "";
            foreach (string word in paragraph.Split(' '))
            {
                string attempt = line == "" ? word : line + " " + word;
                if (line != "" && pWidth > 0 && LineWidth(attempt) > pWidth)
                {
                    lines.Add(line);
                    line = word;
                }
                else
                    line = attempt;
            }
            lines.Add(line);
        }
        return lines;
    }

    /// <summary>
    /// Draws the text from pPosition (each line centred on it when center is set), stopping at
    /// numCharactersToDraw characters and, when pCutoff is above 0, at pCutoff scaled pixels of a line.
    /// </summary>
    public void Render(string pText, Vec2 pPosition, Color pColor, int pDepth = 0, bool center = false, float pCutoff = 0)
    {
        System_Load();
        int drawn = 0;
        Vec2 pos = pPosition;
        foreach (string line in Lines(pText))
        {
            pos.x = pPosition.x - (center ? LineWidth(line) / 2 : 0);
            float lineX = 0;
            foreach (char c in line)
            {
                if (numCharactersToDraw > 0 && drawn >= numCharactersToDraw)
                    return;
                float advance = Advance(c) * scale.x;
                if (pCutoff > 0 && lineX + advance > pCutoff)
                    break;
                int i = c - FirstCharacter;
                if (i >= 0 && i < _widths.Length)
                {
                    Rectangle cell = new Rectangle((i % CharactersPerRow) * _cellSize, (i / CharactersPerRow) * _cellSize, _cellSize, _cellSize);
                    Draw.Tex2D(_texture, pos + new Vec2(lineX, 0), cell, pColor, 0, Vec2.Zero, scale, pDepth);
                }
                lineX += advance;
                drawn++;
            }
            drawn++;
            pos.y += (characterHeight + lineSpacing) * scale.y;
        }
    }
}

/// <summary>
/// The one-line text entry behind Draw.UITextBox: while in focus it shows what is typed
/// (Keyboard.input); Enter, when it confirms, or a click elsewhere ends the entry.
/// </summary>
public class Textbox
{
    private Font _font;
    private float _scale;
    private int _maxLength;
    private bool _inFocus;
    private bool _replaceText;
    private bool _focusClick;

    public Vec2 position { get; set; }
    public Vec2 size { get; set; }
    public string text { get; set; }
    public bool enterConfirms { get; set; }
    public int depth { get; set; }
    public bool inFocus { get { return _inFocus; } }

    public Font font
    {
        get
        {
            if (_font == null)
                _font = new Font("engine/editor/editorFont_6") { scale = new Vec2(_scale) };
            return _font;
        }
    }

    public Textbox(float pX, float pY, float pWidth, float pHeight, float pScale, int pMaxLength, string pText)
    {
        position = new Vec2(pX, pY);
        size = new Vec2(pWidth, pHeight);
        _scale = pScale;
        _maxLength = pMaxLength;
        text = pText;
    }

    public void Reset()
    {
        _inFocus = false;
        _replaceText = false;
    }

    /// <summary>
    /// With pSelectAll the first key typed replaces the whole text; otherwise typing goes on from
    /// it.
    /// </summary>
    public void GainFocus(bool pSelectAll)
    {
        _inFocus = true;
        _focusClick = true;
        _replaceText = pSelectAll;
        Keyboard.input = pSelectAll ? "" : text;
    }

    public void Update()
    {
        if (!_inFocus)
            return;
        // The click that gave the focus is not one elsewhere.
        if (Mouse.left == InputState.Pressed && !_focusClick && !Mouse.Check(position, size))
        {
            _inFocus = false;
            return;
        }
        _focusClick = false;
        // A typed Enter is caught even when the frame that saw the key press went by unseen.
        bool enter = Keyboard.input.Contains("\r") || Keyboard.Pressed(Keys.ENTER);
        string typed = Keyboard.input.Replace("\r", "").Replace("\n", "");
        if (typed.Length > _maxLength)
            typed = typed.Substring(0, _maxLength);
        Keyboard.input = typed;
        if (!_replaceText || typed != "")
        {
            text = typed;
            _replaceText = false;
        }
        if (enterConfirms && enter)
            _inFocus = false;
    }

    public void Render()
    {
        font.Render(text + (_inFocus && System.DateTime.Now.Millisecond / 500 == 0 ? "|" : ""), position, Color.Black, depth + 1);
    }
}
