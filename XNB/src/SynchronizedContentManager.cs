/*
 * Serializes content loading across threads and coordinates it with the engine through two static
 * flags. Every load takes a shared lock. Except for Load on the main thread, it then spins until
 * Platform_Engine.contentLoadLockLoop is true. Platform_Engine.contentLoadingLock is held true for
 * the duration of the load and cleared on both success and failure.
 */
using System;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

public class SynchronizedContentManager : ContentManager
{
    private object syncRoot = new object();

    public SynchronizedContentManager(IServiceProvider serviceProvider)
        : base(serviceProvider)
	{
	}

	public override T Load<T>(string assetName)
	{
        lock (syncRoot)
        {
            if (Thread.CurrentThread != Platform_Engine.mainThread)
            {
                // A busy wait with no sleep: it returns at once if the flag is already set, and
                // otherwise only another thread can end it.
                while (!Platform_Engine.contentLoadLockLoop) { }
            }
            Platform_Engine.contentLoadingLock = true;
            try
            {
                T result = base.Load<T>(assetName);
                Platform_Engine.contentLoadingLock = false;
                return result;
            }
            catch(Exception e)
            {
                // The flag is cleared before rethrowing so a failed load does not leave it set.
                Platform_Engine.contentLoadingLock = false;
                throw e;
            }
        }
	}

    public Texture2D FromStream(Stream stream)
    {
        lock (syncRoot)
        {
            while (!Platform_Engine.contentLoadLockLoop) { }
            Platform_Engine.contentLoadingLock = true;
            try
            {
                Texture2D result = Texture2D.FromStream(((IGraphicsDeviceService)ServiceProvider.GetService(typeof(IGraphicsDeviceService))).GraphicsDevice, stream);
                Platform_Engine.contentLoadingLock = false;
                return result;
            }
            catch (Exception e)
            {
                Platform_Engine.contentLoadingLock = false;
                throw e;
            }
        }
    }
}
