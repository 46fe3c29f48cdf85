/*
 * Starts the game and supplies dependent libraries from the executable's embedded resources. The
 * static constructor hooks AssemblyResolve before Main runs. Each failed dependency load then goes
 * through Resolve, which searches cached assemblies' manifest resources, loads the bytes and
 * caches the result. GameSetup.Initialize opens an editor when a BelteNex start flag asks for one,
 * and otherwise loads the title screen as a MyGreatLevel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElfEngine;
using System.Reflection;

public class EntryPoint
{
    private static Dictionary<string, Assembly> _assemblies;

    static EntryPoint()
    {
        _assemblies = new Dictionary<string, Assembly>();
        AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(Resolve);
    }

    public static Assembly Resolve(object sender, ResolveEventArgs args)
    {
        // Seeds the search list with this executable on first use. Its key "main" has no .dll
        // suffix, so the lookup below never returns it directly.
        if (_assemblies.Count == 0)
        {
            _assemblies["main"] = Assembly.GetExecutingAssembly();

        }

        var prefix = "main_engine.lib.";
        // Only the simple name matters: a display name carrying version and culture parts becomes
        // just Foo, then Foo.dll.
        var name = new AssemblyName(args.Name).Name;
        // Requests for "main_engine" are served from the resource named for "beltenex_engine".
        if (name == "main_engine") name = "beltenex_engine";
        var fullName = name + ".dll";

        Assembly assembly = null;

        if (_assemblies.TryGetValue(fullName, out assembly))
        {
            return assembly;
        }

        // Every cached assembly is searched, so a library loaded from resources can itself carry
        // further embedded libraries.
        foreach (var pair in _assemblies)
        {
            var resources = pair.Value.GetManifestResourceNames();
            var resourceName = prefix + fullName;
            // Tries main_engine.lib.Foo.dll first, then main_engine.lib.windows.Foo.dll.
            if (!resources.Contains(resourceName)) resourceName = prefix + "windows." + fullName;
            if (!resources.Contains(resourceName)) resourceName = null;
            if (resourceName != null)
            {
                var symbolsName = resourceName.Substring(0, resourceName.Length - 3) + "pdb";
                byte[] symbols = null;
                if (resources.Contains(symbolsName))
                {
                    using (var stream = pair.Value.GetManifestResourceStream(symbolsName))
                    {
                        symbols = new byte[stream.Length];
                        stream.Read(symbols, 0, symbols.Length);
                    }
                }

                using (var stream = pair.Value.GetManifestResourceStream(resourceName))
                {
                    var dll = new byte[stream.Length];
                    stream.Read(dll, 0, dll.Length);
                    assembly = Assembly.Load(dll);
                    assembly.GetManifestResourceNames();

                    // Cached under Foo.dll, so a repeated request returns at the TryGetValue above
                    // without reloading.
                    _assemblies[fullName] = assembly;

                    return assembly;
                }
            }
        }
        // Null tells the runtime this handler could not supply the assembly.
        return null;
    }

    static void Main(string[] args)
    {
        GameSetup.Run(args);
    }
}

public class GameSetup : Program
{
    public static void Run(string[] args)
    {
        WindowsMain.DoMain(args, typeof(GameSetup), "witchisl", 256, 176, 3f, false);
    }

    public override void Initialize()
    {
        // Must be set before any Level.Load, since this file and others pass it as the level type.
        Level.defaultLevelType = typeof(MyGreatLevel);
        // The first true flag wins and returns, skipping the title screen.
        if (BelteNex.startInEditor)
        {
            Level.current = new LevelEditor();
            return;
        }
        if (BelteNex.startInPixelEditor)
        {
            Level.current = new PixelEditor();
            return;
        }
        if (BelteNex.startInPaneEditor)
        {
            Level.current = new LevelEditorNew();
            return;
        }
        if (BelteNex.startInMusicEditor)
        {
            Level.current = new ElfedoraEngine.MusicEditor();
            return;
        }

        Level.Load(File.Load<LevelData>(Assets.path + "titlescreen.elfworld"), Level.defaultLevelType);
    }
}

internal class MyGreatLevel : Level
{
    public override void Initialize()
    {
        this.backgroundColor = 15925247u;
        base.Initialize();
    }
}
