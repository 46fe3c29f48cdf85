/*
 * Static asset registry set up by System_Initialize, which creates the platform loader, loads the
 * fallback texture and sets the content and art folders. Load<T> dispatches on the requested type.
 * Textures are cached by name under a lock, fall back to the missing-texture image and receive
 * sequential indexes. A second map links platform textures to their wrappers so later lookups
 * reuse them. Shaders and sounds go through the platform loader, and GetFiles and GetDirectories
 * list folders with normalized, optionally relative paths.
 */
using System;
using System.Collections.Generic;

public class Assets
{
    private static string _path = "";
    private static string _artPath = "";

    private static Tex2D _invalidTexture;

    /// <summary>
    /// Guards the texture dictionaries and the index counter, and wraps the platform shader loads.
    /// </summary>
    private static object _async_loadLock = new object();

    private static Dictionary<string, Tex2D> _allTextures = new Dictionary<string, Tex2D>();
    private static Dictionary<Platform_Tex2D, Tex2D> _texture2DMap = new Dictionary<Platform_Tex2D, Tex2D>();
    /// <summary>
    /// A running counter; each newly created or registered Tex2D takes the current value, then the
    /// counter increments.
    /// </summary>
    private static short _currentTextureIndex = 0;

    private static Dictionary<string, Shader> _allShaders = new Dictionary<string, Shader>();

    static Platform_Assets _base;

    static object contentManager
    {
        get
        {
            return _base.contentManager;
        }
    }

    public static Tex2D defaultTexture
    {
        get { return _invalidTexture; }
    }

    public static string path
    {
        get { return _path; }
    }

    public static string artPath
    {
        get { return _artPath; }
    }

    public static void System_Initialize(Object pContentManager)
    {
        _base = Platform_Assets.Create(pContentManager);
        // The fallback texture is loaded first so later failed texture loads can borrow its
        // platform object.
        _invalidTexture = Load<Tex2D>("engine/notexture");

        _path = File.gameDirectory + "/Content/";
        _artPath = File.gameDirectory + "../../assets/";
    }

    public static T Load<T>(string name)
    {
        if (typeof(T) == typeof(Tex2D))
        {
            // The ".png" suffix is added here, so callers pass names without an extension and the
            // cache key includes the suffix.
            name = name + ".png";

            #region Get the texture on the object system
            Tex2D mTex2d = null;
            lock (_async_loadLock)
            {
                _allTextures.TryGetValue(name, out mTex2d);
            }
            #endregion

            #region Search for the texture on the content manager
            if (mTex2d == null)
            {
                Platform_Tex2D mPlatformTex = null;
                
                try
                {
                    Object mTexObject = _base.Porting_Load<Platform_Tex2D>(name);
                    if (mTexObject != null)
                    {
                        mPlatformTex = Platform_Tex2D.Create(mTexObject, 0, 0);
                    }
                }
                catch
                {

                }

                // A failed load still caches a wrapper under the failed name, so later requests
                // for that name return the fallback at once, without retrying or logging again.
                if (mPlatformTex == null)
                {
                    mPlatformTex = _invalidTexture.platformObject;
                    Console.Log("Couldn't load texture " + name, ConsoleSection.Content, null);
                }

                //Create the tex2d
                lock (_async_loadLock)
                {
                    mTex2d = new Tex2D(mPlatformTex, name, _currentTextureIndex);
                    _currentTextureIndex++;
                    _allTextures[name] = mTex2d;
                    // This map lets System_GetTex2D and System_AssignTextureIndex find the wrapper
                    // for a platform texture. For a fallback, the last failed name overwrites the
                    // entry for the shared fallback object.
                    _texture2DMap[mPlatformTex] = mTex2d;
                }
            }
            #endregion

            return (T)(object)mTex2d;
        }
        else if (typeof(T) == typeof(Shader))
        {
            Shader mShader = null;
            lock (_allShaders)
            {
                _allShaders.TryGetValue(name, out mShader);
            }

            // A missing entry leads to a fresh load from "shaders/" + name, wrapped in a new
            // Shader.
            if (mShader == null)
            {
                Object mShaderObject = null;
                lock (_async_loadLock)
                {
                    mShaderObject = _base.Porting_Load<Platform_Shader>("shaders/" + name);
                }
                
                lock (_async_loadLock)
                {
                    mShader = new Shader(Platform_Shader.Create(mShaderObject, null), name);
                }
            }

            return (T)(object)mShader;
        }

        else if (typeof(T) == typeof(SoundData))
        {
            // Sounds are loaded and wrapped on every call, with no cache.
            return (T)(object)(new SoundData(_base.Porting_Load<SoundData>(name)));
        }

        return default(T);
    }

