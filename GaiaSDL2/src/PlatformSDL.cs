/*
 * Owns the SDL window and its OpenGL context and runs the per-frame event pump. Init must run
 * before any window method: it starts SDL, requests an OpenGL 3.3 core debug context with double
 * buffering, creates a centered, resizable, high-DPI window, and makes the context current with
 * vsync on. FrameStart drains SDL's event queue, handles quit, close and focus itself, then passes
 * each event by reference to OnEvent subscribers such as the keyboard and mouse plugins. FrameEnd
 * presents the frame by swapping buffers, and Unload destroys the window and shuts SDL down.
 */
using System;
using SDL2;
using Gaia.Engine;

namespace Gaia.SDL2;

/// <summary>
/// Handlers get the event by reference to the platform's ev field, so they read it directly; the
/// next poll overwrites it.
/// </summary>
public delegate void SDLEventFunc(ref SDL.SDL_Event e);

public class PlatformSDL : PlatformPlugin
{
    private int width;
    private int height;
    private SDL.SDL_Event ev;

    #region Properties

    /// <summary>
    /// nint.Zero before Init and after Unload.
    /// </summary>
    public nint Window { get; private set; }
    /// <summary>
    /// Compared in FrameStart so that window events for any other window are ignored.
    /// </summary>
    public uint WindowID { get; private set; }
    public nint Context { get; private set; }

    #endregion
    #region API

    /// <summary>
    /// Raised once per polled event, after the platform's own handling, including for quit events.
    /// </summary>
    public event SDLEventFunc OnEvent;

    public override void Load() { }
    public override void Unload()
    {
        // The window is destroyed before SDL_Quit, while SDL is still running.
        SDL.SDL_DestroyWindow(Window);
        SDL.SDL_Quit();
        Window = nint.Zero;
    }
    public override void Init(string title, int width, int height)
    {
        if (SDL.SDL_Init(SDL.SDL_INIT_EVERYTHING) != 0)
        {
            throw new Exception(SDL.SDL_GetError());
        }

        // Context attributes are read when the window and context are created, so they must be set
        // before SDL_CreateWindow and SDL_GL_CreateContext.
        SDL.SDL_GL_SetAttribute(SDL.SDL_GLattr.SDL_GL_CONTEXT_MAJOR_VERSION, 3);
        SDL.SDL_GL_SetAttribute(SDL.SDL_GLattr.SDL_GL_CONTEXT_MINOR_VERSION, 3);
        SDL.SDL_GL_SetAttribute(SDL.SDL_GLattr.SDL_GL_CONTEXT_PROFILE_MASK, (int)SDL.SDL_GLprofile.SDL_GL_CONTEXT_PROFILE_CORE);
        SDL.SDL_GL_SetAttribute(SDL.SDL_GLattr.SDL_GL_CONTEXT_FLAGS, (int)SDL.SDL_GLcontext.SDL_GL_CONTEXT_DEBUG_FLAG);

        SDL.SDL_GL_SetAttribute(SDL.SDL_GLattr.SDL_GL_DOUBLEBUFFER, 1);

        SDL.SDL_WindowFlags flags = SDL.SDL_WindowFlags.SDL_WINDOW_OPENGL | SDL.SDL_WindowFlags.SDL_WINDOW_SHOWN | SDL.SDL_WindowFlags.SDL_WINDOW_RESIZABLE | SDL.SDL_WindowFlags.SDL_WINDOW_ALLOW_HIGHDPI;

        Window = SDL.SDL_CreateWindow(title, SDL.SDL_WINDOWPOS_CENTERED, SDL.SDL_WINDOWPOS_CENTERED, width, height, flags);
        // Each failed SDL step throws with SDL's own error text, which leaves Init partly done.
        if (Window == nint.Zero)
        {
            throw new Exception(SDL.SDL_GetError());
        }

        WindowID = SDL.SDL_GetWindowID(Window);

        Context = SDL.SDL_GL_CreateContext(Window);
        if (Context == nint.Zero)
        {
            throw new Exception(SDL.SDL_GetError());
        }

        // The swap interval applies to the current context, so it is set after MakeCurrent; 1
        // syncs buffer swaps to the display refresh.
        SDL.SDL_GL_MakeCurrent(Window, Context);
        SDL.SDL_GL_SetSwapInterval(1);
    }

