/*
 * Draws one frame of a texture that is laid out as a grid of equal frames, and steps through named
 * frame sequences. Each render calls System_UpdateFrame, which advances the current animation by
 * its speed times the sprite's speed and maps the animation position to a grid cell. When the cell
 * changes it recomputes the source rectangle that Draw then uses. Construction sets the frame size
 * and, when a frame width is given, a "default" animation over every frame. Load parses a texture
 * name with optional property suffixes, caches one template per string and hands back copies.
 */
using System;
using System.Collections.Generic;

public class Sprite : HasTransform
{
	protected Tex2D _texture;
	private int _frameWidth;
	private int _frameHeight;
	private bool _flipH;
	private bool _flipV;
	public List<bool> _transparencyMap;
	/// <summary>
	/// Copy of the active definition, null when none is selected.
	/// </summary>
	private Sprite.AnimationDefinition? _animation;
    private bool _finished;
    /// <summary>
    /// Fractional progress toward the next animation position.
    /// </summary>
    private float _frameInc;
	private bool _hasAnimation;
    /// <summary>
    /// _animationFrame indexes the definition's frames array, while _frame is the grid cell
    /// actually drawn.
    /// </summary>
    private int _animationFrame;
    private int _frame;
	private int _totalFrames;
    private Rectangle _spriteBox;
    /// <summary>
    /// Animation position at the last change, so mapping and wrapping are skipped when nothing
    /// advanced.
    /// </summary>
    private int _lastFrame;

    public Tex2D frameTexture
    {
		get
		{
			// Refreshes the rectangle first if the frame changed since it was last computed.
			// GetChunk caches by rectangle, so repeated reads return the same texture.
			if (_lastImageIndex != _frame)
			{
				System_UpdateSpriteBox();
			}
			return _texture.GetChunk((int)_spriteBox.x, (int)_spriteBox.y, (int)_spriteBox.width, (int)_spriteBox.height);
		}
		set
		{
			_texture = value;
		}
	}

    public Tex2D texture
    {
        get
        {
            // Hands out a single-frame texture only when the texture is marked to split frames or
            // to wrap and the frame size differs from the whole texture. For example, a 64x32
            // wrapping texture with 32x32 frames returns the current 32x32 chunk, while a
            // single-frame sprite gets the texture itself.
            if ((_texture.breakFramesIntoTextures &&
				(w != _texture.w || h != _texture.h))||
                (_texture.wrap &&
                (w != _texture.w || h != _texture.h)))
            {
                return frameTexture;
            }
            return _texture;
        }
        set
        {
			_texture = value;
        }
    }

    public virtual int width
    {
        get
        {
            return _frameWidth;
        }
        set
        {
            _frameWidth = value;
        }
    }

    public virtual int w
    {
		get
        {
			return width;
		}
    }
    public virtual int height
    {
		get
        {
			return _frameHeight;
		}
        set
        {
            _frameHeight = value;
        }
    }

