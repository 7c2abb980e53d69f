/*
 * Runs the built TerminalWin program inside a private tmux server and reads its screen through
 * capture-pane.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Tests;

public class TerminalWinTests
{
    private static string Tmux(params string[] args)
    {
        // "-L" selects a separate tmux server socket, so kill-server stops only this test's
        // sessions.
        var start = new ProcessStartInfo("tmux", new[] { "-L", "terminalwin-test" }.Concat(args)) { RedirectStandardOutput = true };
        using var process = Process.Start(start);
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return output;
    }

    private static string WaitFor(Func<string> read, Func<string, bool> done)
    {
        var text = read();
        // Polls at most 100 times, 100 ms apart, and returns the last read even if done never
        // held.
        for (var i = 0; i < 100 && !done(text); i++)
        {
            Thread.Sleep(100);
            text = read();
        }
        return text;
    }

    /// <summary>
    /// Starts the built program in a detached 80x24 tmux session; the shell then prints its exit code.
    /// </summary>
    [Fact]
    public void ShowsTheWindowAndQuitsOnCtrlQ()
    {
        var program = Path.Combine(AppContext.BaseDirectory, "TerminalWin.dll");
        Tmux("new-session", "-d", "-s", "game", "-x", "80", "-y", "24", "dotnet " + program + "; echo exit=$?");
        try
        {
            // Keeps the pane after the program exits, so the echoed exit code can still be
            // captured.
            Tmux("set-option", "-t", "game", "remain-on-exit", "on");
            // "┘" is the window frame's bottom-right corner, so the frame is fully drawn.
            var screen = WaitFor(() => Tmux("capture-pane", "-p", "-t", "game"), s => s.Contains("┘"));
            Assert.StartsWith("┌ TerminalWin ─", screen);

            Tmux("send-keys", "-t", "game", "C-q");
            // "-S -" includes scrollback, in case the exit output has scrolled.
            screen = WaitFor(() => Tmux("capture-pane", "-p", "-S", "-", "-t", "game"), s => s.Contains("exit="));
            Assert.Contains("exit=0\n", screen);
        }
        finally
        {
            Tmux("kill-server");
        }
    }
}
