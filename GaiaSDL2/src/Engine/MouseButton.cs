/*
 * The three buttons a MousePlugin reports as down, pressed or released.
 */
namespace Gaia.Engine;

public enum MouseButton
{
    Left,
    Middle,
    Right,
}