    public virtual int h
    {
		get
        {
			return height;
		}
    }
	public int facing
	{
		get
		{
			if (flipH)
			{
				return -1;
			}
			return 1;
		}
		set
		{
			// Negative values flip and zero or positive values unflip, so facing only ever reads
			// back as -1 or 1.
			if (value < 0)
			{
				flipH = true;
				return;
			}
			flipH = false;
		}
	}
	public bool flipH
	{
		get
		{
			return _flipH;
		}
		set
		{
			_flipH = value;
		}
	}
	public bool flipV
	{
		get
		{
			return _flipV;
		}
		set
		{
			_flipV = value;
		}
	}
	public Point _transparencyGridSize = new Point(0, 0);
    public void CenterOrigin()
    {
		center = new Vec2(Math.Round(width / 2f), Math.Round(height / 2f));
	}
	public void CalculateTransparency(Point pGrid)
	{
		// Cells are stored row by row, with cell (column j, row i) at index i * columns + j.
		// Integer division drops partial edge cells: a 100x50 texture with a 16x16 grid gives 6
		// columns by 3 rows, or 18 entries, and pixels past x 96 or y 48 are not examined. A zero
		// grid dimension throws on division.
		_transparencyGridSize = pGrid;
		_transparencyMap = new List<bool>();
		Color[] data = _texture.GetData();
		for (int i = 0; i < _texture.height / pGrid.y; i++)
		{
			for (int j = 0; j < _texture.width / pGrid.x; j++)
			{
				bool transparent = false;
				for (int k = 0; k < pGrid.y; k++)
				{
					for (int l = 0; l < pGrid.x; l++)
					{
						int pixelX = j * pGrid.x + l;
						int pixelY = i * pGrid.y + k;
						// A cell counts as transparent as soon as one pixel has alpha other than
						// 255; the breaks stop scanning that cell.
						if (pixelX < _texture.width && pixelY < _texture.height && data[pixelX + pixelY * _texture.width].a != 255)
						{
							transparent = true;
							break;
						}
					}
					if (transparent)
					{
						break;
					}
				}
				_transparencyMap.Add(transparent);
			}
		}
	}
	/// <summary>
	/// Multiplies every animation's own speed. It is 0.25 by default, 0 after the default animation
	/// is added so that animation holds still, and 1 once the first AddAnimation call replaces it.
	/// </summary>
	public float _speed = 0.25f;
    public float speed
    {
		get
		{
			return _speed;
		}
		set
		{
			_speed = value;
		}
	}
	public bool finished
	{
		get
		{
			return _finished;
		}
		set
		{
			_finished = value;
		}
	}
	public int animationFrame
	{
		get
		{
			return _animationFrame;
		}
		set
		{
            // Setting through this property restarts progress toward the next frame and clears
            // finished, unlike SetFrameWithoutReset.
            SetFrameWithoutReset(value);
			_frameInc = 0f;
			_finished = false;
		}
	}
	public string animation
	{
		get
		{
			if (_animation == null)
			{
				// An empty string means no animation is selected.
				return "";
			}
			return ((Sprite.AnimationDefinition)_animation).name;
		}
        set
        {
			SetAnimation(value);
		}
	}
	public int frame
	{
		get
		{
			return _frame;
		}
		// Writes the grid cell directly; a running animation overwrites it the next time its
		// position changes.
		set
		{
			_frame = value;
		}
	}

    public int numFrames
    {
        get
        {
            return _totalFrames;
        }
    }
	public void SetFrameWithoutReset(int frame)
	{
		_animationFrame = frame;
		if (_animation != null)
		{
            // Clamps to the definition's range, then maps through frames. With frames {4, 5, 6}, a
            // request of 7 clamps to 2 and draws cell 6. An empty frames array clamps to 0, and
            // the lookup then throws.
            if (_animationFrame >= ((Sprite.AnimationDefinition)_animation).frames.Length)
            {
				_animationFrame = ((Sprite.AnimationDefinition)_animation).frames.Length - 1;
			}
			if (_animationFrame < 0)
			{
				_animationFrame = 0;
			}
			_frame = ((Sprite.AnimationDefinition)_animation).frames[_animationFrame];
			return;
		}
		// Without an animation, the value is taken directly as a grid cell.
		_frame = _animationFrame;
	}
    private void AddDefaultAnimation()
    {
		List<int> arr = new List<int>();
		int defaultNumFrames = 1;
		if (_frameWidth > 0)
		{
			// The frame count is whole columns times whole rows: a 128x64 texture with 32x32
			// frames gives 4 * 2 = 8 frames, numbered 0 to 7. A zero frame height throws on
			// division here.
			defaultNumFrames = (int)_texture.width / _frameWidth * ((int)_texture.height / _frameHeight);
		}
		for (int i = 0; i < defaultNumFrames; i++)
		{
			arr.Add(i);
		}
		_totalFrames = arr.Count;
		_animations.Add(new Sprite.AnimationDefinition("default", 1f, true, arr.ToArray(), 0));
		// If an animation named default is already active, this returns early and keeps its state.
		SetAnimation("default");
		_speed = 0f;
	}
	public void AddAnimation(string name, float speed, bool looping, params int[] frames)
	{
        // The first custom animation clears everything, including the default animation, and
        // raises the speed multiplier to 1. It does not select the new animation, so SetAnimation
        // must follow.
        if (!_hasAnimation)
        {
			ClearAnimations();
			_speed = 1f;
		}
		_hasAnimation = true;
		// The frames array is stored by reference, so later changes to the caller's array show up
		// in the definition.
		_animations.Add(new Sprite.AnimationDefinition(name, speed, looping, frames, 0));
	}
	/// <summary>
	/// A value type: _animation and the list each hold copies, so changing a field on one copy does
	/// not affect the others.
	/// </summary>
	internal struct AnimationDefinition
	{
		public AnimationDefinition(string nameVal, float speedVal, bool loopVal, int[] framesVal, int pFrame = 0)
		{
			name = nameVal;
			speed = speedVal;
			frames = framesVal;
			looping = loopVal;
			frame = pFrame;
			_frameInc = 0f;
		}

