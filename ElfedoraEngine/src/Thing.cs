using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Reflection;


using System.Collections.Generic;
using System.Linq;

/// <summary>
/// A placeable object. Its collision box is not stored: it is derived from position,
/// collisionOffset, center and collisionSize.
/// </summary>
public class Thing : HasTransform
{
	public Vec2 collisionSize;

	public Vec2 collisionOffset;

	private SpriteList _spriteList;

	public Vec2 _editorPosition;

	public Thing() 
	{



	}

	public Thing(float pX, float pY)
	{
		x = pX;
		y = pY;
	}

	// CollisionMethods
	public Rectangle rect
	{
		get
		{
			return new Rectangle(left, top, right - left, bottom - top);
		}
	}

	// CollisionMethods
	public float width
	{
		get
		{
			return right - left;
		}
	}

	// CollisionMethods
	public float height
	{
		get
		{
			return bottom - top;
		}
	}

	// CollisionMethods
	public Vec2 tl
	{
		get
		{
			return new Vec2(left, top);
		}
		set
		{
			left = value.x;
			top = value.y;
		}
	}

	// CollisionMethods
	public Vec2 topLeft
	{
		get
		{
			return new Vec2(left, top);
		}
		set
		{
			left = value.x;
			top = value.y;
		}
	}

	// CollisionMethods
	public Vec2 tr
	{
		get
		{
			return new Vec2(right, top);
		}
		set
		{
			right = value.x;
			top = value.y;
		}
	}

	// CollisionMethods
	public Vec2 topRight
	{
		get
		{
			return new Vec2(right, top);
		}
		set
		{
			right = value.x;
			top = value.y;
		}
	}

	// CollisionMethods
	public Vec2 bl
	{
		get
		{
			return new Vec2(left, bottom);
		}
		set
		{
			left = value.x;
			bottom = value.y;
		}
	}

	// CollisionMethods
	public Vec2 bottomLeft
	{
		get
		{
			return new Vec2(left, bottom);
		}
		set
		{
			left = value.x;
			bottom = value.y;
		}
	}

	// CollisionMethods
	public Vec2 br
	{
		get
		{
			return new Vec2(right, bottom);
		}
		set
		{
			right = value.x;
			bottom = value.y;
		}
	}

	// CollisionMethods
	public Vec2 bottomRight
	{
		get
		{
			return new Vec2(right, bottom);
		}
		set
		{
			right = value.x;
			bottom = value.y;
		}
	}

	// CollisionMethods
	public float left
	{
		get
		{
			// Example: x 100, collisionOffset.x 2, center.x 8 gives left 94. With collisionSize.x
			// 16, right is 110.
			return position.x + collisionOffset.x - center.x;
		}
		set
		{
			// Setting an edge moves the whole object and keeps the box size. Setting left to 90
			// with offset 2 and center 8 gives x 96.
			x = value - collisionOffset.x + center.x;
		}
	}

	// CollisionMethods
	public float right
	{
		get
		{
			return position.x + collisionOffset.x - center.x + collisionSize.x;
		}
		set
		{
			// Setting right keeps the width, so the box shifts instead of growing.
			x = value - collisionOffset.x + center.x - collisionSize.x;
		}
	}

	// CollisionMethods
	public float top
	{
		get
		{
			return position.y + collisionOffset.y - center.y;
		}
		set
		{
			y = value - collisionOffset.y + center.y;
		}
	}

	// CollisionMethods
	public float bottom
	{
		get
		{
			return position.y + collisionOffset.y - center.y + collisionSize.y;
		}
		set
		{
			y = value - collisionOffset.y + center.y - collisionSize.y;
		}
	}

	protected bool _isGridObject = true;
	public bool isGridObject
	{
		get
		{
			return _isGridObject;
		}
		set
		{
			_isGridObject = value;	
		}
	}

	// properties
	public int facing = 1;

	public override Vec2 center
	{
		get
		{
			return _transform.center;
		}
		set
		{
			_transform.center = value;
			// The sprite only takes the object's center while its own center is still zero. A
			// center set on the sprite itself is kept.
			if (sprite != null && sprite.center == Vec2.Zero)
			{
				sprite.center = value;
			}
		}
	}

	// base functions

	// CollisionMethods
	public virtual void Impact(Thing with, ImpactedFrom from, bool solidImpact)
	{
		OnImpact(with, from);
	}

	// also CollisionMethods
	public virtual void SolidImpact(Thing with, ImpactedFrom from)
	{
		// The solid handler runs first, then the general impact handler.
		OnSolidImpact(with, from);
		OnImpact(with, from);
	}

