/*
 * Runs an 800x600 SDL window with an empty per-frame update and the three SDL plugins.
 */
using Gaia.Engine;

namespace Gaia.SDL2;

class Program
{
    static void Main()
    {
        App.OrgID = "Gaia";
        App.AppID = "GaiaSDL2";
        App.AddPlugin(new PlatformSDL());
        App.AddPlugin(new KeyboardSDL());
        App.AddPlugin(new MouseSDL());
        App.Run("GaiaSDL2", 800, 600, () => { });
    }
}