		public string name;

		public float speed;

		public int[] frames;

		public bool looping;

		public int frame;

		private float _frameInc;
	}
	public void SetAnimation(string name)
	{
		// Asking for the active name again does nothing and does not restart the animation.
		if (_animation != null && ((AnimationDefinition)_animation).name == name)
		{
			return;
		}
		_finished = false;
		// The first definition with a matching name wins. Selection goes through the
		// animationFrame setter, so position 0 is mapped to its grid cell and progress is reset.
		foreach (Sprite.AnimationDefinition animationDefinition in _animations)
		{
			if (animationDefinition.name == name)
			{
				Sprite.AnimationDefinition animationDef = animationDefinition;
				_animation = animationDef;
				_frameInc = 0f;
				animationFrame = 0;
				return;
			}
		}
		// An unknown name leaves no animation selected, while _frame keeps the last drawn cell.
		_animation = null;
	}
    public void ClearAnimations()
    {
		_animations.Clear();
		_animation = null;
	}
    private List<Sprite.AnimationDefinition> _animations = new List<AnimationDefinition>();
    public void System_UpdateSpriteBox()
    {
		// Frames run left to right, then top to bottom. With a 96-pixel-wide texture and 32x32
		// frames there are 3 columns, so frame 4 is row 1, column 1, and the box is (32, 32, 32,
		// 32).
		int columns = _texture.width / w;
		int row = _frame / columns;
		int column = _frame - row * columns;
		_spriteBox = new Rectangle(column * w, row * h, w, h);
        // Recording the cell lets callers skip recomputing until _frame changes.
        _lastImageIndex = _frame;
    }
    public bool System_UpdateFrame(bool ignoreFlipFlop = false)
    {
        if (_animation != null)
        {
            // Progress grows by the animation speed times the sprite multiplier on each call.
            // Reaching 1 advances exactly one position and discards any remainder: speed 1 with
            // multiplier 0.25 steps every fourth call.
            _frameInc += ((AnimationDefinition)_animation).speed * _speed;
            if (_frameInc >= 1f)
            {
                _frameInc = 0f;
                _animationFrame++;
            }
            // Wrapping and grid mapping run only when the position moved since the last check.
            if (_lastFrame != _animationFrame)
            {
                if (_animationFrame >= ((AnimationDefinition)_animation).frames.Length)
                {
                    if (((AnimationDefinition)_animation).looping)
                    {
                        // A looping animation restarts at position 0. Otherwise the last position
                        // is held and finished is set, which stays set until a new frame or
                        // animation is assigned.
                        animationFrame = 0;
                    }
                    else
                    {
                        animationFrame = ((AnimationDefinition)_animation).frames.Length - 1;
                        finished = true;
                    }
                }
                _frame = ((AnimationDefinition)_animation).frames[_animationFrame];
                _lastFrame = _animationFrame;
            }
        }
        // A sprite showing the engine's default texture draws cell 0, whatever its animation says.
        if (_texture.platformObject == Assets.defaultTexture.platformObject)
        {
            _frame = 0;
        }
        if (_lastImageIndex != _frame)
        {
            System_UpdateSpriteBox();
        }
        // Always true, so the render guard depends only on the width.
        return true;
    }
    /// <summary>
    /// -1 never matches a cell, so the first update always computes the box.
    /// </summary>
    private int _lastImageIndex = -1;
    private List<Sprite> _subSprites = new List<Sprite>();
    private string _constructionString = "";
	public Sprite(Tex2D pTexture, int pFrameWidth = 0, int pFrameHeight = 0)
	{
		Construct(pTexture, pFrameWidth, pFrameHeight);
	}
	public string constructionString
	{
		get
		{
			return _constructionString;
		}
	}
	/// <summary>
	/// Keeps the descriptor string and uses the texture's full size as a single frame.
	/// </summary>
	public Sprite(Tex2D pTexture, string pConstructionString)
	{
		_constructionString = pConstructionString;
		Construct(pTexture, 0, 0);
	}
	public Sprite(Sprite pSprite)
	{
		// Copies the animation list into a new list. The active animation, flip flags and
		// transparency data are not carried over, so the copy has no animation selected until
		// SetAnimation is called. The frame arrays inside the definitions are still shared.
		_texture = pSprite._texture;
		_frameWidth = pSprite.w;
		_frameHeight = pSprite.h;
		_frame = pSprite._frame;
		angle = pSprite.angle;
		color = pSprite.color;
		position = pSprite.position;
		center = pSprite.center;
		alpha = pSprite.alpha;
		scale = pSprite.scale;
		_constructionString = pSprite._constructionString;
		_speed = pSprite._speed;
		_animations = new List<Sprite.AnimationDefinition>(pSprite._animations);
    }
	public Sprite(string pTexturePath, int pFrameWidth = 0, int pFrameHeight = 0)
	{
		_texture = Assets.Load<Tex2D>(pTexturePath);
		_constructionString = pTexturePath;
		Construct(_texture, pFrameWidth, pFrameHeight);
	}

