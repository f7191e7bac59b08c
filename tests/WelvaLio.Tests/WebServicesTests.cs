/*
 * Drives the game's online features through its own code: the web score board, downloadable tile
 * sets, the update check, web lobby registration and player sign-in. Every WebRequest is sent to
 * the endpoint in WELVALIO_SERVICES by swapping the default web proxy. Each test instance saves
 * the previous proxy and makes a fresh temporary folder for the game's paths; Dispose restores the
 * proxy and deletes the folder. Asynchronous results are awaited by pumping the message loop in
 * PumpUntil. Modal dialogs are answered by Windows Forms timers that tick inside the dialog's own
 * loop, either AnsweringOk or GameWindow's DialogAnswer.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using IxroRia;
using IxroRia.WebGameFrame;
using WelvaLio;
using WelvaLio.com.welvalio;
using Xunit;

namespace WelvaLio.Tests
{
    /// <summary>
    /// Jobs 8, 11, 12, 14 and the web lobby of 15 through the game's own code against the running web-services stand-in
    /// (stubs/webservices/server.py), reached as a proxy at WELVALIO_SERVICES (default
    /// http://127.0.0.1:8099), set for these tests only.
    /// </summary>
    public class WebServicesTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder under the
        /// temp path.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "welvalio-ws-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the proxy in place
        /// before it is replaced.
        /// </summary>
        private readonly IWebProxy proxy = WebRequest.DefaultWebProxy;

        public WebServicesTests()
        {
            WebRequest.DefaultWebProxy = new WebProxy(Environment.GetEnvironmentVariable("WELVALIO_SERVICES") ?? "http://127.0.0.1:8099");
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            WebRequest.DefaultWebProxy = proxy;
            // An IOException during deletion is swallowed, so a file still held open does not fail
            // a test that otherwise passed.
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }

        private PJGame NewGame()
        {
            // The temporary folder is passed for both path arguments, so every path the game is
            // given lies under it.
            return new PJGame(new Form(), DeviceTypes.CEP_POCKETPC, 0, 0, 0, 0, dir, dir, 1);
        }

        private static bool PumpUntil(Func<bool> done)
        {
            // Gives up after 20 seconds. done is evaluated once more after the loop, so success
            // reached right at the deadline still counts.
            DateTime end = DateTime.Now.AddSeconds(20);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return done();
        }

        private static void Call(object target, string method)
        {
            // Invokes an event handler by name with a null sender and empty args, the way a button
            // click would. Non-public handlers are included.
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .Invoke(target, new object[] { null, EventArgs.Empty });
        }

        /// <summary>
        /// Runs action while answering the game's modal questions with OK; the download dialog is
        /// left to close itself, and after 30 seconds every modal dialog is cancelled.
        /// </summary>
        private static void AnsweringOk(Action action)
        {
            DateTime end = DateTime.Now.AddSeconds(30);
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer())
            {
                timer.Interval = 100;
                timer.Tick += delegate
                {
                    // The modal forms are copied into an array first, because setting DialogResult
                    // closes a form and changes OpenForms during the loop.
                    foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToArray())
                    {
                        if (DateTime.Now > end)
                            f.DialogResult = DialogResult.Cancel;
                        else if (!(f is PJBaseDialog d && d.Question.StartsWith("Downloading")))
                            f.DialogResult = DialogResult.OK;
                    }
                };
                timer.Start();
                action();
            }
        }

        /// <summary>A score above those of earlier runs, so it stays in the service's top ten.</summary>
        private static long NewBest()
        {
            // Milliseconds since year 1 in UTC. The value only grows from run to run, so each new
            // score is above every earlier one.
            return DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond;
        }

        private static bool Listed(JCScores board, JCScoresRecord rec, long score)
        {
            // Null slots in the online list are skipped, and PUIDs are matched regardless of case.
            return board.OnlineTopScores.Any(r => r != null && r.mScore == score
                && string.Equals(r.PUID, rec.PUID, StringComparison.OrdinalIgnoreCase));
        }

        [Fact]
        public void FinishedTournamentScoreIsListedUnderWebScores()
        {
            PJGame game = NewGame();
            JCScores board = game.LevelData.GameState.ScoreBoard;
            board.RegisterPlayer(game.LevelData.GameState.CurrentPlayer().ScoreRecord);
            game.LevelData.GameState.CurrentMode = GameModis.PL_TOURN;
            game.StartGame();
            JCScoresRecord rec = game.LevelData.GameState.CurrentPlayer().ScoreRecord;
            long score = NewBest();
            rec.Score = score;
            game.EndGame();

            using (PJHiscDlg dlg = new PJHiscDlg(DeviceTypes.CEP_POCKETPC, game.RenderEngine, game.LevelData.GameState, 0))
            {
                dlg.Show();
                // The No button switches to the web list; its label then reads "Local Scores" as
                // the way back.
                Call(dlg, "NoButton_Click");
                Assert.Equal("Local Scores", dlg.NoButtonText);
                // The dialog is refreshed on every pump until the posted score appears online.
                Assert.True(PumpUntil(() => { dlg.Refresh(); return Listed(board, rec, score); }));
            }
        }

        [Fact]
        public void OptionsListServiceTileSetAndChoosingItDownloadsCachesAndDealsIt()
        {
            PJGame game = NewGame();
            PJLevelData level = game.LevelData;
            using (PJOptionsDialog options = new PJOptionsDialog(level.GameDefaults, level.GameState.TITSHOW, game.RenderEngine, level.GameState.ScoreBoard))
            {
                options.Show();
                ComboBox sets = (ComboBox)typeof(PJOptionsDialog).GetField("comboTileSet", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(options);
                // Tile sets with an ID above 0 come from the service, as the built-in "Default"
                // set below has ID 0. Their arrival is awaited because the list fills
                // asynchronously.
                Assert.True(PumpUntil(() => sets.Items.Cast<TileSetEnum>().Any(t => t.ID > 0)));
                TileSetEnum remote = sets.Items.Cast<TileSetEnum>().First(t => t.ID > 0);
                sets.SelectedItem = remote;
                Call(options, "YesButton_Click");
                Assert.Equal(DialogResult.Yes, options.DialogResult);
                level.GameDefaults = options.GameDefaults;
            }

            long id = level.GameDefaults.DEFLevelFile.ID;
            // Loading asks questions that are answered OK, and the download dialog closes by
            // itself. The set is then cached as WelvaLio_<id>.TileSet in the folder.
            AnsweringOk(() => Assert.True(level.Load("")));
            Assert.True(File.Exists(Path.Combine(dir, "WelvaLio_" + id + ".TileSet")));
            Assert.Equal(id, level.GameDefaults.DEFLevelFile.ID);
            Assert.True(level.MAXROUNDS > 1);

            // a newer set on the service, not wanted now: the cached one is dealt
            level.GameDefaults.DEFLevelFile = new TileSetNames("Default", 0, "", "");
            level.Load("");
            // The built-in set deals a single round, while the downloaded set gave more than one.
            Assert.Equal(1, level.MAXROUNDS);
            level.GameDefaults.DEFLevelFile = new TileSetNames("", id, "", DateTime.Now.AddDays(2).ToShortDateString());
            // No presses the question's second button. Answered equal to 1 shows exactly one
            // question was asked.
            using (DialogAnswer later = GameWindow.No<PJBaseDialog>())
            {
                Assert.True(level.Load(""));
                Assert.Equal(1, later.Answered);
            }
            Assert.Equal(id, level.GameDefaults.DEFLevelFile.ID);
            Assert.True(level.MAXROUNDS > 1);

            level.GameState.CurrentMode = GameModis.PL_TOURN;
            game.StartGame();
            Assert.True(level.GameState.StonesLeft > 0);
            // A dealt layout has stones, but fewer than the layout's cells.
            Assert.True(level.GameState.StonesLeft < level.GameState.LayoutX * level.GameState.LayoutY);
        }

        [Fact]
        public void UpdatesRegistersTheDeviceAndDownloadsTheUpdateIntoTheSettingsFolder()
        {
            PJGame game = NewGame();
            using (PJAboutDialog about = new PJAboutDialog(game, ""))
            {
                // The No button runs the update check. With every question answered OK, the device
                // is registered and one non-empty CAB lands in the folder.
                AnsweringOk(() => Call(about, "NoButton_Click"));
            }
            Assert.True(game.LevelData.GameState.ScoreBoard.IsRegistered);
            string[] updates = Directory.GetFiles(dir, "*.CAB");
            Assert.Single(updates);
            Assert.True(new FileInfo(updates[0]).Length > 0);

            // with the service out of reach the check tells it failed, not that there is no update
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:1");
            string told = null;
            using (PJAboutDialog about = new PJAboutDialog(game, ""))
            using (GameWindow.Answer<PJBaseDialog>(dlg => { told = dlg.Question; dlg.Close(); }))
                Call(about, "NoButton_Click");
            Assert.StartsWith("The update check failed", told);
        }

        [Fact]
        public void AHostingAfterAFailedLobbyRegistrationIsPublished()
        {
            MPSession session = new MPSession(false);
            session.HostIPs = new IPAddress[] { IPAddress.Loopback };
            session.SessionName = "Anna";
            LobbyHelper lobby = new LobbyHelper(session, "{6B7AB1CC-B356-44C8-BF4B-CE1C7C8B2C2E}");
            IWebProxy services = WebRequest.DefaultWebProxy;
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:1"); // the lobby cannot be reached
            // A failed registration is reported as a string starting with <ERR>, not as an
            // exception.
            Assert.StartsWith("<ERR>", lobby.RegisterMPWebSession());
            lobby.StopServer();

            WebRequest.DefaultWebProxy = services;
            // After the failed attempt and StopServer, a second registration with the service
            // reachable must still set a session ID.
            lobby.RegisterMPWebSession();
            Assert.NotEqual(Guid.Empty, session.SessionID);
            lobby.StopServer();
        }

        [Fact]
        public void RegisteredPlayerSignsInAsyncAndPostsBlocking()
        {
            PJGame game = NewGame();
            JCScores board = game.LevelData.GameState.ScoreBoard;
            JCScoresRecord rec = game.LevelData.GameState.CurrentPlayer().ScoreRecord;
            Assert.Equal("Registration Successful", board.RegisterPlayer(rec));
            Assert.Matches("^\\{.+\\}$", board.DeviceGUID);

            // SignIn gets true and its new session GUID is awaited by pumping. The calls given
            // false are asserted straight away.
            Assert.True(board.SignIn(rec, WGFPresenceStates.Online, true));
            string local = rec.SessionGUID;
            Assert.True(PumpUntil(() => rec.SessionGUID != local));
            Assert.True(board.UpdatePresence(rec, WGFPresenceStates.Playing, false));

            long score = NewBest();
            rec.Score = score;
            Assert.True(board.PostScore(rec, false));
            // The posted score is awaited in the board's online list, matched by PUID and score.
            Assert.True(PumpUntil(() => Listed(board, rec, score)));
        }
    }
}
