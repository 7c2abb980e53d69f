namespace Gaia.Engine;

/// <summary>
/// Base of every plugin that App runs: loaded in the order given, called at the start and end of
/// each frame, unloaded in reverse order.
/// </summary>
public abstract class Plugin
{
    public abstract void Load();
    public abstract void Unload();

    public abstract void FrameStart();
    public abstract void FrameEnd();
}
