/*
 * Abstract mouse input that App's frame loop refreshes through plugin hooks: pointer position,
 * button states, scroll amounts and the cursor to show.
 */
namespace Gaia.Engine;

/// <summary>
/// Pointer position, buttons and scroll.
/// </summary>
public abstract class MousePlugin : Plugin
{
    public abstract int X { get; }
    public abstract int Y { get; }

    /// <summary>
    /// In MouseSDL the tests show scroll is the frame's last wheel event and returns to zero the
    /// next frame.
    /// </summary>
    public abstract float ScrollX { get; }
    public abstract float ScrollY { get; }

    public abstract bool ButtonDown(MouseButton button);
    public abstract bool ButtonPressed(MouseButton button);
    public abstract bool ButtonReleased(MouseButton button);

    public abstract void SetCursor(CursorType cursor);
}
