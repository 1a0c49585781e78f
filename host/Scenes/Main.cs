namespace Host
{
    public static partial class Scenes
    {
        /// <summary>02_MainScene.</summary>
        private static void MainScene()
        {
        }
    }
}
