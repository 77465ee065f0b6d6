using System.Collections.Generic;

/// <summary>
/// Settings kept between scenes: what was typed in the menu and the multiplayer match settings.
/// </summary>
public static class Options
{
    public enum gameModes { Singleplayer, Multiplayer };

    public static gameModes gameMode;
    public static bool initialized;

    public static Dictionary<string, string> Menu = new Dictionary<string, string>();
    public static Dictionary<string, float> Multiplayer = new Dictionary<string, float>();

    public static void Initialize()
    {
        Multiplayer["numStars"] = 200;
        Multiplayer["mapXSize"] = 100;
        Multiplayer["mapYSize"] = 100;
        initialized = true;
    }
}
