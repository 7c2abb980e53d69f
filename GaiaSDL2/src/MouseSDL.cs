/*
 * Tracks mouse position, wheel movement and the left, middle and right buttons from SDL events
 * forwarded by PlatformSDL.OnEvent. Load subscribes a handler that updates the fields as events
 * are polled. Position carries over between frames, while scroll values and the pressed/released
 * sets are reset in FrameEnd. Other mouse buttons are ignored.
 */
using System;
using System.Collections.Generic;
using SDL2;
using Gaia.Engine;

namespace Gaia.SDL2;

public class MouseSDL : MousePlugin
{
    private PlatformSDL platform;

    /// <summary>
    /// Last reported cursor position; it stays unchanged while no motion events arrive and is 0,0
    /// before the first one.
    /// </summary>
    private int x;
    private int y;

    /// <summary>
    /// Wheel movement for the current frame. Each wheel event overwrites rather than adds, so two
    /// events of 1 give ScrollY 1, not 2.
    /// </summary>
    private float scrollX;
    private float scrollY;

    private HashSet<MouseButton> down = new HashSet<MouseButton>();
    private HashSet<MouseButton> pressed = new HashSet<MouseButton>();
    private HashSet<MouseButton> released = new HashSet<MouseButton>();

    public override int X { get { return x; } }
    public override int Y { get { return y; } }

    public override float ScrollX { get { return scrollX; } }
    public override float ScrollY { get { return scrollY; } }

    public override bool ButtonDown(MouseButton button)
    {
        return down.Contains(button);
    }
    public override bool ButtonPressed(MouseButton button)
    {
        return pressed.Contains(button);
    }
    public override bool ButtonReleased(MouseButton button)
    {
        return released.Contains(button);
    }

    public override void Load()
    {
        foreach (var key in Enum.GetValues(typeof(KeyCode)))
        {
            Console.WriteLine(Enum.GetName(typeof(KeyCode), key).ToUpper()+" = "+(int)key+",");
        }

        // Load throws if PlatformSDL is not registered, since all mouse state comes from its
        // events.
        platform = App.GetPlugin<PlatformSDL>();
        if (platform is null)
        {
            throw new Exception("MouseSDL requires PlatformSDL.");
        }
        platform.OnEvent += (ref SDL.SDL_Event e) =>
        {
            switch (e.type)
            {
                case SDL.SDL_EventType.SDL_MOUSEBUTTONDOWN:
                    // The SDL button field is cast to uint so it can be matched against the
                    // SDL_BUTTON constants.
                    switch ((uint)e.button.button)
                    {
                        case SDL.SDL_BUTTON_LEFT:
                            // A press goes into both down and pressed; down persists until the
                            // matching button-up, pressed only until FrameEnd.
                            down.Add(MouseButton.Left);
                            pressed.Add(MouseButton.Left);
                            break;
                        case SDL.SDL_BUTTON_MIDDLE:
                            down.Add(MouseButton.Middle);
                            pressed.Add(MouseButton.Middle);
                            break;
                        case SDL.SDL_BUTTON_RIGHT:
                            down.Add(MouseButton.Right);
                            pressed.Add(MouseButton.Right);
                            break;
                    }
                    break;
                case SDL.SDL_EventType.SDL_MOUSEBUTTONUP:
                    switch ((uint)e.button.button)
                    {
                        case SDL.SDL_BUTTON_LEFT:
                            down.Remove(MouseButton.Left);
                            released.Add(MouseButton.Left);
                            break;
                        case SDL.SDL_BUTTON_MIDDLE:
                            down.Remove(MouseButton.Middle);
                            released.Add(MouseButton.Middle);
                            break;
                        case SDL.SDL_BUTTON_RIGHT:
                            down.Remove(MouseButton.Right);
                            released.Add(MouseButton.Right);
                            break;
                    }
                    break;
                case SDL.SDL_EventType.SDL_MOUSEMOTION:
                    x = e.motion.x;
                    y = e.motion.y;
                    break;
                case SDL.SDL_EventType.SDL_MOUSEWHEEL:
                    scrollX = e.wheel.x;
                    scrollY = e.wheel.y;
                    break;
            }
        };
    }

    public override void Unload()
    {
        platform = null;
    }

    public override void FrameStart() { }
    /// <summary>
    /// Zeroes scroll and clears pressed and released, so those report only this frame's events;
    /// held buttons and position carry over.
    /// </summary>
    public override void FrameEnd()
    {
        scrollX = 0;
        scrollY = 0;
        pressed.Clear();
        released.Clear();
    }

    public override void SetCursor(CursorType cursor) { }
}
