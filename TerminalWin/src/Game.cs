using Terminal.Gui;

namespace Terminal.Win
{
    static class Game
    {
        /// <summary>
        /// Shows one window across the terminal until the quit key (Ctrl+Q), then restores the terminal.
        /// </summary>
        public static void Run()
        {
            Application.Init();
            Application.Top.Add(new Window("TerminalWin") { Width = Dim.Fill(), Height = Dim.Fill() });
            Application.Run();
            Application.Shutdown();
        }
    }
}
