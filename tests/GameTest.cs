using System;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Each test launches the game through the host on a clean engine, with the stand-ins as seeded
    /// and empty player prefs, and plays it with the host's commands.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        private readonly string prefsFile = Path.Combine(Path.GetTempPath(), "chess-test-" + Guid.NewGuid().ToString("N") + ".json");
        private readonly StringWriter output = new StringWriter();
        protected readonly StringWriter Log = new StringWriter();
        protected Session Game { get; private set; }

        protected GameTest()
        {
            PlayerPrefs.FilePath = prefsFile;
            Launch();
        }

        /// <summary>A new launch of the game: a clean engine, the same player prefs file.</summary>
        protected void Launch()
        {
            PlayerPrefs.FilePath = prefsFile;
            Game = new Session(output, Log);
        }

        /// <summary>Runs the commands and gives what the player saw meanwhile.</summary>
        protected string Run(params string[] lines)
        {
            int start = output.GetStringBuilder().Length;
            foreach (string line in lines) Game.Execute(line);
            return output.ToString().Substring(start);
        }

        /// <summary>First launch in English, then signing in with a seeded account, up to the lobby of the main scene.</summary>
        protected void SignIn(string user = "knightrider", string password = "knightrider1")
        {
            Run("wait 3", "click EnglishBtn", "type LoginUserName " + user, "type LoginPassword " + password, "click LoginBtn", "wait 3");
            Assert.Equal("02_MainScene", Engine.ActiveScene);
        }

        /// <summary>
        /// Signed in, the local player joins the room another player made and is started by it: the
        /// local player is the guest and plays white. The master's answer to the history request comes
        /// with an empty history, so the game is synced.
        /// </summary>
        protected void EnterGameAsGuest(string opponent = "Bob", int tokens = 10, int bets = 3, int timePerTurn = 60)
        {
            SignIn();
            Run("player " + opponent + " room " + opponent + "Room " + tokens + " " + bets + " " + timePerTurn, "click RefreshBtn", "click JoinBtn", "wait 1",
                "click StartOrReadyBtn", "player " + opponent + " rpc RPC_StartGame", "wait 1.5",
                "player " + opponent + " rpc RPC_SendMovementHistory - - false 0 600 " + timePerTurn + " " + timePerTurn + " " + timePerTurn + " " + bets + " " + bets, "wait 0.2");
            Assert.True(MultiplayerGameManager.Instance.isSynced);
        }

        /// <summary>
        /// Signed in, the local player creates a room, the other player joins and gets ready, and the
        /// local player starts: the local player is the master and plays black.
        /// </summary>
        protected void EnterGameAsMaster(string opponent = "Bob")
        {
            SignIn();
            Run("click CreateRoomBtn", "type RoomNameInput MyRoom", "slide TokenSlider 1", "slide BetsSlider 3", "slide TimePerTurnSlider 2", "click CreateBtn", "wait 1",
                "player " + opponent + " join", "wait 1", "player " + opponent + " rpc RPC_ChangeReadyState true", "click StartOrReadyBtn", "wait 1.5");
            Assert.True(MultiplayerGameManager.Instance.isSynced);
        }

        protected static T Get<T>(string name) where T : Component => Session.Find(name).GetComponent<T>();

        protected static bool Visible(string name) => Session.IsVisible(Session.Find(name));

        protected void NoScriptErrors() => Assert.True(Engine.Errors.Count == 0, string.Join("\n", Engine.Errors) + "\n" + Log);

        public void Dispose()
        {
            if (File.Exists(prefsFile)) File.Delete(prefsFile);
        }
    }
}
