/*
 * Process entry point; Main ignores its arguments and delegates entirely to Game.Run.
 */
using Terminal.Gui;

#pragma warning disable 1591

namespace Terminal.Win
{
    class Program
    {       
        static void Main(string[] args)
        {
            Game.Run();                        
        }
    }
}