    public void System_SetAnimationFrameSize(int pFrameWidth, int pFrameHeight, bool pClearAnimations = false)
    {
        if (pClearAnimations)
        {
            this.ClearAnimations();
        }
        // A frame width of 0 makes the whole texture one frame with no default animation, and
        // pFrameHeight is then ignored.
        if (pFrameWidth != 0)
        {
            _frameWidth = pFrameWidth;
            _frameHeight = pFrameHeight;
            AddDefaultAnimation();
        }
        else
        {
            _frameWidth = _texture.width;
            _frameHeight = _texture.height;
        }
    }
	private void Construct(Tex2D pTexture, int pFrameWidth, int pFrameHeight)
	{
        _texture = pTexture;
        System_SetAnimationFrameSize(pFrameWidth, pFrameHeight);
		position = new Vec2(x, y);
	}
	public void System_Render()
	{
		System_RenderTransformed(null);
	}
	public override void System_RenderTransformed(Transform pTransformOffset = null)
	{
		// Animation advances inside the draw call, so a sprite that is never rendered never
		// advances.
		if (System_UpdateFrame() && w > 0)
		{
			if (pTransformOffset != null)
			{
				// The offset is combined with the sprite's own transform, and the combined
				// position, color, alpha, angle, center, scale and depth are drawn. The flip flags
				// still come from the sprite.
				pTransformOffset += transform;
				Draw.Tex2D(_texture, pTransformOffset.position, _spriteBox, pTransformOffset.color * pTransformOffset.alpha, pTransformOffset.angle, pTransformOffset.center, pTransformOffset.scale, pTransformOffset.depth, flipH, flipV);
				return;
			}
			Draw.Tex2D(_texture, position, _spriteBox, color * alpha, angle, center, scale, depth, flipH, flipV);
		}
	}

    /// <summary>
    /// Lets a descriptor string stand wherever a Sprite is expected; each conversion yields a new
    /// copy.
    /// </summary>
    public static implicit operator Sprite (string name)
	{
        return Load(name);
	}

