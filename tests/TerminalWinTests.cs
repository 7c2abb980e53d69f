using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Tests;

public class TerminalWinTests
{
    private static string Tmux(params string[] args)
    {
        var start = new ProcessStartInfo("tmux") { RedirectStandardOutput = true };
        foreach (var arg in new[] { "-L", "terminalwin-test" })
            start.ArgumentList.Add(arg);
        foreach (var arg in args)
            start.ArgumentList.Add(arg);
        using var process = Process.Start(start);
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return output;
    }

    private static string WaitFor(Func<string> read, Func<string, bool> done)
    {
        var text = read();
        for (var i = 0; i < 100 && !done(text); i++)
        {
            Thread.Sleep(100);
            text = read();
        }
        return text;
    }

    [Fact]
    public void ShowsTheWindowAndQuitsOnCtrlQ()
    {
        var program = Path.Combine(AppContext.BaseDirectory, "TerminalWin.dll");
        Tmux("new-session", "-d", "-s", "game", "-x", "80", "-y", "24", "dotnet " + program);
        try
        {
            Tmux("set-option", "-t", "game", "remain-on-exit", "on");
            var screen = WaitFor(() => Tmux("capture-pane", "-p", "-t", "game"), s => s.Contains("┘"));
            Assert.StartsWith("┌ TerminalWin ─", screen);

            Tmux("send-keys", "-t", "game", "C-q");
            var status = WaitFor(() => Tmux("display-message", "-p", "-t", "game", "#{pane_dead} #{pane_dead_status}"), s => s.StartsWith("1"));
            Assert.Equal("1 0", status.Trim());
        }
        finally
        {
            Tmux("kill-server");
        }
    }
}