	public virtual void OnImpact(Thing with, ImpactedFrom from)
	{

	}

	// This is empty on purpose
	public virtual void OnSoftImpact(Thing with, ImpactedFrom from)
	{

	}

	// Also emtpy on  purpose
	public virtual void OnSolidImpact(Thing with, ImpactedFrom from)
	{

	}
	
	// Useful for when building checking for collision against a specific type of object
	public IEnumerable<T> CheckCollision<T>()
	{
		// Queries go through Level with this object's collision box corners.
		return Level.CheckRectAll<T>(topLeft, bottomRight);
	}
	
	private bool _visible = true;


	private bool _initialized;
    private object _nativeShaderObject;
    private bool _boundShader;
    private Shader _compiledShader;

	/// <summary>
	/// This is -1 while the object is in no list.
	/// </summary>
	public int objectListIndex = -1;


	protected Shader _shader;
	public Sprite sprite
	{
		get
		{
			if (_spriteList == null) 
			{
				return null;
			}
			return _spriteList.sprites.FirstOrDefault();
		}
		set
		{
			// Replaces any existing sprite list with a list of just this sprite; null clears it.
			_spriteList = value != null ? new SpriteList(new Sprite[] {value}) : null;
			if (value != null && sprite.center == Vec2.Zero)
			{
				sprite.center = center;
			}
		}
	}

	public SpriteList sprites
	{
		get
		{
			return _spriteList;
		}
		set
		{
			_spriteList = value;
		}
	}


	private Layer _layer;

	public Layer layer
	{
		get
		{
			return _layer;
		}
		set
		{
			_layer = value;
		}
	}


	public bool visible
	{
		get
		{
			return _visible;
		}
		set
		{
			_visible = value;
		}
	}

	

	public List<Type> baseTypes
	{
		get
		{
			return Code.GetBaseTypes(GetType(), typeof(Thing));
		}
	}
	
	public Level level
	{
		get
		{
			// This is null when the object is in no list, or in a ThingList that is not a Level.
			return _containedInList as Level;
		}
	}

	// serialization
	public DataChunk System_Do_Serialize()
	{
		DataChunk chunk = new DataChunk();
		// The type name is written first because Load needs it to choose the class to create.
		chunk.AddProperty("type", Code.StringFromType(GetType()));
		chunk.AddProperty("x", x);
		chunk.AddProperty("y", y);

		foreach (ClassMember mem in GetEditorVariables())
		{
			chunk.AddProperty(mem.name, mem.GetValue(this));
		}

		Serialize(chunk);
		return chunk;
	}

	public virtual void Serialize(DataChunk to)
	{

	}

	public bool System_Do_Deserialize(DataChunk data)
	{
		x = data.GetProperty<float>("x");
		y = data.GetProperty<float>("y");

		foreach (ClassMember mem in GetEditorVariables())
		{
			object value = data.GetProperty(mem.name, false);
			// Missing or null values are skipped, so the member keeps its current value.
			// Nullable<T> members are the exception and are set to null.
			if (value != null || Nullable.GetUnderlyingType(mem.type) != null)
			{
				mem.SetValue(this, value);
			}
		}
		// Returning false from Deserialize makes Load discard the object.
		return Deserialize(data);	
	}

	public virtual bool Deserialize(DataChunk data)
	{
		return true;
	}

	/// <summary>
	/// Returns null when the type name does not resolve or when Deserialize rejects the data.
	/// </summary>
	public static Thing Load(DataChunk data)
	{
		Type type = Code.TypeFromString(data.GetProperty<string>("type"));
		if (type != null)
		{
			Thing t = Code.CreateObject(type) as Thing;
			
			if (t.System_Do_Deserialize(data) == false)
			{
				t = null;
			}
			return t;
		}
		
		return null;
	}

	


	// ThingMethods
	private ThingList _containedInList;

	public void System_Do_Added(ThingList pList, int pIndex, bool pCallAdded = true)
	{
		objectListIndex = pIndex;
		// A Thing belongs to at most one list, so joining a new list first removes it from the old
		// one.
		if (_containedInList != null)
		{
			_containedInList.Remove(this);
		}
		_containedInList = pList;
		if (pCallAdded)
		{
			Added();
		}
	}

	// ThingMethods
	public virtual void Added()
	{
		
	}

	public void System_Do_Removed(ThingList pList)
	{
		Removed();
		// The link is cleared only if it points to the list doing the removal.
		if (_containedInList == pList)
		{
			_containedInList = null;
		}
		objectListIndex = -1;
	}

