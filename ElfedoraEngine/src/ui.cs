/// <summary>
/// Supplies style values that fall back to other values when unset. UIStyleValue returns its own
/// value if one was set and it isn't null, otherwise its fallback's value, followed recursively,
/// and otherwise default(T). UIColor, UIFont, UISprite and UIVec2 add implicit conversions both
/// ways; converting from a plain value gives a set value with no fallback. Style holds the Text,
/// Dialogue and Dropdown structs, whose getters read nullable or null-checked backing fields and
/// fall back to the static defaultStyle when unset. currentStyle is the instance other code reads,
/// for example FilePane's tooltip border.
/// </summary>
public class UIStyleValue<T>
{
    private T _value;
    /// <summary>
    /// This flag separates "never set" from "set to the default". The getter still treats a stored
    /// null as unset, so assigning null to a reference type defers to the fallback.
    /// </summary>
    private bool _hasValue = false;

    public UIStyleValue<T> fallback;

    public T value
    {
        get
        {
            // The cast to object lets the null test compile for any T. A boxed value type is never
            // null, so for value types only _hasValue decides.
            if (_hasValue && (object)_value != null)
                return _value;
            if (fallback != null)
                return fallback.value;
            return default(T);
        }
        set
        {
            _value = value;
            _hasValue = true;
        }
    }

    public UIStyleValue(T pValue, UIStyleValue<T> pFallback)
    {
        // The value goes through the setter, so it counts as set even when pValue is default(T).
        value = pValue;
        fallback = pFallback;
    }

    /// <summary>
    /// Leaves the value unset: it reads as the fallback's value, or default(T) when there is no
    /// fallback.
    /// </summary>
    public UIStyleValue()
    {
    }
}

public class UIColor : UIStyleValue<Color>
{
    public static implicit operator Color(UIColor pUIColor)
    {
        return pUIColor.value;
    }

    public static implicit operator UIColor(Color pColor)
    {
        return new UIColor{value = pColor, fallback = null};
    }
}

public class UIFont : UIStyleValue<Font>
{
    public static implicit operator Font(UIFont pUIFont)
    {
        return pUIFont.value;
    }

    public static implicit operator UIFont(Font pFont)
    {
        return new UIFont{value = pFont, fallback = null};
    }
}

public class UISprite : UIStyleValue<Sprite>
{
    public static implicit operator Sprite(UISprite pUISprite)
    {
        return pUISprite.value;
    }

    public static implicit operator UISprite(Sprite pSprite)
    {
        return new UISprite{value = pSprite, fallback = null};
    }
}

public class UIVec2 : UIStyleValue<Vec2>
{
    public static implicit operator Vec2(UIVec2 pUISprite)
    {
        return pUISprite.value;
    }

    public static implicit operator UIVec2(Vec2 pPosition)
    {
        return new UIVec2{value = pPosition, fallback = null};
    }
}

public class Style
{
    /// <summary>
    /// This is a separate instance from defaultStyle. Editing it changes nothing that falls back,
    /// because every fallback reads defaultStyle.
    /// </summary>
    public static Style currentStyle = new Style();

    /// <summary>
    /// The reference is readonly, but its fields are not: editing defaultStyle's fields changes
    /// what every unset property returns.
    /// </summary>
    public static readonly Style defaultStyle = new Style();

    public struct Text
    {
        private float? _scale;
        private Color? _color;
        private Font _font;
        private int? _wrapWidth;
        private int? _numCharactersToDraw;
        private int? _lineSpacing;

        public float scale
        {
            get
            {
                // defaultStyle.text sets scale, color, font and wrapWidth in its initializer, so
                // these fallbacks resolve there instead of recursing further.
                if (_scale == null)
                    return defaultStyle.text.scale;
                return (float)_scale;
            }
            set { _scale = value; }
        }

        public Color color
        {
            get
            {
                if (_color == null)
                    return defaultStyle.text.color;
                return (Color)_color;
            }
            set { _color = value; }
        }

        public Font font
        {
            get
            {
                if (_font == null)
                    return defaultStyle.text.font;
                return _font;
            }
            set { _font = value; }
        }

        public int wrapWidth
        {
            get
            {
                if (_wrapWidth == null)
                    return defaultStyle.text.wrapWidth;
                return (int)_wrapWidth;
            }
            set { _wrapWidth = value; }
        }

        public int numCharactersToDraw
        {
            get
            {
                // Unlike the other fields, this one and lineSpacing use fixed defaults (-1 and 1)
                // rather than defaultStyle.
                if (_numCharactersToDraw == null)
                    return -1;
                return (int)_numCharactersToDraw;
            }
            set { _numCharactersToDraw = value; }
        }

        public int lineSpacing
        {
            get
            {
                if (_lineSpacing == null)
                    return 1;
                return (int)_lineSpacing;
            }
            set { _lineSpacing = value; }
        }

        /// <summary>
        /// The scale and character limit are written onto the Font returned by font before
        /// measuring, so they remain on that object afterwards.
        /// </summary>
        public float GetWidth(string pText)
        {
            font.scale = (Vec2)scale;
            font.numCharactersToDraw = numCharactersToDraw;
            return font.GetWidth(pText);
        }
    }

    public struct Dialogue
    {
        /// <summary>
        /// The Text fields are nullable because Text is a struct. For a Dialogue other than the
        /// default one, an unset speech or caption falls back to defaultStyle.text, not to
        /// defaultStyle.dialogueBox.
        /// </summary>
        private Text? _speech;
        private Text? _caption;

        public Sprite _border;
        public Sprite _background;
        public Sprite _overlay;
        public Vec2? _backgroundOffsetTL;
        public Vec2? _backgroundOffsetBR;
        public bool? _avatarOnTop;

