/*
 * Starts the engine and runs its per-frame loop through a platform layer. Create builds the
 * platform object, passes this instance to it with SetHook, and stores the startup settings.
 * System_Run hands control to that platform object. System_Initialize brings up graphics, assets,
 * reflection and shaders, then scans IEngineSystem subtypes for static System_Initialize and
 * System_Update methods. It calls each initializer once and keeps each updater as a delegate for
 * System_Update, and it creates the program last. System_Update and System_Draw use _program
 * without a null check, so System_Initialize must run before either of them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Reflection;
using System.Linq;

namespace DuckGame
{
    public class EngineMain : IEngineMainHook
    {
        /// <summary>
        /// Signature that a reflected static System_Update must match; each cached delegate is
        /// bound to one such method.
        /// </summary>
        private delegate void System_UpdateDelegate();
        private IPlatformEngine _base = null;
        private Program _program = null;
        private Type _programType = null;
        private int _startupGameWidth;
        private int _startupGameHeight;
        private float _startupScaleFactor;
        private bool _startupHighFidelity;
        /// <summary>
        /// Filled once in System_Initialize, in the order GetSubclasses returns the types, and
        /// invoked in that order every frame.
        /// </summary>
        private List<System_UpdateDelegate> _updateDelegates = new List<System_UpdateDelegate>();

        /// <summary>
        /// These defaults hold until SetVersion parses the assembly version during Construct.
        /// </summary>
        private static int _versionHigh = 6143;
        private static int _versionLow = 23182;
        public IPlatformEngine platformObject
        {
            get
            {
                return _base;
            }
        }

        public static string version
        {
            get
            {
                return "1.0." + _versionHigh + "." + _versionLow;
            }
        }

        public static int versionHigh
        {
            get
            {
                return _versionHigh;
            }
        }

        public static int versionLow
        {
            get
            {
                return _versionLow;
            }
        }

        public static void SetVersion(string v)
        {
            string[] te = v.Split(new char[] { '.' });
            if (te.Length == 4)
            {
                try
                {
                    // A part that doesn't parse throws, and the exception is swallowed. Low is
                    // assigned first, so a bad third part leaves the new low paired with the old
                    // high.
                    _versionLow = Convert.ToInt32(te[3]);
                    _versionHigh = Convert.ToInt32(te[2]);
                }
                catch (Exception)
                {
                }
            }
        }

        public static string platform
        {
            get
            {
                return "Mystery Machine";
            }
        }

        public EngineMain(IPlatformEngine pBase)
        {
            _base = pBase;
        }

        /// <summary>
        /// Links the new platform object back to this instance through SetHook, then runs
        /// Construct. The defaults give a 640x360 game at scale 1 without high fidelity.
        /// </summary>
        public static EngineMain Create(Type pProgram, string pGameName, int pGameWidth = 640, int pGameHeight = 360, float pScaleFactor = 1f, bool pHighFidelity = false)
        {
            EngineMain eng = new EngineMain(Platform_Engine.Create());
            eng._base.SetHook(eng);
            eng.Construct(pProgram, pGameName, pGameWidth, pGameHeight, pScaleFactor, pHighFidelity);
            return eng;
        }

        /// <summary>
        /// The startup sizes and program type are only stored here. They are applied, and the
        /// program is instantiated, in System_Initialize.
        /// </summary>
        private void Construct(Type pProgram, string pGameName, int pGameWidth = 640, int pGameHeight = 360, float pScaleFactor = 1f, bool pHighFidelity = false)
        {
            // Overwrites the static version fields with this assembly's four-part version.
            SetVersion(Assembly.GetExecutingAssembly().GetName().Version.ToString());
            _base.Porting_Constructor(pGameName);
            Graphics.System_CoreStartup(this);
            File.System_Startup();
            Code.System_InitializeReflection();
            _startupGameWidth = pGameWidth;
            _startupGameHeight = pGameHeight;
            _startupScaleFactor = pScaleFactor;
            _startupHighFidelity = pHighFidelity;
            _programType = pProgram;
        }

        public void System_Run()
        {
            _base.Porting_Run();
        }

        public void System_Initialize()
        {
            // The invariant culture keeps number and text formatting on this thread independent of
            // the user's locale.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            Platform_Engine.contentLoadLockLoop = true;
            Platform_Engine.mainThread = Thread.CurrentThread;
            // The device comes first, then assets on the platform's content manager, then core
            // graphics with the stored startup sizes; shaders compile after
            // Code.System_Initialize.
            Graphics.System_InitializeDevice();
            Assets.System_Initialize(_base.contentManager);
            Graphics.System_CoreInitialize(_startupGameWidth, _startupGameHeight, _startupScaleFactor, _startupHighFidelity);
            Code.System_Initialize();
            Shader.System_CompileShaders();
            // Each IEngineSystem subtype is probed, and static methods of any visibility qualify.
            List<Type> subclasses = Code.GetSubclasses(typeof(IEngineSystem)).ToList();
            foreach (Type subType in subclasses)
            {
                MethodInfo initializeMethod = subType.GetMethod("System_Initialize", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                if (initializeMethod != null)
                {
                    try
                    {
                        // A failing initializer is logged and skipped, so the remaining systems
                        // still initialize; that type's System_Update is still registered below.
                        initializeMethod.Invoke(null, null);
                    }
                    catch (Exception)
                    {
                        Console.Log("System_Initialize call on " + subType.Name + " failed!", ConsoleSection.Error, null);
                    }
                }
                MethodInfo updateMethod = subType.GetMethod("System_Update", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                if (updateMethod != null)
                {
                    // CreateDelegate throws if the method's parameters or return type don't match
                    // System_UpdateDelegate.
                    _updateDelegates.Add((System_UpdateDelegate)Delegate.CreateDelegate(typeof(System_UpdateDelegate), updateMethod));
                }
            }
            Input.System_Do_Initialize();
            try
            {
                // Activator needs a parameterless constructor; any failure here is replaced by the
                // message below explaining that requirement.
                _program = (Activator.CreateInstance(_programType) as Program);
            }
            catch (Exception)
            {
                throw new Exception("Failed to create instance of main class! Make sure your program inherits from the 'Program' class and either has no constructor, or a default constructor with no parameters. (WindowsMain.DoMain() Failed)");
            }
            // The program initializes before it becomes the current level.
            _program.System_Do_Main_Initialize();
            Level.current = _program;
        }

        public void System_Update()
        {
            // A close request exits only if the program agrees and the current level, when one is
            // set, also agrees; either refusal clears the flag, and the frame continues.
            if (Platform_Engine.closing)
            {
                if (_program.System_Do_CloseGame())
                {
                    if (Level.current == null || Level.current.System_Do_CloseGame())
                    {
                        Environment.Exit(0);
                    }
                    else
                    {
                        Platform_Engine.closing = false;
                    }
                }
                else
                {
                    Platform_Engine.closing = false;
                }
            }
            // When PreUpdate returns false, input, the system updates and the program update are
            // all skipped for this frame.
            if (!Graphics.System_PreUpdate())
            {
                return;
            }
            if (Keyboard.Pressed(Keys.F4))
            {
                Graphics.fullscreen = !Graphics.fullscreen;
            }
            // UpdatePrev is called with false here before the input poll, and with true in
            // System_Draw.
            Input.System_Do_UpdatePrev(false);
            Input.System_Do_Update();
            // Engine systems update before the program, in registration order.
            foreach (System_UpdateDelegate method in _updateDelegates)
            {
                method();
            }
            _program.System_Do_Main_Update();
        }

        public void System_Draw()
        {
            // Each draw runs in this order: UI update, UpdatePrev with true, rendering of the
            // program, then the post-UI step.
            Draw.System_UpdateUI();
            Input.System_Do_UpdatePrev(true);
            Graphics.System_Render(_program);
            Draw.System_PostUpdateUI();
        }
    }
}