	// ThingMethods
	public virtual void Removed()
	{
		
	}


	public void System_Do_Initialize()
	{
		// Initialize runs once per object even if it is added again. The layer defaults to Game
		// before Initialize, so Initialize can change it.
		if (!_initialized)
		{
			if (layer == null)
			{
				layer = Layer.Game;
			}
			Initialize();
			_initialized = true;
		}
	}

	public virtual void Initialize()
	{
		
	}

	public void System_Do_Update()
	{
		Update();
	}

	public virtual void Update()
	{
		
	}

	private void System_BindShader()
    {
        if (!_boundShader)
        {
            _nativeShaderObject = Code.System_ShaderGetNativeObject(GetType());
            if (_nativeShaderObject != null)
            {
                _compiledShader = new Shader(_nativeShaderObject, this);
            }
            // This is marked bound even when no shader is found, so the lookup is not repeated
            // every frame.
            _boundShader = true;
        }
    }

	public void System_Do_Render()
	{
		// An explicitly set _shader takes priority over the shader bound to the type.
		if (_shader != null)
		{ 
			Draw.shader = _shader;
		}
		else
		{
            System_BindShader();
            if (_compiledShader != null)
            {
                Draw.shader = _compiledShader;
            }
		}

		if (_spriteList != null)
		{
			_spriteList.System_RenderTransformed(transform);
		}

		if (Debug.enableDebuggingInterface)
		{
			Draw.Rect(rect, Color.Red, 100, false, 1);
			// The debug view draws the collision box in red and a 2x2 blue square at the position.
			Draw.Rect(new Vec2(position.x - 1.0f, position.y - 1.0f), new Vec2(position.x + 1.0f, position.y + 1.0f), Color.Blue, 100, true, 1.0f);
		}
		// The shader is cleared before Render, so custom drawing there does not inherit it.
		Draw.shader = null;
		Render();
	}

	public virtual void Render()
	{

	}


	// Render at layer
	public void System_Do_RenderLayer(Layer pLayer)
	{
		if (pLayer == layer && _visible)
		{
			System_Do_Render();
		}
		// The RenderLayer hook runs for every layer, even when the object is hidden or on another
		// layer.
		RenderLayer(pLayer);
	}

	public virtual void RenderLayer(Layer pLayer)
	{

	}
	


	public Rectangle previewRect
	{
		get
		{
			return new Rectangle(x, y, GetPreview().w, GetPreview().h);
		}
	}

	/// <summary>
	/// Previews are cached per type, so the first instance rendered decides the preview for every
	/// instance of that type.
	/// </summary>
	private static Dictionary<Type, Tex2D> _editorPreviews = new Dictionary<Type, Tex2D>();
	private static Renderer _previewRenderer = new Renderer();

	public Tex2D GetPreview()
	{
		RenderTex2D newPreview = null;
		Tex2D newPreviewTexture = null;
		if (_editorPreviews.TryGetValue(GetType(), out newPreviewTexture))
		{
			return newPreviewTexture;
		}

		// The canvas is four times the sprite size, or 128x128 without a sprite. A 16x24 sprite
		// gets a 64x96 canvas with the object at (32,48).
		Point size = new Point(128, 128);
		if (sprite != null)
		{
			size = new Point(sprite.w * 4, sprite.h * 4);
		}

		newPreview = new RenderTex2D(size.x, size.y, false, false);

		Vec2 oldPosition = position;
		// The position is moved temporarily to the canvas center and restored once drawing is
		// done.
		position = new Vec2(newPreview.w / 2, newPreview.h / 2);

		Camera cam = new Camera(0.0f, 0.0f, newPreview.w, newPreview.h, newPreview.w, newPreview.h);
		Graphics.SetRenderTarget(newPreview);

		_previewRenderer.Begin(cam.matrix);
		Graphics.renderer = _previewRenderer;
		// This draws nothing unless the current level is a LevelEditor. An empty canvas then falls
		// back to the default texture.
		System_Do_EditorRender();
		_previewRenderer.End();

		Graphics.SetRenderTarget(null);
		position = oldPosition;


		// Crop the image now
		Point minBounds = new Point(newPreview.w, newPreview.h);
		Point maxBounds = new Point(0, 0);

		Color[] pixelData = newPreview.GetData();
		// Iterate through the entire image to find the bounds of the sprite
		for (int y = 0; y < newPreview.h; y++)
		{
			for (int x = 0; x < newPreview.w; x++)
			{
				// Pixels are row-major: the index is x + y * width.
				if (pixelData[x + y * newPreview.w].a != 0)
				{
					if (x < minBounds.x)
					{
						minBounds.x = x;
					}
					
					if (x > maxBounds.x)
					{
						maxBounds.x = x;
					}


					if (y < minBounds.y)
					{
						minBounds.y = y;
					}

					if (y > maxBounds.y)
					{
						maxBounds.y = y;
					}
				}
			}
		}

		if (minBounds.x > maxBounds.x || minBounds.y > maxBounds.y)
		{
			// There's nothing here, just set it to the error texture
			newPreviewTexture = _editorPreviews[GetType()] = Assets.defaultTexture;
		}
		else
		{
			// The bounds are inclusive. Opaque columns 10 to 21 give a width of 12.
			newPreviewTexture = new Tex2D(maxBounds.x - minBounds.x + 1, maxBounds.y - minBounds.y + 1);

			// We actually have data and thus can create the thing
			Color[] croppedPreviewData = newPreviewTexture.GetData();
			
			for (int y = 0; y < newPreviewTexture.h; y++)
			{
				for (int x = 0; x < newPreviewTexture.w; x++)
				{
					croppedPreviewData[x + y * newPreviewTexture.w] = pixelData[minBounds.x + x + (minBounds.y + y) * newPreview.w];
				}
			}
			newPreviewTexture.SetData(croppedPreviewData);

			_editorPreviews[GetType()] = newPreviewTexture;
		}

		return newPreviewTexture;	
	}

