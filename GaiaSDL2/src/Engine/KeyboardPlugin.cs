using System.Collections.Generic;

namespace Gaia.Engine;

/// <summary>
/// Keys held, and the keys and text of the current frame.
/// </summary>
public abstract class KeyboardPlugin : Plugin
{
    public abstract IEnumerable<KeyCode> KeysDown { get; }
    public abstract IEnumerable<KeyCode> KeysPressed { get; }
    public abstract IEnumerable<KeyCode> KeysReleased { get; }
    public abstract IEnumerable<KeyCode> KeysRepeated { get; }

    public abstract string Input { get; }

    public abstract bool KeyDown(KeyCode key);
    public abstract bool KeyPressed(KeyCode key);
    public abstract bool KeyReleased(KeyCode key);
}
