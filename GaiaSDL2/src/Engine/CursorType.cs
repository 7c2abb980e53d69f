namespace Gaia.Engine;

/// <summary>
/// The cursor a MousePlugin is asked to show; no cursors are named yet.
/// </summary>
public enum CursorType
{
}
