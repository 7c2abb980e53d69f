/*
 * Drives App through the real SDL plugins by pushing SDL events from one frame's step and
 * asserting on plugin state in a later step. Run adds the shared platform, keyboard and mouse
 * instances, waits half a second of platform time, then calls one step per frame and quits after
 * the last. Events pushed in a step are read by the next frame's FrameStart, which is why pushes
 * and checks sit in separate steps. App.Run clears its plugin list when it ends, so every run adds
 * the plugins again.
 */
using System;
using System.Linq;
using System.Text;
using Gaia.Engine;
using Gaia.SDL2;
using SDL2;
using Xunit;

namespace Tests;

/// <summary>
/// Runs App with the real plugins in a window; needs a display (xvfb-run). One collection, since
/// App is static and SDL global.
/// </summary>
[Collection("SDL")]
public class GaiaSDL2Tests
{
    /// <summary>
    /// xUnit builds a new instance of the test class for each test, so every test starts with fresh
    /// plugin objects.
    /// </summary>
    private readonly PlatformSDL platform = new PlatformSDL();
    private readonly KeyboardSDL keyboard = new KeyboardSDL();
    private readonly MouseSDL mouse = new MouseSDL();

    /// <summary>
    /// Once the window's start-up events are read, calls one step a frame, then quits. Events a
    /// step pushes are read by the next step. Returns how many steps ran.
    /// </summary>
    private int Run(params Action[] steps)
    {
        App.AddPlugin(platform);
        App.AddPlugin(keyboard);
        App.AddPlugin(mouse);
        var ran = 0;
        App.Run("Gaia test", 320, 240, () =>
        {
            // Early frames are skipped so the window's own start-up events are consumed before any
            // step pushes events and asserts.
            if (platform.Time < 0.5)
                return;
            // After the last step, one more frame calls Quit; with three steps, ran stays 3 and
            // four counted frames run.
            if (ran == steps.Length)
                App.Quit();
            else
                steps[ran++]();
        });
        // A pushed quit event is read in the next FrameStart, and that frame still runs its step,
        // so quitting from step one returns 2.
        return ran;
    }

    private static void Push(SDL.SDL_Event e)
    {
        // SDL_PushEvent returns 1 when the event is queued, 0 when a filter drops it, and a
        // negative value on error.
        Assert.Equal(1, SDL.SDL_PushEvent(ref e));
    }

    private static void Key(SDL.SDL_EventType type, SDL.SDL_Keycode sym, byte repeat = 0)
    {
        var e = new SDL.SDL_Event { type = type };
        e.key.keysym.sym = sym;
        // A nonzero repeat marks an auto-repeat key-down, which the keyboard reports in
        // KeysRepeated.
        e.key.repeat = repeat;
        Push(e);
    }

    private static unsafe void Text(string text)
    {
        var e = new SDL.SDL_Event { type = SDL.SDL_EventType.SDL_TEXTINPUT };
        var bytes = Encoding.UTF8.GetBytes(text);
        // The event starts zeroed, so the byte after the copied text is already its terminator;
        // "é" takes two bytes.
        for (var i = 0; i < bytes.Length; i++)
            e.text.text[i] = bytes[i];
        Push(e);
    }

    private static void Button(SDL.SDL_EventType type, uint button)
    {
        var e = new SDL.SDL_Event { type = type };
        e.button.button = (byte)button;
        Push(e);
    }

    [Fact]
    public void PlatformOpensAGLWindowAndServesIt()
    {
        App.OrgID = "GaiaTests";
        App.AppID = "SavePath";
        int width = 0, height = 0;
        Run(
            () =>
            {
                // A non-zero address shows GL functions can be looked up once Init has run.
                Assert.NotEqual(nint.Zero, platform.GetProcAddress("glClear"));
                platform.SetWindowSize(400, 300);
                platform.SetTitle("Gaia title");
                platform.Clipboard = "Gaia clipboard é";
            },
            () =>
            {
                // Size, title and clipboard are read one frame after being set, after that frame's
                // events are processed.
                platform.GetWindowSize(out width, out height, out _, out _);
                Assert.Equal("Gaia title", SDL.SDL_GetWindowTitle(platform.Window));
                Assert.Equal("Gaia clipboard é", platform.Clipboard);
                // The path follows App.OrgID and App.AppID, not the arguments passed here.
                Assert.EndsWith("/GaiaTests/SavePath/", platform.GetSavePath("other", "names"));
            });
        // The size is captured in step two and checked once the run has ended.
        Assert.Equal((400, 300), (width, height));
    }

    [Theory]
    [InlineData(SDL.SDL_EventType.SDL_QUIT, 0u, true)]
    [InlineData(SDL.SDL_EventType.SDL_WINDOWEVENT, 0u, true)]
    [InlineData(SDL.SDL_EventType.SDL_WINDOWEVENT, 1u, false)]
    public void QuitAndCloseOfThisWindowEndTheRun(SDL.SDL_EventType type, uint otherWindow, bool ends)
    {
        // A quit, or a close event carrying this window's ID, ends the run after step two; a close
        // for another ID lets all three steps run.
        var ran = Run(
            () =>
            {
                var e = new SDL.SDL_Event { type = type };
                // Adding 1 gives an ID that is not this window's.
                e.window.windowID = platform.WindowID + otherWindow;
                e.window.windowEvent = SDL.SDL_WindowEventID.SDL_WINDOWEVENT_CLOSE;
                Push(e);
            },
            () => { },
            () => { });
        Assert.Equal(ends ? 2 : 3, ran);
    }

