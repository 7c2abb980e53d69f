using System;
using System.Collections.Generic;
using System.Linq;

namespace Gaia.Engine;

/// <summary>
/// Runs the plugins it is handed: one window, a frame loop, until Quit.
/// </summary>
public static class App
{
    private static readonly List<Plugin> plugins = new List<Plugin>();
    private static bool running;

    /// <summary>
    /// Name the save path is kept under, for example by PlatformSDL.GetSavePath.
    /// </summary>
    public static string OrgID { get; set; }
    public static string AppID { get; set; }

    /// <summary>
    /// Plugins load in the order they are added, so a plugin comes after those it needs.
    /// </summary>
    public static void AddPlugin(Plugin plugin)
    {
        plugins.Add(plugin);
    }

    /// <summary>
    /// The first added plugin that is a T, or null.
    /// </summary>
    public static T GetPlugin<T>() where T : Plugin
    {
        return plugins.OfType<T>().FirstOrDefault();
    }

    /// <summary>
    /// Ends the run once the current frame is done.
    /// </summary>
    public static void Quit()
    {
        running = false;
    }

    /// <summary>
    /// Loads the plugins, opens the window and runs frames until Quit: each frame every plugin's
    /// FrameStart, then update, then every plugin's FrameEnd. The plugins are then unloaded in
    /// reverse order, and none is kept for a later run.
    /// </summary>
    public static void Run(string title, int width, int height, Action update)
    {
        try
        {
            foreach (var plugin in plugins)
            {
                plugin.Load();
            }
            GetPlugin<PlatformPlugin>().Init(title, width, height);

            running = true;
            while (running)
            {
                foreach (var plugin in plugins)
                {
                    plugin.FrameStart();
                }
                update();
                foreach (var plugin in plugins)
                {
                    plugin.FrameEnd();
                }
            }
        }
        finally
        {
            for (var i = plugins.Count - 1; i >= 0; i--)
            {
                plugins[i].Unload();
            }
            plugins.Clear();
        }
    }
}
