/*
 * Turns SDL keyboard and text events into per-frame key state for the engine. Load looks up
 * PlatformSDL, turns on SDL text input and subscribes a handler to PlatformSDL.OnEvent, which
 * PlatformSDL.FrameStart calls once for each polled event. The handler maps each SDL keycode to a
 * KeyCode and updates the sets, or appends typed text to the input buffer. FrameEnd empties the
 * per-frame sets and the text buffer, while the held-key set carries over between frames until a
 * key-up arrives. Load needs PlatformSDL to be registered before it runs.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using SDL2;
using Gaia.Engine;

namespace Gaia.SDL2;

public class KeyboardSDL : KeyboardPlugin
{
    private PlatformSDL platform;

    /// <summary>
    /// Keys currently held; an entry stays across frames until its key-up event and is cleared by
    /// nothing else.
    /// </summary>
    private HashSet<KeyCode> down = new HashSet<KeyCode>();
    /// <summary>
    /// Keys that had a first, non-repeat key-down since the last FrameEnd, so KeyPressed is true
    /// for one frame per physical press.
    /// </summary>
    private HashSet<KeyCode> pressed = new HashSet<KeyCode>();
    private HashSet<KeyCode> released = new HashSet<KeyCode>();
    /// <summary>
    /// Keys that got an auto-repeat key-down since the last FrameEnd; these never go into the
    /// pressed set.
    /// </summary>
    private HashSet<KeyCode> repeated = new HashSet<KeyCode>();
    /// <summary>
    /// UTF-8 text decoded from this frame's text-input events, concatenated in arrival order:
    /// events "a" then "b" give "ab".
    /// </summary>
    private string input = string.Empty;

    /// <summary>
    /// Each property returns the live set, not a snapshot, so what it yields changes as events
    /// arrive and when FrameEnd clears the sets.
    /// </summary>
    public override IEnumerable<KeyCode> KeysDown { get { return down; } }
    public override IEnumerable<KeyCode> KeysPressed { get { return pressed; } }
    public override IEnumerable<KeyCode> KeysReleased { get { return released; } }
    public override IEnumerable<KeyCode> KeysRepeated { get { return repeated; } }

    public override string Input => input;

    public override bool KeyDown(KeyCode key)
    {
        return down.Contains(key);
    }
    public override bool KeyPressed(KeyCode key)
    {
        return pressed.Contains(key);
    }
    /// <summary>
    /// A key pressed and released within the same frame is in both pressed and released at frame
    /// end but no longer in down.
    /// </summary>
    public override bool KeyReleased(KeyCode key)
    {
        return released.Contains(key);
    }

    /// <summary>
    /// Maps SDL's layout-based key symbol to the engine's KeyCode. Every SDL key without an arm
    /// here becomes (KeyCode)(-1), so all such keys share that one value in the sets.
    /// </summary>
    private static KeyCode ToKey(SDL.SDL_Keycode key)
    {
        return key switch
        {
            SDL.SDL_Keycode.SDLK_SPACE => KeyCode.Space,
            SDL.SDL_Keycode.SDLK_QUOTE => KeyCode.Quote,
            SDL.SDL_Keycode.SDLK_COMMA => KeyCode.Comma,
            SDL.SDL_Keycode.SDLK_MINUS => KeyCode.Minus,
            SDL.SDL_Keycode.SDLK_PERIOD => KeyCode.Period,
            SDL.SDL_Keycode.SDLK_SLASH => KeyCode.Slash,
            SDL.SDL_Keycode.SDLK_0 => KeyCode.Number0,
            SDL.SDL_Keycode.SDLK_1 => KeyCode.Number1,
            SDL.SDL_Keycode.SDLK_2 => KeyCode.Number2,
            SDL.SDL_Keycode.SDLK_3 => KeyCode.Number3,
            SDL.SDL_Keycode.SDLK_4 => KeyCode.Number4,
            SDL.SDL_Keycode.SDLK_5 => KeyCode.Number5,
            SDL.SDL_Keycode.SDLK_6 => KeyCode.Number6,
            SDL.SDL_Keycode.SDLK_7 => KeyCode.Number7,
            SDL.SDL_Keycode.SDLK_8 => KeyCode.Number8,
            SDL.SDL_Keycode.SDLK_9 => KeyCode.Number9,
            SDL.SDL_Keycode.SDLK_SEMICOLON => KeyCode.Semicolon,
            SDL.SDL_Keycode.SDLK_EQUALS => KeyCode.Equals,
            SDL.SDL_Keycode.SDLK_a => KeyCode.A,
            SDL.SDL_Keycode.SDLK_b => KeyCode.B,
            SDL.SDL_Keycode.SDLK_c => KeyCode.C,
            SDL.SDL_Keycode.SDLK_d => KeyCode.D,
            SDL.SDL_Keycode.SDLK_e => KeyCode.E,
            SDL.SDL_Keycode.SDLK_f => KeyCode.F,
            SDL.SDL_Keycode.SDLK_g => KeyCode.G,
            SDL.SDL_Keycode.SDLK_h => KeyCode.H,
            SDL.SDL_Keycode.SDLK_i => KeyCode.I,
            SDL.SDL_Keycode.SDLK_j => KeyCode.J,
            SDL.SDL_Keycode.SDLK_k => KeyCode.K,
            SDL.SDL_Keycode.SDLK_l => KeyCode.L,
            SDL.SDL_Keycode.SDLK_m => KeyCode.M,
            SDL.SDL_Keycode.SDLK_n => KeyCode.N,
            SDL.SDL_Keycode.SDLK_o => KeyCode.O,
            SDL.SDL_Keycode.SDLK_p => KeyCode.P,
            SDL.SDL_Keycode.SDLK_q => KeyCode.Q,
            SDL.SDL_Keycode.SDLK_r => KeyCode.R,
            SDL.SDL_Keycode.SDLK_s => KeyCode.S,
            SDL.SDL_Keycode.SDLK_t => KeyCode.T,
            SDL.SDL_Keycode.SDLK_u => KeyCode.U,
            SDL.SDL_Keycode.SDLK_v => KeyCode.V,
            SDL.SDL_Keycode.SDLK_w => KeyCode.W,
            SDL.SDL_Keycode.SDLK_x => KeyCode.X,
            SDL.SDL_Keycode.SDLK_y => KeyCode.Y,
            SDL.SDL_Keycode.SDLK_z => KeyCode.Z,
            SDL.SDL_Keycode.SDLK_LEFTBRACKET => KeyCode.LeftBracket,
            SDL.SDL_Keycode.SDLK_BACKSLASH => KeyCode.Backslash,
            SDL.SDL_Keycode.SDLK_RIGHTBRACKET => KeyCode.RightBracket,
            SDL.SDL_Keycode.SDLK_BACKQUOTE => KeyCode.Backtick,
            SDL.SDL_Keycode.SDLK_ESCAPE => KeyCode.Escape,
            SDL.SDL_Keycode.SDLK_RETURN => KeyCode.Return,
            SDL.SDL_Keycode.SDLK_TAB => KeyCode.Tab,
            SDL.SDL_Keycode.SDLK_BACKSPACE => KeyCode.Backspace,
            SDL.SDL_Keycode.SDLK_INSERT => KeyCode.Insert,
            SDL.SDL_Keycode.SDLK_DELETE => KeyCode.Delete,
            SDL.SDL_Keycode.SDLK_RIGHT => KeyCode.Right,
            SDL.SDL_Keycode.SDLK_LEFT => KeyCode.Left,
            SDL.SDL_Keycode.SDLK_DOWN => KeyCode.Down,
            SDL.SDL_Keycode.SDLK_UP => KeyCode.Up,
            SDL.SDL_Keycode.SDLK_PAGEUP => KeyCode.PageUp,
            SDL.SDL_Keycode.SDLK_PAGEDOWN => KeyCode.PageDown,
            SDL.SDL_Keycode.SDLK_HOME => KeyCode.Home,
            SDL.SDL_Keycode.SDLK_END => KeyCode.End,
            SDL.SDL_Keycode.SDLK_CAPSLOCK => KeyCode.CapsLock,
            SDL.SDL_Keycode.SDLK_SCROLLLOCK => KeyCode.ScrollLock,
            SDL.SDL_Keycode.SDLK_PRINTSCREEN => KeyCode.PrintScreen,
            SDL.SDL_Keycode.SDLK_PAUSE => KeyCode.Pause,
            SDL.SDL_Keycode.SDLK_F1 => KeyCode.F1,
            SDL.SDL_Keycode.SDLK_F2 => KeyCode.F2,
            SDL.SDL_Keycode.SDLK_F3 => KeyCode.F3,
            SDL.SDL_Keycode.SDLK_F4 => KeyCode.F4,
            SDL.SDL_Keycode.SDLK_F5 => KeyCode.F5,
            SDL.SDL_Keycode.SDLK_F6 => KeyCode.F6,
            SDL.SDL_Keycode.SDLK_F7 => KeyCode.F7,
            SDL.SDL_Keycode.SDLK_F8 => KeyCode.F8,
            SDL.SDL_Keycode.SDLK_F9 => KeyCode.F9,
            SDL.SDL_Keycode.SDLK_F10 => KeyCode.F10,
            SDL.SDL_Keycode.SDLK_F11 => KeyCode.F11,
            SDL.SDL_Keycode.SDLK_F12 => KeyCode.F12,
            SDL.SDL_Keycode.SDLK_F13 => KeyCode.F13,
            SDL.SDL_Keycode.SDLK_F14 => KeyCode.F14,
            SDL.SDL_Keycode.SDLK_F15 => KeyCode.F15,
            SDL.SDL_Keycode.SDLK_F16 => KeyCode.F16,
            SDL.SDL_Keycode.SDLK_F17 => KeyCode.F17,
            SDL.SDL_Keycode.SDLK_F18 => KeyCode.F18,
            SDL.SDL_Keycode.SDLK_F19 => KeyCode.F19,
            SDL.SDL_Keycode.SDLK_F20 => KeyCode.F20,
            SDL.SDL_Keycode.SDLK_F21 => KeyCode.F21,
            SDL.SDL_Keycode.SDLK_F22 => KeyCode.F22,
            SDL.SDL_Keycode.SDLK_F23 => KeyCode.F23,
            SDL.SDL_Keycode.SDLK_F24 => KeyCode.F24,
            SDL.SDL_Keycode.SDLK_KP_0 => KeyCode.NumPad0,
            SDL.SDL_Keycode.SDLK_KP_1 => KeyCode.NumPad1,
            SDL.SDL_Keycode.SDLK_KP_2 => KeyCode.NumPad2,
            SDL.SDL_Keycode.SDLK_KP_3 => KeyCode.NumPad3,
            SDL.SDL_Keycode.SDLK_KP_4 => KeyCode.NumPad4,
            SDL.SDL_Keycode.SDLK_KP_5 => KeyCode.NumPad5,
            SDL.SDL_Keycode.SDLK_KP_6 => KeyCode.NumPad6,
            SDL.SDL_Keycode.SDLK_KP_7 => KeyCode.NumPad7,
            SDL.SDL_Keycode.SDLK_KP_8 => KeyCode.NumPad8,
            SDL.SDL_Keycode.SDLK_KP_9 => KeyCode.NumPad9,
            SDL.SDL_Keycode.SDLK_KP_DECIMAL => KeyCode.NumPadDecimal,
            SDL.SDL_Keycode.SDLK_KP_DIVIDE => KeyCode.NumPadDivide,
            SDL.SDL_Keycode.SDLK_KP_MULTIPLY => KeyCode.NumPadMultiply,
            SDL.SDL_Keycode.SDLK_KP_MINUS => KeyCode.NumPadMinus,
            SDL.SDL_Keycode.SDLK_KP_PLUS => KeyCode.NumPadPlus,
            SDL.SDL_Keycode.SDLK_KP_ENTER => KeyCode.NumPadEnter,
            SDL.SDL_Keycode.SDLK_KP_EQUALS => KeyCode.NumPadEquals,
            SDL.SDL_Keycode.SDLK_LSHIFT => KeyCode.LeftShift,
            SDL.SDL_Keycode.SDLK_RSHIFT => KeyCode.RightShift,
            SDL.SDL_Keycode.SDLK_LCTRL => KeyCode.LeftControl,
            SDL.SDL_Keycode.SDLK_RCTRL => KeyCode.RightControl,
            SDL.SDL_Keycode.SDLK_LALT => KeyCode.LeftAlt,
            SDL.SDL_Keycode.SDLK_RALT => KeyCode.RightAlt,
            SDL.SDL_Keycode.SDLK_LGUI => KeyCode.LeftMeta,
            SDL.SDL_Keycode.SDLK_RGUI => KeyCode.RightMeta,
            SDL.SDL_Keycode.SDLK_MENU => KeyCode.Menu,
            _ => (KeyCode)(-1),
        };
    }

    public override unsafe void Load()
    {
        platform = App.GetPlugin<PlatformSDL>();
        if (platform is null)
        {
            throw new Exception("KeyboardSDL requires PlatformSDL.");
        }

        // Needed for SDL to emit SDL_TEXTINPUT events, which feed the input buffer.
        SDL.SDL_StartTextInput();

        // The handler runs inside PlatformSDL.FrameStart, once per event, and receives the event
        // by reference.
        platform.OnEvent += (ref SDL.SDL_Event e) =>
        {
            switch (e.type)
            {
                case SDL.SDL_EventType.SDL_KEYDOWN:
                    KeyCode kd = ToKey(e.key.keysym.sym);
                    down.Add(kd);
                    // SDL sets repeat to 1 for auto-repeat events; sending these to the repeated
                    // set keeps a held key from showing as newly pressed each repeat. Adding to
                    // down again does nothing because it is a set.
                    if (e.key.repeat == 1)
                    {
                        repeated.Add(kd);
                    }
                    else
                    {
                        pressed.Add(kd);
                    }
                    break;
                case SDL.SDL_EventType.SDL_KEYUP:
                    KeyCode ku = ToKey(e.key.keysym.sym);
                    // Removing from down and adding to released means KeyDown turns false right
                    // away, while KeyReleased stays true until FrameEnd.
                    down.Remove(ku);
                    released.Add(ku);
                    break;
                case SDL.SDL_EventType.SDL_TEXTINPUT:
                    // The event's text is a fixed-size byte buffer holding null-terminated UTF-8;
                    // fixed pins it so it can be read through a pointer.
                    fixed (byte* text = e.text.text)
                    {
                        var len = 0;
                        // Counts bytes up to the terminator so only the written part is decoded;
                        // for "é" the two UTF-8 bytes give len 2 and a one-character string.
                        while (text[len] != 0)
                            ++len;
                        input += Encoding.UTF8.GetString(text, len);
                    }
                    break;
                // Text-editing (IME composition) events are ignored; only committed text reaches
                // Input.
                case SDL.SDL_EventType.SDL_TEXTEDITING:
                    break;
            }
        };
    }

    public override void Unload()
    {
        // Ends the text input started in Load and drops the platform reference.
        SDL.SDL_StopTextInput();
        platform = null;
    }

    public override void FrameStart() { }
    /// <summary>
    /// Clears only per-frame data: pressed, released, repeated and the text buffer. Held keys in
    /// down carry over into the next frame.
    /// </summary>
    public override void FrameEnd()
    {
        pressed.Clear();
        released.Clear();
        repeated.Clear();
        if (input.Length > 0)
        {
            input = string.Empty;
        }
    }
}
