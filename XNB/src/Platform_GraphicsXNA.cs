/*
 * Drives an XNA GraphicsDevice for the engine: scene drawing goes into an offscreen backBuffer,
 * which Porting_RenderFinish then draws onto the window as a letterboxed quad. All device state is
 * static and shared across instances. Porting_Startup creates the GraphicsDeviceManager for the
 * Game. Porting_SetDevice then captures the device and subscribes to its events, and
 * Porting_Initialize looks up the screen shader's transform. Each frame, Porting_PreUpdate
 * recovers a disposed device and reapplies screen settings when they are marked dirty.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using XNA = Microsoft.Xna.Framework;

public class Platform_GraphicsXNA : Platform_Graphics
{
	static GraphicsDevice _device;
	static GraphicsDeviceManager _graphics;
	static VertexPositionColorTexture[] _screenRenderVertexBuffer;
	static EffectParameter _screenShaderTransform;
	/// <summary>
	/// Window position saved before entering borderless fullscreen and restored when returning to a
	/// window.
	/// </summary>
	static Point _windowedFullscreenOriginalWindowPosition;
	
	public static GraphicsDevice device
	{
		get{ return _device; }
	}
	
	static Game _game
	{
		get{ return (Game)_engine; }
	}
	
	/// <summary>
	/// Set by the device lost, reset and disposing events and cleared after each presented frame;
	/// volatile so that writes from the event handlers are not cached away from readers.
	/// </summary>
	static private volatile bool _graphicsDeviceLost;
	/// <summary>
	/// Set only by the disposing event; Porting_PreUpdate clears it once the manager provides a
	/// live device.
	/// </summary>
	private static bool _graphicsDeviceDisposed;
	
	/// <summary>
	/// Requests a back buffer size. A rejected size leaves the current settings, and therefore
	/// actualResolution, unchanged.
	/// </summary>
	private void TrySetResolution(int pWidth, int pHeight, bool pFullscreen)
	{
		if (pFullscreen == false)
		{
			// A window larger than the desktop's current mode is ignored, for example 2560×1440 on
			// a 1920×1080 display.
			if (pWidth > GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width || pHeight > GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height)
				return;
			else
			{
				_graphics.PreferredBackBufferWidth = pWidth;
				_graphics.PreferredBackBufferHeight = pHeight;
				_graphics.IsFullScreen = pFullscreen;
				
				_graphics.ApplyChanges();

				// The size is written and applied a second time, after the fullscreen flag change
				// has been applied.
				_graphics.PreferredBackBufferWidth = pWidth;
				_graphics.PreferredBackBufferHeight = pHeight;
				_graphics.ApplyChanges();
			}
		}
		else
		{
			// Exclusive fullscreen needs an exact supported mode. With no match nothing is
			// applied, and several matches of the same size apply the same settings once each.
			foreach (DisplayMode dm in GraphicsAdapter.DefaultAdapter.SupportedDisplayModes)
			{
				if (dm.Width == pWidth && dm.Height == pHeight)
				{
					_graphics.PreferredBackBufferWidth = pWidth;
					_graphics.PreferredBackBufferHeight = pHeight;
					_graphics.IsFullScreen = pFullscreen;
					
					_graphics.ApplyChanges();
				}
			}
		}
	}
	
	#region Overrides
	
	public override void Porting_SetMouseVisible (bool pVisible)
	{
		_game.IsMouseVisible = pVisible;
	}
	
	public override bool Porting_GetMouseVisible()
	{
		return _game.IsMouseVisible;
	}
	
	public override void Porting_UpdateScreenSettings()
	{
        monitorResolution.x = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width;
        monitorResolution.y = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height;

        if (_fullscreen == false)
		{
			// Coming out of borderless fullscreen: restore the window frame and the saved
			// position.
			if (_fullscreenMode == FullscreenMode.Windowed)
			{
				_game.Window.IsBorderless = false;
				
				_game.Window.Position = new XNA.Point(_windowedFullscreenOriginalWindowPosition.x, _windowedFullscreenOriginalWindowPosition.y);
			}
			
			TrySetResolution(resolution.scaledSize.x, resolution.scaledSize.y, false);
		}
		else
		{
			if (_fullscreenMode == FullscreenMode.Windowed)
			{
				_game.Window.IsBorderless = true;
				// Vertical sync is turned off for borderless mode.
				_graphics.SynchronizeWithVerticalRetrace = false;

				// The position is saved so that leaving borderless mode can restore it.
				_windowedFullscreenOriginalWindowPosition = new Point(_game.Window.Position.X, _game.Window.Position.Y);
				_game.Window.Position = new XNA.Point(0, 0);
				
				// Borderless fullscreen is a windowed back buffer the size of the monitor.
				TrySetResolution(monitorResolution.x, monitorResolution.y, false);
				Porting_SetMouseVisible(false);
			}
			else
			{
				TrySetResolution(monitorResolution.x, monitorResolution.y, true);
				Porting_SetMouseVisible(false);
			}
		}
		
		// Taken from the preferred sizes, so it reflects whichever resolution TrySetResolution
		// last accepted.
		actualResolution = new Point(_graphics.PreferredBackBufferWidth, _graphics.PreferredBackBufferHeight);

		// aspect is height over width, the inverse of screenAspect: 320×200 gives 0.625 and 1.6.
		aspect = (float)resolution.size.y / resolution.size.x;
		float screenAspect = (float)resolution.size.x / resolution.size.y;

		int viewportWidth = _graphics.PreferredBackBufferWidth;
		// Fit to full width first. Example: 320×200 on 1920×1080 gives 1920 / 1.6 + 0.5 → 1200.
		int viewportHeight = (int)(viewportWidth / screenAspect + 0.5f);

		// If the height overflows, fit to full height instead and derive the width: 1080 × 1.6 →
		// 1728, with bars at the sides.
		if (viewportHeight > _graphics.PreferredBackBufferHeight)
		{
			viewportHeight = _graphics.PreferredBackBufferHeight;
			viewportWidth = (int)(viewportHeight * screenAspect + 0.5f);
		}

		Viewport viewport = new Viewport();

		// Centers the viewport: a 1920-wide buffer with a 1728-wide viewport gives x = 960 − 864 =
		// 96, while the full-height viewport gives y = 0.
		viewport.x = (_graphics.PreferredBackBufferWidth / 2) - (viewportWidth / 2);
		viewport.y = (_graphics.PreferredBackBufferHeight / 2) - (viewportHeight / 2);

		viewport.width = viewportWidth;
		viewport.height = viewportHeight;

		viewport.depthMin = 0f;
		viewport.depthMax = 1f;

		Porting_SetViewport(viewport);

		// highFidelity renders at window size; otherwise the frame renders at the logical size and
		// is scaled up when presented. The frame keeps its contents when layers with targets of
		// their own switch away from it and back.
		if (resolution.highFidelity)
			backBuffer = new Platform_RenderTex2D(actualResolution.x, actualResolution.y, false, true);
		else
			backBuffer = new Platform_RenderTex2D(resolution.size.x, resolution.size.y, false, true);
		
		// The quad covers the viewport, as the window's own viewport is full size again once the
		// frame is presented. Its corners are ordered top-left, top-right, bottom-left,
		// bottom-right to match screenRenderIndexBuffer's two triangles.
		_screenRenderVertexBuffer = new VertexPositionColorTexture[4];
		_screenRenderVertexBuffer[0].Position = new Vector3(viewport.x, viewport.y, 0);
		_screenRenderVertexBuffer[0].TextureCoordinate = new Vector2(0,0);
		_screenRenderVertexBuffer[0].Color = (XNA.Color)Color.ToXNA(Color.White);

		_screenRenderVertexBuffer[1].Position = new Vector3(viewport.x + viewport.width, viewport.y, 0);
		_screenRenderVertexBuffer[1].TextureCoordinate = new Vector2(1, 0);
		_screenRenderVertexBuffer[1].Color = (XNA.Color)Color.ToXNA(Color.White);

		_screenRenderVertexBuffer[2].Position = new Vector3(viewport.x, viewport.y + viewport.height, 0);
		_screenRenderVertexBuffer[2].TextureCoordinate = new Vector2(0, 1);
		_screenRenderVertexBuffer[2].Color = (XNA.Color)Color.ToXNA(Color.White);

		_screenRenderVertexBuffer[3].Position = new Vector3(viewport.x + viewport.width, viewport.y + viewport.height, 0);
		_screenRenderVertexBuffer[3].TextureCoordinate = new Vector2(1, 1);
		_screenRenderVertexBuffer[3].Color = (XNA.Color)Color.ToXNA(Color.White);
		
		// Cleared last so that Porting_PreUpdate does not run this again until the settings are
		// marked dirty.
		_screenSettingsDirty = false;
	}
	
	public override bool Porting_PreUpdate()
	{
		// After disposal, returns false each frame until the manager supplies a device that is not
		// disposed.
		if (_graphicsDeviceDisposed)
		{
			_device = _graphics.GraphicsDevice;
			if (!_device.IsDisposed)
				_graphicsDeviceDisposed = false;
			else
				return false;
		}
		
		if (_screenSettingsDirty)
			Porting_UpdateScreenSettings();
		
		return true;
	}
	
	public override void Porting_RenderStart()
	{
	}
	
	public override void Porting_RenderFinish()
	{
		// Targets the window itself; Porting_SetRenderTarget(null) would select backBuffer
		// instead.
		device.SetRenderTarget(null);

		Matrix m = new Matrix();
		// Pixel-space projection with y pointing down: (0,0) maps to the top-left and
		// (width,height) to the bottom-right of the window, matching the quad's pixel positions.
		Matrix.CreateOrthographicOffCenter(0, actualResolution.x, actualResolution.y, 0, 0, -1, out m);
		_screenShaderTransform.SetValue((XNA.Matrix)Matrix.ToXNA(m));
        screenShader.Apply();
        
		// Clearing to black fills the bars around the letterboxed viewport.
		Porting_Clear(Color.Black);
		device.Textures[0] = backBuffer.GetNativeObject() as Texture;
		// Point sampling keeps pixels sharp when the frame is scaled up, and clamping stops edge
		// texels from wrapping.
		device.SamplerStates[0] = SamplerState.PointClamp;
		
		device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, _screenRenderVertexBuffer, 0, 4, screenRenderIndexBuffer, 0, 2, VertexPositionColorTexture.VertexDeclaration);

		// A frame was presented, so the flag set by earlier device events is cleared.
		_graphicsDeviceLost = false;
	}
	
	public override void Porting_SetDevice()
	{
		_device = _graphics.GraphicsDevice;
		
		// The handlers only set flags; the disposed flag is acted on in Porting_PreUpdate.
		_device.DeviceLost += System_Event_DeviceLost;
		_device.DeviceReset += System_Event_DeviceReset;
		_device.Disposing += System_Event_DeviceDispose;
	}
	
	public override void Porting_Startup (IPlatformEngine pEngineObject)
	{
		_engine = pEngineObject;
		// Creates the manager for the engine's Game; pEngineObject must be an XNA Game or the cast
		// throws.
		_graphics = new GraphicsDeviceManager((Game)pEngineObject);
		
		_graphics.PreparingDeviceSettings += graphics_PreparingDeviceSettings;
		
		monitorResolution.x = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width;
		monitorResolution.y = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height;
	}
	
	private static void  graphics_PreparingDeviceSettings(object sender, PreparingDeviceSettingsEventArgs e)
	{
		// Requests the HiDef profile for every device the manager prepares.
		e.GraphicsDeviceInformation.GraphicsProfile = GraphicsProfile.HiDef;
	}
	
	public override void Porting_Initialize()
	{
		// Requires screenShader to be an XNA Effect with a MatrixTransform parameter;
		// Porting_RenderFinish sets that parameter each frame.
		_screenShaderTransform = (screenShader.nativeObject as Effect).Parameters["MatrixTransform"];
	}
	
	public override void Porting_SetRenderTarget(Platform_RenderTex2D pTarget)
	{
		// Null means the default target, which is backBuffer when one exists, so scene drawing
		// lands in the offscreen frame.
		if (pTarget == null)
			device.SetRenderTarget(backBuffer != null ? backBuffer.GetNativeObject() as RenderTarget2D : null);
		else
			device.SetRenderTarget(pTarget.GetNativeObject() as RenderTarget2D);
	}
	
	public override void Porting_Clear(Color pColor)
	{
		_device.Clear((XNA.Color)Color.ToXNA(pColor));
	}
	
	public override Viewport Porting_GetViewport()
	{
		return (Viewport)_device.Viewport;
	}
	
	public override void Porting_SetViewport(Viewport pViewport)
	{
		_device.Viewport = (Microsoft.Xna.Framework.Graphics.Viewport)pViewport;
	}
	
	public override Rectangle Porting_GetScreenDimensions()
	{
		return Rectangle.FromXNA(_device.PresentationParameters.Bounds);
	}
	
	public override void Porting_SetScissor(Rectangle pRectangle)
	{
		// Fractional coordinates are truncated toward zero when converted.
		_device.ScissorRectangle = new Microsoft.Xna.Framework.Rectangle((int)pRectangle.x, (int)pRectangle.y, (int)pRectangle.width, (int)pRectangle.height);
	}
	
	public override Rectangle Porting_GetScissor()
	{
		return new Rectangle(_device.ScissorRectangle.X, _device.ScissorRectangle.Y, _device.ScissorRectangle.Width, _device.ScissorRectangle.Height);
	}

	#endregion

	private static void System_Event_DeviceLost(object obj, EventArgs args)
	{
		_graphicsDeviceLost = true;
	}
	private static void System_Event_DeviceReset(object obj, EventArgs args)
	{
		// A reset is treated the same as a loss.
		_graphicsDeviceLost = true;
	}
	
	private static void System_Event_DeviceDispose(object obj, EventArgs args)
	{
		// Disposal sets both flags.
		_graphicsDeviceLost = true;
		_graphicsDeviceDisposed = true;
	}
}
