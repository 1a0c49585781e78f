namespace Host
{
    public static partial class Scenes
    {
        /// <summary>03_MultiplayerChessGame.</summary>
        private static void GameScene()
        {
        }
    }
}
