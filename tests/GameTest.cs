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

        protected static T Get<T>(string name) where T : Component => Session.Find(name).GetComponent<T>();

        protected static bool Visible(string name) => Session.IsVisible(Session.Find(name));

        protected void NoScriptErrors() => Assert.True(Engine.Errors.Count == 0, string.Join("\n", Engine.Errors) + "\n" + Log);

        public void Dispose()
        {
            if (File.Exists(prefsFile)) File.Delete(prefsFile);
        }
    }
}