    private static Dictionary<string, Sprite> _loadedSprites = new Dictionary<string, Sprite>();
    /// <summary>
    /// The descriptor format is texture:props, with entries such as (16,24), c(bl), f(2), s(2) or
    /// p(10,20), separated by ')' and optional commas. "hero:(16,24),c(bl),s(2)" splits into
    /// "(16,24", "c(bl", "s(2" and an empty tail. These set a 16x24 frame, a center at (0, 24) and
    /// a uniform scale of 2.
    /// </summary>
    public static Sprite Load(string s)
    {
        Sprite sprite = null;
        // The cache key is the full original string, so the same texture with different properties
        // gets separate entries.
        if (!_loadedSprites.TryGetValue(s, out sprite))
        {
            string[] splits = s.Split(':');
            string f = s;
            string textureName = s;
            if (splits.Length > 1)
            {
                textureName = splits[0];
            }
            sprite = new Sprite(Assets.Load<Tex2D>(textureName), s);
            bool centerIsNull = false;
            try
            {
                if (splits.Length > 1)
                {
                    s = splits[0];
                    string[] properties = splits[1].Split(')');
                    foreach (string p in properties)
                    {
                        string pr = p;
                        if (pr.StartsWith(",")) { pr = pr.Substring(1, pr.Length - 1); }
                        pr = pr.Trim();
                        // Everything after the first '(' is split on commas. A piece with no '('
                        // keeps its full text, and an empty argument list becomes zero items.
                        string[] contents = pr.Substring(pr.IndexOf('(') + 1, pr.Length - (pr.IndexOf('(') + 1)).Split(',');
                        if (contents[0] == "") { contents = new string[] { }; }
                        // Only the leading letter is tested, so any word starting with c, f, s or
                        // p selects that property. A bare parenthesis sets the frame size, and a
                        // single number gives a square frame.
                        if (pr.StartsWith("("))
                        {
                            if (contents.Length > 1)
                            {
                                sprite.width = Convert.ToInt32(contents[0].Trim());
                                sprite.height = Convert.ToInt32(contents[1].Trim());
                            }
                            else
                            {
                                sprite.width = sprite.height = Convert.ToInt32(contents[0].Trim());
                            }
                        }
                        else if (pr.StartsWith("c") || pr.StartsWith("center"))
                        {
                            if (contents.Length > 1)
                            {
                                sprite.centerX = Convert.ToSingle(contents[0].Trim());
                                sprite.centerY = Convert.ToSingle(contents[1].Trim());
                            }
                            else if (contents.Length == 1)
                            {
                                // Underscores become spaces, so bottom_left matches too. Anchors
                                // read the frame size set by earlier entries, so a size given
                                // later doesn't move them. Halves use integer division, so a width
                                // of 15 gives 7.
                                string center = contents[0].Trim().ToLowerInvariant().Replace("_", " ");
                                if (center == "bl" || center == "bottom left" || center == "bottomleft")
                                {
                                    sprite.center = new Vec2(0, sprite.height);
                                }
                                else if (center == "br" || center == "bottom right" || center == "bottomright")
                                {
                                    sprite.center = new Vec2(sprite.width, sprite.height);
                                }
                                else if (center == "tl" || center == "top left" || center == "topleft")
                                {
                                    sprite.center = new Vec2(0, 0);
                                }
                                else if (center == "tr" || center == "top right" || center == "topright")
                                {
                                    sprite.center = new Vec2(sprite.width, 0);
                                }
                                else if (center == "l" || center == "left")
                                {
                                    sprite.center = new Vec2(0, sprite.height / 2);
                                }
                                else if (center == "r" || center == "right")
                                {
                                    sprite.center = new Vec2(sprite.width, sprite.height / 2);
                                }
                                else if (center == "t" || center == "top")
                                {
                                    sprite.center = new Vec2(sprite.width / 2, 0);
                                }
                                else if (center == "b" || center == "bottom")
                                {
                                    sprite.center = new Vec2(sprite.width / 2, sprite.height);
                                }
                                else
                                {
                                    float cen = Convert.ToSingle(center);
                                    sprite.center = new Vec2(cen, cen);
                                }
                            }
                            else
                            {
                                // c() with no arguments asks for the frame center, which is
                                // computed after parsing.
                                centerIsNull = true;
                            }
                        }
                        else if (pr.StartsWith("f") || pr.StartsWith("frame"))
                        {
                            sprite.frame = Convert.ToInt32(contents[0].Trim());
                        }
                        else if (pr.StartsWith("s") || pr.StartsWith("scale"))
                        {
                            if (contents.Length > 1)
                            {
                                sprite.scaleX = Convert.ToSingle(contents[0].Trim());
                                sprite.scaleY = Convert.ToSingle(contents[1].Trim());
                            }
                            else
                            {
                                float sca = Convert.ToSingle(contents[0].Trim());
                                sprite.scale = new Vec2(sca, sca);
                            }
                        }
                        else if (pr.StartsWith("p") || pr.StartsWith("position"))
                        {
                            if (contents.Length > 1)
                            {
                                sprite.x = Convert.ToSingle(contents[0].Trim());
                                sprite.y = Convert.ToSingle(contents[1].Trim());
                            }
                            else
                            {
                                float pos = Convert.ToSingle(contents[0].Trim());
                                sprite.position = new Vec2(pos, pos);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // A parse failure is only logged. Properties applied before it remain, and the
                // sprite is still cached.
                Console.Log("String formatting error with texture string! (" + f + ")");
            }
            if (centerIsNull)
            {
                // Both branches multiply the center by the final scale, so a center given in frame
                // pixels follows the scale entry wherever that entry appears.
                sprite.center = new Vec2(sprite.width / 2, sprite.height / 2) * sprite.scale;
            }
            else
            {
                sprite.center = sprite.center * sprite.scale;
            }
            _loadedSprites[f] = sprite;
        }
        // Callers get a copy, so changing the returned sprite does not alter the cached template.
        return new Sprite(sprite);
    }
}