    /// <summary>
    /// Returns the wrapper already registered for the same platform object. Otherwise the given
    /// texture gets the next index and is registered, and null is returned, so null means the
    /// texture was newly registered.
    /// </summary>
    internal static Tex2D System_AssignTextureIndex(Tex2D tex)
    {
        Tex2D mReturn = null;
        _texture2DMap.TryGetValue(tex.platformObject, out mReturn);

        if (mReturn == null)
        {
            tex.SetTextureIndex(_currentTextureIndex);
            _currentTextureIndex++;
            _texture2DMap[tex.platformObject] = tex;
        }

        return mReturn;
    }

    /// <summary>
    /// An unknown platform texture gets a new wrapper with an empty name and the next index, and
    /// the wrapper is cached for later calls.
    /// </summary>
    internal static Tex2D System_GetTex2D(Platform_Tex2D tex)
    {
        Tex2D mReturn = null;
        _texture2DMap.TryGetValue(tex, out mReturn);

        if (mReturn == null)
        {
            mReturn = new Tex2D(Platform_Tex2D.Create(tex, 0, 0), "", _currentTextureIndex);
            _currentTextureIndex++;
            _texture2DMap[tex] = mReturn;
        }

        return mReturn;
    }


    /// <summary>
    /// Backslashes become slashes and trailing slashes are trimmed. Names containing "._" are
    /// skipped. Unless pFullPath is set, the current directory prefix is removed, so with current
    /// directory C:\game the file C:\game\assets\a.png comes back as "assets/a.png".
    /// </summary>
    public static string[] GetFiles(string path, string filter = "*.*", bool pFullPath = false)
    {
        path = path.Replace('\\', '/');
        path = path.TrimEnd('/');
        string mCurrentFolder = System.IO.Directory.GetCurrentDirectory() + "/";
        mCurrentFolder = mCurrentFolder.Replace('\\', '/');

        List<string> mReturn = new List<string>();

        foreach (string mFile in File.GetFiles(path, filter, System.IO.SearchOption.TopDirectoryOnly))
        {
            if (!System.IO.Path.GetFileName(mFile).Contains("._"))
            {
                string mModFile = mFile.Replace('\\', '/');
                if (pFullPath == false)
                {
                    int mIndex = mModFile.IndexOf(mCurrentFolder);
                    if (mIndex != -1)
                    {
                        mModFile = mModFile.Remove(mIndex, mCurrentFolder.Length);
                    }
                }

                mReturn.Add(mModFile);
            }

        }

        return mReturn.ToArray();
    }

    /// <summary>
    /// Lists only the top-level subfolders of path, with the same normalization, "._" filtering and
    /// relative-path stripping as GetFiles.
    /// </summary>
    public static string[] GetDirectories(string path, bool pFullPath = false)
    {
        path = path.Replace('\\', '/');
        path = path.TrimEnd('/');
        string mCurrentFolder = System.IO.Directory.GetCurrentDirectory() + "/";
        mCurrentFolder = mCurrentFolder.Replace('\\', '/');

        List<string> mReturn = new List<string>();

        foreach (string mFile in File.GetDirectories(path, "*.*"))
        {
            if (!System.IO.Path.GetFileName(mFile).Contains("._"))
            {
                string mModFile = mFile.Replace('\\', '/');
                if (pFullPath == false)
                {
                    int mIndex = mModFile.IndexOf(mCurrentFolder);
                    if (mIndex != -1)
                    {
                        mModFile = mModFile.Remove(mIndex, mCurrentFolder.Length);
                    }
                }

                mReturn.Add(mModFile);
            }

        }

        return mReturn.ToArray();
    }

}