	protected bool _callNormalRenderInEditor = true;
	public void System_Do_EditorRender()
	{
		LevelEditor e = Level.system_currentLevelReference as LevelEditor;
		if (e != null)
		{
			// While the editor hooks run, the current level points at the editor's placedThings,
			// so Level queries see the placed objects. It is switched back afterwards.
			Level.system_currentLevelReference = e.placedThings;
			EditorRender();
			
			if (_callNormalRenderInEditor == true)
			{
				System_Do_Render();
			}
			Level.system_currentLevelReference = e;
		}
	}

	public virtual void EditorRender()
	{
		
	}

	public void System_Do_EditorUpdate()
	{
		LevelEditor e = Level.system_currentLevelReference as LevelEditor;
		if (e != null)
		{
			Level.system_currentLevelReference = e.placedThings;
			EditorUpdate();
			Level.system_currentLevelReference = e;
		}
	}

	public virtual void EditorUpdate()
	{
		
	}

	public void System_Do_EditorInitialize()
	{
		LevelEditor e = Level.system_currentLevelReference as LevelEditor;
		if (e != null)
		{
			Level.system_currentLevelReference = e.placedThings;
			EditorInitialize();
			Level.system_currentLevelReference = e;
		}
	}

	public virtual void EditorInitialize()
	{
		
	}

	/// <summary>
	/// x and y are exposed ahead of the Editor attribute's list, but only for types that carry an
	/// Editor attribute.
	/// </summary>
	protected List<string> _additionalExposedVariables = new List<string>()
	{
		"x", 
		"y"
	};

	List<ShaderBinding> _shaderBindings = new List<ShaderBinding>();

    private static Dictionary<Type, List<ClassMember>> _editorVariables = new Dictionary<Type, List<ClassMember>>();

	public List<ClassMember> GetEditorVariables()
	{
		List<ClassMember> basicMembersInEditor = null;
		if (!_editorVariables.TryGetValue(GetType(), out basicMembersInEditor))
		{
			basicMembersInEditor = new List<ClassMember>();
			// Types without an Editor attribute get an empty list, so only type, x and y are
			// saved.
			foreach (Attribute attr in Attribute.GetCustomAttributes(GetType()))
			{
				if (attr is Editor)
				{
					Editor editorData = attr as Editor;
					List<string> cannotAddExisting = new List<string>();
					foreach (string member in _additionalExposedVariables)
					{
						foreach (ClassMember mem in Code.GetMembers(GetType()))
						{
							// The first member matching a name wins, and later duplicates are
							// skipped.
							if (mem.name == member && cannotAddExisting.Contains(mem.name) == false)
							{
								basicMembersInEditor.Add(mem);
								cannotAddExisting.Add(mem.name);
							}
						}
					}

					foreach (string member in editorData.exposedVariables)
					{
						foreach (ClassMember mem in Code.GetMembers(GetType()))
						{
							if (mem.name == member && cannotAddExisting.Contains(mem.name) == false)
							{
								basicMembersInEditor.Add(mem);
								cannotAddExisting.Add(mem.name);
							}
						}
					}
				}
			}
			_editorVariables[GetType()] = basicMembersInEditor;
		}
		
		return basicMembersInEditor;
	}

}
