/*
 * Process entry point: records the game and engine assemblies and loads content DLLs, then either
 * runs a content build or starts the game. For a normal start it joins the arguments with spaces
 * into commandLine, sets BelteNex start flags from known switches, makes the executable's folder
 * the working directory, installs a handler for unhandled exceptions and runs the engine.
 */
using DuckGame;
using System;
using System.IO;
using System.Reflection;
using System.Linq;
using System.Threading;

public static class WindowsMain
{
	public static EngineMain main;

	public static string commandLine = "";

	public static void DoMain(string[] pArgs, Type pProgram, string pGameName, int pGameWidth = 640, int pGameHeight = 360, float pScaleFactor = 1f, bool pHighFidelity = false)
	{
		Platform_Code.gameAssembly = Assembly.GetEntryAssembly();
		Platform_Code.engineAssembly = Assembly.GetExecutingAssembly();
		Platform_Code.AssignMultiplatAssembly();
		Platform_ContentBuilder.LoadDLLs();
		// -build counts only as the first argument; it runs the content build and returns without
		// starting the game.
		if (pArgs.Count<string>() > 0 && pArgs[0] == "-build")
		{
			Platform_ContentBuilder.InitiateBuild(pArgs);
			return;
		}
		for (int i = 0; i < pArgs.Length; i++)
		{
			WindowsMain.commandLine += pArgs[i];
			if (i != pArgs.Length - 1)
			{
				WindowsMain.commandLine += " ";
			}
			// Switches match after trimming, exactly and case-sensitively; unknown ones are only
			// kept in commandLine.
			if (pArgs[i].Trim() == "-sharpdevelop")
			{
				BelteNex.sharpDevelop = true;
			}
			if (pArgs[i].Trim() == "-editor")
			{
				BelteNex.startInEditor = true;
			}
			if (pArgs[i].Trim() == "-pixeleditor")
			{
				BelteNex.startInPixelEditor = true;
			}
			if (pArgs[i].Trim() == "-paneeditor")
			{
				BelteNex.startInPaneEditor = true;
			}
			if (pArgs[i].Trim() == "-musiceditor")
			{
				BelteNex.startInMusicEditor = true;
			}
		}
		// Relative asset paths, such as those OggSong.Load opens, resolve against this folder.
		Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
		AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(WindowsMain.UnhandledExceptionTrapper);
		Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
		WindowsMain.main = EngineMain.Create(pProgram, pGameName, pGameWidth, pGameHeight, pScaleFactor, pHighFidelity);
		WindowsMain.main.System_Run();
	}

	private static Program GetProgram()
	{
		return null;
	}

	public static void UnhandledThreadExceptionTrapper(object sender, ThreadExceptionEventArgs e)
	{
		WindowsMain.HandleGameCrash(e.Exception);
	}

	public static void UnhandledExceptionTrapper(object sender, UnhandledExceptionEventArgs e)
	{
		WindowsMain.HandleGameCrash(e.ExceptionObject as Exception);
	}

	public static void HandleGameCrash(Exception e)
	{
	}
}