        public Text speech
        {
            get
            {
                if (_speech == null)
                    return defaultStyle.text;
                return (Text)_speech;
            }
            set { _speech = value; }
        }

        public Text caption
        {
            get
            {
                if (_caption == null)
                    return defaultStyle.text;
                return (Text)_caption;
            }
            set { _caption = value; }
        }

        public Sprite border
        {
            get
            {
                // The sprite and offset getters fall back to defaultStyle.dialogueBox, whose
                // initializer sets each of them.
                if (_border == null)
                    return defaultStyle.dialogueBox.border;
                return _border;
            }
            set { _border = value; }
        }

        public Sprite background
        {
            get
            {
                if (_background == null)
                    return defaultStyle.dialogueBox.background;
                return _background;
            }
            set { _background = value; }
        }

        public Sprite overlay
        {
            get
            {
                if (_overlay == null)
                    return defaultStyle.dialogueBox.overlay;
                return _overlay;
            }
            set { _overlay = value; }
        }

        public Vec2 backgroundOffsetTL
        {
            get
            {
                if (_backgroundOffsetTL == null)
                    return defaultStyle.dialogueBox.backgroundOffsetTL;
                return (Vec2)_backgroundOffsetTL;
            }
            set { _backgroundOffsetTL = value; }
        }

        public Vec2 backgroundOffsetBR
        {
            get
            {
                if (_backgroundOffsetBR == null)
                    return defaultStyle.dialogueBox.backgroundOffsetBR;
                return (Vec2)_backgroundOffsetBR;
            }
            set { _backgroundOffsetBR = value; }
        }

        public bool avatarOnTop
        {
            get
            {
                // Unset means false; there is no lookup in defaultStyle.
                if (_avatarOnTop == null)
                    return false;
                return (bool)_avatarOnTop;
            }
            set { _avatarOnTop = value; }
        }
    }

    public struct Dropdown
    {
        public Text? _font;
        public Sprite _border;
        public Sprite _button;
        public Sprite _buttonSmall;
        public Color? _selectionColor;

        public Text font
        {
            get
            {
                // The dropdown's text settings fall back to the general text style.
                if (_font == null)
                    return defaultStyle.text;
                return (Text)_font;
            }
            set { _font = value; }
        }

        public Sprite border
        {
            get
            {
                // The fallback here is defaultStyle.textbox, because the default dropdown never
                // sets a border of its own.
                if (_border == null)
                    return defaultStyle.textbox;
                return _border;
            }
            set { _border = value; }
        }

        public Sprite button
        {
            get
            {
                if (_button == null)
                    return defaultStyle.dropdown.button;
                return _button;
            }
            set { _button = value; }
        }

        public Sprite buttonSmall
        {
            get
            {
                if (_buttonSmall == null)
                    return defaultStyle.dropdown.buttonSmall;
                return _buttonSmall;
            }
            set { _buttonSmall = value; }
        }

        public Color selectionColor
        {
            get
            {
                if (_selectionColor == null)
                    return defaultStyle.dropdown.selectionColor;
                return (Color)_selectionColor;
            }
            set { _selectionColor = value; }
        }
    }

    /// <summary>
    /// Every property read by the Text fallbacks is set here, which ends the chain.
    /// </summary>
    public Text text = new Text
    {
        color = (Color)5723991u,
        scale = 1f,
        font = new Font("engine/editor/editorFont_6"),
        wrapWidth = 0
    };

    /// <summary>
    /// Nothing falls back to textCaption; only explicit reads of this field use it.
    /// </summary>
    public Text textCaption = new Text
    {
        color = (Color)5723991u,
        scale = 1f,
        font = new Font("engine/editor/editorCaptionFont_4"),
        wrapWidth = 0
    };

    /// <summary>
    /// speech and caption are set here without wrapWidth, so reading dialogueBox.speech.wrapWidth
    /// falls through to defaultStyle.text.wrapWidth, which is 0. The sprites are assigned from path
    /// strings.
    /// </summary>
    public Dialogue dialogueBox = new Dialogue
    {
        speech = new Text
        {
                color = (Color)5723991u,
                scale = 1f,
                font = new Font("engine/editor/editorFont_6")
        },
        caption = new Text
        {
                color = (Color)5723991u,
                scale = 1f,
                font = new Font("engine/editor/editorCaptionFont_4")
        },
        border = "engine/ui/dialogueBoxBorder",
        background = "engine/ui/dialogueBoxBackground",
        overlay = "engine/ui/dialogueBoxGradient",
        backgroundOffsetTL = new Vec2(3f, 3f),
        backgroundOffsetBR = new Vec2(-3, -3)
    };

    /// <summary>
    /// The font and border are left unset, so defaultStyle.dropdown.font gives defaultStyle.text
    /// and border gives defaultStyle.textbox.
    /// </summary>
    public Dropdown dropdown = new Dropdown
    {
        button = "engine/editor/comboBoxButton:(7, 10)",
        buttonSmall = "engine/editor/comboBoxButtonSmall:(5, 6)",
        selectionColor = (Color)8892910u
    };

    /// <summary>
    /// These are plain sprite fields with no fallback logic. textbox is also the default dropdown
    /// border.
    /// </summary>
    public Sprite box = "engine/editor/innerBorder";
    public Sprite textbox = "engine/editor/whiteBox";
    public Sprite checkbox = "engine/editor/checkbox:(6, 6)";
    public Sprite windowbox = "engine/editor/genericTitleTray";
    public Sprite windowboxWhite = "engine/editor/whiteTitleTray";
    public Sprite windowX = "engine/editor/windowX:(10, 10)";
    public Sprite button = "engine/editor/textButton";
    public Sprite buttonPressed = "engine/editor/textButtonPressed";
}