    public override void FrameStart()
    {
        // SDL_PollEvent returns 1 while events remain, so this loop empties the queue each frame.
        while (SDL.SDL_PollEvent(out ev) == 1)
        {
            //* Handle internal event
            switch (ev.type)
            {
                case SDL.SDL_EventType.SDL_QUIT:
                    // App.Quit is called here, but the event is still passed on to OnEvent below.
                    App.Quit();
                    break;

                case SDL.SDL_EventType.SDL_WINDOWEVENT:
                    if (ev.window.windowID == WindowID)
                    {
                        switch (ev.window.windowEvent)
                        {
                            case SDL.SDL_WindowEventID.SDL_WINDOWEVENT_CLOSE:
                                App.Quit();
                                break;

                            case SDL.SDL_WindowEventID.SDL_WINDOWEVENT_FOCUS_GAINED:
                                // Focused changes only on these two window events, so it stays
                                // false until the first focus-gained event.
                                this.Focused = true;
                                break;
                            case SDL.SDL_WindowEventID.SDL_WINDOWEVENT_FOCUS_LOST:
                                this.Focused = false;
                                break;
                        }
                    }
                    break;
            }

            OnEvent?.Invoke(ref ev);
        }
    }
    public override void FrameEnd()
    {
        // Shows the frame drawn since FrameStart; with vsync on this can wait for the display
        // refresh.
        SDL.SDL_GL_SwapWindow(Window);
    }

    /// <summary>
    /// SDL ticks are milliseconds since SDL started, so 2500 ticks gives 2.5 seconds.
    /// </summary>
    public override double Time => SDL.SDL_GetTicks() / 1000.0;
    public override bool Focused { get; protected set; }
    public override string Clipboard
    {
        get => SDL.SDL_GetClipboardText();
        set => SDL.SDL_SetClipboardText(value);
    }
    public override string AssetPath { get => string.Empty; }

    public override string GetSavePath(string orgID, string appID)
    {
        return SDL.SDL_GetPrefPath(App.OrgID, App.AppID);
    }

    public override void GetWindowPosition(out int x, out int y)
    {
        SDL.SDL_GetWindowPosition(Window, out x, out y);
    }
    /// <summary>
    /// Window size is in screen units and drawable size in pixels; on a high-DPI display an 800x600
    /// window can report a 1600x1200 drawable.
    /// </summary>
    public override void GetWindowSize(out int width, out int height, out int drawWidth, out int drawHeight)
    {
        SDL.SDL_GetWindowSize(Window, out width, out height);
        SDL.SDL_GL_GetDrawableSize(Window, out drawWidth, out drawHeight);
    }
    public override void SetWindowSize(int width, int height)
    {
        this.width = width;
        this.height = height;
        SDL.SDL_SetWindowSize(Window, width, height);
        // Resizing is followed by recentering on the screen.
        CenterWindow();
    }
    public override void SetMinSize(int minWidth, int minHeight)
    {
        SDL.SDL_SetWindowMinimumSize(Window, minWidth, minHeight);
    }
    public override void CenterWindow()
    {
        SDL.SDL_SetWindowPosition(Window, SDL.SDL_WINDOWPOS_CENTERED, SDL.SDL_WINDOWPOS_CENTERED);
    }
    public override void SetTitle(string title)
    {
        SDL.SDL_SetWindowTitle(Window, title);
    }
    public override void SetResizable(bool resizable)
    {
        SDL.SDL_SetWindowResizable(Window, resizable ? SDL.SDL_bool.SDL_TRUE : SDL.SDL_bool.SDL_FALSE);
    }
    public override void SetFullscreen(bool fullscreen)
    {
        if (fullscreen)
        {
            // Desktop fullscreen uses the desktop's current resolution without changing the
            // display mode; leaving it restores windowed mode and recenters the window.
            SDL.SDL_SetWindowFullscreen(Window, (uint)SDL.SDL_WindowFlags.SDL_WINDOW_FULLSCREEN_DESKTOP);
        }
        else
        {
            SDL.SDL_SetWindowFullscreen(Window, 0);
            CenterWindow();
        }
    }
    public override void SetVSync(bool vsync)
    {
        // Sets the swap interval to 1 or 0 only; adaptive sync is not offered.
        SDL.SDL_GL_SetSwapInterval(vsync ? 1 : 0);
    }

    public override nint GetProcAddress(string name)
    {
        // Lets an OpenGL loader resolve function pointers by name. This needs the context that
        // Init makes current.
        return SDL.SDL_GL_GetProcAddress(name);
    }

    #endregion
}
