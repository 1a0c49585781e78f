using UnityEngine;

namespace Host
{
    /// <summary>The scenes in the build order the game's code uses, each with its builder.</summary>
    public static partial class Scenes
    {
        public static void Register()
        {
            Engine.RegisterScene(0, "00_FirstLaunch", FirstLaunchScene);
            Engine.RegisterScene(1, "01_LoginScene", LoginScene);
            Engine.RegisterScene(2, "02_MainScene", MainScene);
            Engine.RegisterScene(3, "03_MultiplayerChessGame", GameScene);
        }
    }
}
