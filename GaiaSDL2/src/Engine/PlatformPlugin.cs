namespace Gaia.Engine;

/// <summary>
/// Owns the window, its GL context and the system services around it.
/// </summary>
public abstract class PlatformPlugin : Plugin
{
    /// <summary>
    /// Opens the window; App calls it once, after every plugin is loaded.
    /// </summary>
    public abstract void Init(string title, int width, int height);

    /// <summary>
    /// Seconds since Init.
    /// </summary>
    public abstract double Time { get; }
    public abstract bool Focused { get; protected set; }
    public abstract string Clipboard { get; set; }
    public abstract string AssetPath { get; }

    public abstract string GetSavePath(string orgID, string appID);

    public abstract void GetWindowPosition(out int x, out int y);
    public abstract void GetWindowSize(out int width, out int height, out int drawWidth, out int drawHeight);
    public abstract void SetWindowSize(int width, int height);
    public abstract void SetMinSize(int minWidth, int minHeight);
    public abstract void CenterWindow();
    public abstract void SetTitle(string title);
    public abstract void SetResizable(bool resizable);
    public abstract void SetFullscreen(bool fullscreen);
    public abstract void SetVSync(bool vsync);

    public abstract nint GetProcAddress(string name);
}