    [Fact]
    public void KeyDownIsPressedThenHeld()
    {
        Run(
            () => Key(SDL.SDL_EventType.SDL_KEYDOWN, SDL.SDL_Keycode.SDLK_a),
            () =>
            {
                Assert.True(keyboard.KeyPressed(KeyCode.A));
                Assert.True(keyboard.KeyDown(KeyCode.A));
            },
            () =>
            {
                // Pressed holds only in the frame after the key-down, while Down lasts until a
                // key-up.
                Assert.False(keyboard.KeyPressed(KeyCode.A));
                Assert.Equal(new[] { KeyCode.A }, keyboard.KeysDown);
            });
    }

    [Fact]
    public void KeyRepeatsAndQuickTapsAndUnmappedKeys()
    {
        Run(
            () =>
            {
                // Repeat 1 makes R a repeat rather than a press, yet it still counts as down.
                Key(SDL.SDL_EventType.SDL_KEYDOWN, SDL.SDL_Keycode.SDLK_r, 1);
                // T goes down and up within one frame, so it is both pressed and released but not
                // down.
                Key(SDL.SDL_EventType.SDL_KEYDOWN, SDL.SDL_Keycode.SDLK_t);
                Key(SDL.SDL_EventType.SDL_KEYUP, SDL.SDL_Keycode.SDLK_t);
                // VOLUMEUP has no KeyCode and shows up as (KeyCode)(-1) in the pressed and down
                // sets.
                Key(SDL.SDL_EventType.SDL_KEYDOWN, SDL.SDL_Keycode.SDLK_VOLUMEUP);
                Key(SDL.SDL_EventType.SDL_KEYDOWN, SDL.SDL_Keycode.SDLK_BACKQUOTE);
            },
            () =>
            {
                Assert.Equal(new[] { KeyCode.R }, keyboard.KeysRepeated);
                // Order() makes the comparison independent of how the keyboard stores its keys.
                Assert.Equal(new[] { (KeyCode)(-1), KeyCode.T, KeyCode.Backtick }, keyboard.KeysPressed.Order());
                Assert.Equal(new[] { KeyCode.T }, keyboard.KeysReleased);
                Assert.Equal(new[] { (KeyCode)(-1), KeyCode.R, KeyCode.Backtick }, keyboard.KeysDown.Order());
            });
    }

    [Fact]
    public void TextInputCollectsOneFrame()
    {
        Run(
            () =>
            {
                // Two text events in one frame join into "aé"; the next frame starts empty.
                Text("a");
                Text("é");
            },
            () => Assert.Equal("aé", keyboard.Input),
            () => Assert.Equal(string.Empty, keyboard.Input));
    }

    [Fact]
    public void MouseMotionStays()
    {
        // The position is checked two frames after the motion, showing it persists rather than
        // resetting each frame.
        Run(
            () =>
            {
                var e = new SDL.SDL_Event { type = SDL.SDL_EventType.SDL_MOUSEMOTION };
                e.motion.x = 12;
                e.motion.y = 34;
                Push(e);
            },
            () => { },
            () => Assert.Equal((12, 34), (mouse.X, mouse.Y)));
    }

    [Fact]
    public void MouseButtonsAndWheel()
    {
        var buttons = new[] { MouseButton.Left, MouseButton.Middle, MouseButton.Right };
        // Paired with buttons by index.
        uint[] sdlButtons = { SDL.SDL_BUTTON_LEFT, SDL.SDL_BUTTON_MIDDLE, SDL.SDL_BUTTON_RIGHT };
        Run(
            () =>
            {
                foreach (var button in sdlButtons)
                    Button(SDL.SDL_EventType.SDL_MOUSEBUTTONDOWN, button);
                // X1 has no MouseButton; its down and up are pushed to show they change none of
                // the three.
                Button(SDL.SDL_EventType.SDL_MOUSEBUTTONDOWN, SDL.SDL_BUTTON_X1);
                Button(SDL.SDL_EventType.SDL_MOUSEBUTTONUP, SDL.SDL_BUTTON_X1);
            },
            () =>
            {
                // Buttons released in this step are only seen as released in the next frame.
                Assert.All(buttons, b => Assert.True(mouse.ButtonDown(b) && mouse.ButtonPressed(b) && !mouse.ButtonReleased(b)));
                foreach (var button in sdlButtons)
                    Button(SDL.SDL_EventType.SDL_MOUSEBUTTONUP, button);
            },
            () =>
            {
                Assert.All(buttons, b => Assert.True(!mouse.ButtonDown(b) && !mouse.ButtonPressed(b) && mouse.ButtonReleased(b)));
                var e = new SDL.SDL_Event { type = SDL.SDL_EventType.SDL_MOUSEWHEEL };
                e.wheel.x = 1;
                e.wheel.y = 2;
                Push(e);
                // The second wheel event replaces the first rather than adding to it: the next
                // frame reads (-3, -4), not (-2, -2).
                e.wheel.x = -3;
                e.wheel.y = -4;
                Push(e);
            },
            () => Assert.Equal((-3f, -4f), (mouse.ScrollX, mouse.ScrollY)),
            () => Assert.Equal((0f, 0f), (mouse.ScrollX, mouse.ScrollY)));
    }

    [Fact]
    public void KeyboardWithoutPlatformThrows()
    {
        // No PlatformSDL is added, so loading the keyboard throws before the window opens; Run's
        // finally still unloads and clears the list.
        App.AddPlugin(new KeyboardSDL());
        var error = Assert.Throws<Exception>(() => App.Run("Gaia test", 320, 240, () => { }));
        Assert.Equal("KeyboardSDL requires PlatformSDL.", error.Message);
    }
}
