using System;
using System.IO;
using System.Windows.Forms;
using IxroRia;
using WelvaLio;
using Xunit;

namespace WelvaLio.Tests
{
    /// <summary>
    /// The rules the jobs rest on: which pairs match (BamCheck), when a pair can slide out or be
    /// joined by a zigzag line (CheckLogic, CheckEdge), scores and penalties, the deal, and what
    /// is saved and loaded.
    /// </summary>
    public class GameRulesTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "welvalio-rules-" + Guid.NewGuid().ToString("N"));

        public GameRulesTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            // a game's engine saves its defaults here when it is finalized, which may be now
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }

        /// <summary>
        /// A dealt solitaire game, running, as MainFrame starts it. Its window is made by the test
        /// itself: xunit may build the test class on another thread, and Mono's Windows Forms
        /// can hang when a window is used from a thread other than the one that made it.
        /// </summary>
        private PJGame Deal(DeviceTypes device)
        {
            PJGame game = new PJGame(new Form(), device, 0, 0, 0, 0, dir, dir, 1);
            game.LevelData.GameState.CurrentMode = GameModis.PL_SOLIT;
            game.StartGame();
            game.LevelData.GameState.TITSHOW = GameStatusFlags.GAMERUNS;
            return game;
        }

        private static void Put(PJGame game, int x, int y, int nr)
        {
            GameWindow.Put(game.LevelData, x, y, nr);
        }

        /// <summary>Selects tile (x, y) as the keyboard does: press, then release.</summary>
        private static void Select(PJGame game, int x, int y)
        {
            game.ShowBigStone(x, y, 1, 0);
            game.OnLeftMouseButton(x, y, 1, 0);
        }

        private static long Score(PJGame game)
        {
            return game.LevelData.GameState.CurrentPlayer().ScoreRecord.Score;
        }

        [Fact]
        public void MatchingKindsAndTheirPointsAndPenalties()
        {
            PJGame game = Deal(DeviceTypes.CEP_POCKETPC);
            GameWindow.KeepAMoveLeft(game.LevelData);
            int points = game.LevelData.GameDefaults.DefPoints;

            // the same kind, sliding out to the left: points for the rows between them
            Put(game, 0, 0, 7);
            Put(game, 0, 3, 7);
            Select(game, 0, 0);
            Select(game, 0, 3);
            Assert.Equal(0, game.LevelData.GetTileNr(0, 3));
            Assert.Equal(62, game.LevelData.GameState.StonesLeft);
            Assert.Equal(3 * points, Score(game));

            // the four seasons match each other, and so do the four flowers
            Put(game, 0, 4, 35);
            Put(game, 0, 6, 38);
            Select(game, 0, 4);
            Select(game, 0, 6);
            Assert.Equal(0, game.LevelData.GetTileNr(0, 6));
            Assert.Equal(5 * points, Score(game));

            // the same tile twice is let go without a penalty
            Put(game, 0, 5, 39);
            Put(game, 0, 7, 35);
            Select(game, 0, 5);
            Select(game, 0, 5);
            Assert.False(game.LevelData.GetTile(0, 5).isSelected);
            Assert.Equal(5 * points, Score(game));

            // a season with a flower is a wrong pair: five times the points, then down to 0
            Select(game, 0, 5);
            Select(game, 0, 7);
            Assert.Equal(39, game.LevelData.GetTileNr(0, 5));
            Assert.Equal(0, Score(game));
            game.LevelData.GameState.CurrentPlayer().ScoreRecord.Score = 100;
            Select(game, 0, 5);
            Select(game, 0, 7);
            Assert.Equal(100 - 5 * points, Score(game));
            Assert.Equal(60, game.LevelData.GameState.StonesLeft);

            // a pair in one row slides out to the left together, whichever is chosen first:
            // no rows between them, no points
            Put(game, 1, 2, 0);
            Put(game, 0, 2, 11);
            Put(game, 2, 2, 11);
            Select(game, 2, 2);
            Select(game, 0, 2);
            Assert.Equal(0, game.LevelData.GetTileNr(2, 2));
            Assert.Equal(100 - 5 * points, Score(game));

            // once the stones left stand in the top row only, the shown layout is that one row
            for (int y = 0; y < 8; y++)
                for (int x = 0; x < 8; x++)
                    Put(game, x, y, y == 0 && x < 2 ? 11 : y == 0 && x > 5 ? 1 : 0);
            Select(game, 0, 0);
            Select(game, 1, 0);
            Assert.Equal(1, game.LevelData.LevelSizeY);
        }

        [Fact]
        public void InnerPairsNeedAFreeZigzagLine()
        {
            PJGame game = Deal(DeviceTypes.CEP_POCKETPC);
            GameWindow.KeepAMoveLeft(game.LevelData);

            // walled in on a full board: neither slides out nor is joined
            Put(game, 2, 2, 7);
            Put(game, 4, 4, 7);
            Select(game, 2, 2);
            Select(game, 4, 4);
            Assert.Equal(7, game.LevelData.GetTileNr(2, 2));

            // neighbours are joined directly
            Put(game, 3, 5, 9);
            Put(game, 4, 5, 9);
            Select(game, 3, 5);
            Select(game, 4, 5);
            Assert.Equal(0, game.LevelData.GetTileNr(3, 5));
            Assert.Equal(0, game.LevelData.GetTileNr(4, 5));

            // one free field is not yet a line from (2,2) to (4,4)
            Put(game, 3, 2, 0);
            Select(game, 2, 2);
            Select(game, 4, 4);
            Assert.Equal(7, game.LevelData.GetTileNr(4, 4));

            // a free corner path joins them, with points for each field it crosses
            Put(game, 4, 2, 0);
            Put(game, 4, 3, 0);
            long before = Score(game);
            Select(game, 2, 2);
            Select(game, 4, 4);
            Assert.Equal(0, game.LevelData.GetTileNr(2, 2));
            Assert.Equal(0, game.LevelData.GetTileNr(4, 4));
            Assert.True(Score(game) > before);

            // a line that reaches the last column goes on down it: a point for each of its 10 fields
            for (int y = 0; y < 6; y++)
                for (int x = 0; x < 8; x++)
                    Put(game, x, y, y == 2 || y == 3 ? 0 : 20);
            Put(game, 0, 1, 7);
            Put(game, 7, 4, 0);
            Put(game, 7, 5, 7);
            before = Score(game);
            Select(game, 7, 5);
            Select(game, 0, 1);
            Assert.Equal(0, game.LevelData.GetTileNr(7, 5));
            Assert.Equal(before + 10 * game.LevelData.GameDefaults.DefPoints, Score(game));
        }

        [Fact]
        public void TheDealFillsTheLayoutWithWholeSetsOfEachKind()
        {
            PJGame game = Deal(DeviceTypes.CEP_DESKTOPPC);
            PJLevelData ld = game.LevelData;
            Assert.Equal(18 * 8, ld.GameState.StonesLeft);
            int[] count = new int[43];
            for (int i = 0; i < ld.currentTileSet.Length; i++)
            {
                count[ld.currentTileSet[i].StoneNr]++;
                Assert.Equal(ld.currentTileSet[i].StoneNr, ld.GameState.Tiles[i]);
            }
            for (int nr = 1; nr <= 34; nr++)
                Assert.Equal(4, count[nr]);
            for (int nr = 35; nr <= 42; nr++)
                Assert.Equal(1, count[nr]);

            game = Deal(DeviceTypes.CEP_POCKETPC);
            ld = game.LevelData;
            count = new int[43];
            foreach (PJTiles t in ld.currentTileSet)
                count[t.StoneNr]++;
            Assert.Equal(0, count[0]);
            for (int nr = 1; nr <= 34; nr++)
                Assert.Equal(0, count[nr] % 2);
            Assert.Equal(0, (count[35] + count[36] + count[37] + count[38]) % 2);
            Assert.Equal(0, (count[39] + count[40] + count[41] + count[42]) % 2);
        }

        [Fact]
        public void AnOwnBackgroundIsFoundInAHiddenFolderOfTheDocuments()
        {
            string pictures = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ".own pictures");
            Directory.CreateDirectory(pictures);
            try
            {
                using (System.Drawing.Bitmap own = new System.Drawing.Bitmap(3, 5))
                    own.Save(Path.Combine(pictures, "beach BACKPIC.png"), System.Drawing.Imaging.ImageFormat.Png);
                PJGame game = new PJGame(new Form(), DeviceTypes.CEP_POCKETPC, 0, 0, 0, 0, dir, dir, 1);
                game.LevelData.GameDefaults.MyPicBackground = true;
                game.StartGame();
                Assert.Equal(new System.Drawing.Size(3, 5), game.LevelData.GetImageData(ImageIDs.BACKPIC).Size);
            }
            finally
            {
                Directory.Delete(pictures, true);
            }
        }

        [Fact]
        public void StateSavesAndLoadsAndABrokenFileFallsBackToTheStartScreen()
        {
            PJGame game = Deal(DeviceTypes.CEP_POCKETPC);
            PJGameState gs = game.LevelData.GameState;
            gs.CurrentPlayer().ScoreRecord.PlayerName = "Bo & <Jo>";
            gs.CurrentPlayer().ScoreRecord.Score = 1234;
            Assert.True(gs.Save());

            PJGameState loaded = new PJGameState(dir, dir, DeviceTypes.CEP_POCKETPC);
            Assert.Equal(GameStatusFlags.GAMERUNS, loaded.TITSHOW);
            Assert.Equal(gs.Tiles, loaded.Tiles);
            Assert.Equal(gs.StonesLeft, loaded.StonesLeft);
            Assert.Equal("Bo & <Jo>", loaded.CurrentPlayer().ScoreRecord.PlayerName);
            Assert.Equal(1234, loaded.CurrentPlayer().ScoreRecord.Score);

            File.WriteAllText(Path.Combine(dir, "WelvaLio.state"), "<PJGameState><TITSHOW>");
            loaded = new PJGameState(dir, dir, DeviceTypes.CEP_POCKETPC);
            Assert.Equal(GameStatusFlags.GAMESTART, loaded.TITSHOW);
            Assert.NotNull(loaded.CurrentPlayer());
        }

        [Fact]
        public void AVisitorKeepsItsOwnPlayerWhenTheChallengeIsSaved()
        {
            PJGameState gs = Deal(DeviceTypes.CEP_POCKETPC).LevelData.GameState;
            gs.Player = new PJPlayer[] { new PJPlayer(), new PJPlayer() };
            gs.Player[0].ScoreRecord.PlayerName = "Hana";
            gs.Player[1].ScoreRecord.PlayerName = "Vic";
            gs.mPlayers = 2;
            gs.chalwer = 1;
            Assert.True(gs.Save());
            Assert.Equal("Vic", gs.CurrentPlayer().ScoreRecord.PlayerName);
        }

        /// <summary>Hands a telegram from the host to a visitor's game as its network thread does.</summary>
        private static void Feed(PJGame game, TelegramTypes type, object body)
        {
            MPTelegram tele = new MPTelegram(0);
            tele.TelegramType = type;
            tele.Body = body;
            game.MPData.InTelegramQue.Enqueue(tele);
            game.OnMPEvents();
        }

        [Fact]
        public void AVisitorCountsTheStonesTheHostBringsBackOrTakesAway()
        {
            PJGame game = new PJGame(new Form(), DeviceTypes.CEP_POCKETPC, 0, 0, 0, 0, dir, dir, 1);
            PJGameState gs = game.LevelData.GameState;
            gs.CurrentMode = GameModis.PL_CHALL;
            MPTilesInfo ti = new MPTilesInfo();
            ti.LayoutX = 8; ti.LayoutY = 8; ti.SecondsAllowed = 300;
            ti.Tiles = new byte[64];
            for (int i = 2; i < 64; i++) ti.Tiles[i] = (byte)(i % 34 + 1);
            Feed(game, TelegramTypes.LevelLayout, ti);
            Assert.Equal(62, gs.StonesLeft);

            // a stone brought back, and the same Create once more as it comes back to the host
            MPMoveInfo mo = new MPMoveInfo();
            mo.MoveType = (byte)MoveTypes.Create; mo.MoveDirection = 5; mo.PosX = 1;
            Feed(game, TelegramTypes.Move, mo);
            Feed(game, TelegramTypes.Move, mo);
            Assert.Equal(63, gs.StonesLeft);

            // a sync brings the last gap back and takes two stones away
            MPSyncTelegram sy = new MPSyncTelegram();
            sy.Marked = new bool[64]; sy.Selected = new bool[64];
            sy.StoneNr = (byte[])gs.Tiles.Clone();
            sy.StoneNr[0] = 7; sy.StoneNr[62] = 0; sy.StoneNr[63] = 0;
            Feed(game, TelegramTypes.Sync, sy);
            Assert.Equal(62, gs.StonesLeft);
        }

        [Fact]
        public void LocalHiscoresStayBestFirstAndAGameKeepsOneEntry()
        {
            JCScores scores = new JCScores();
            JCScoresRecord game1 = Record("A", 10), game2 = Record("B", 30), game3 = Record("C", 20);
            scores.InsertLocalScore(game1);
            scores.InsertLocalScore(game2);
            scores.InsertLocalScore(game3);
            Assert.Equal(new long[] { 30, 20, 10 }, Top(scores, 3));

            game1.Score = 50;
            scores.InsertLocalScore(game1);
            Assert.Equal(new long[] { 50, 30, 20, 0 }, Top(scores, 4));

            for (int i = 1; i <= 10; i++)
                scores.InsertLocalScore(Record("P" + i, 100 + i));
            Assert.Equal(110, scores.LocalTop10Scores[0].Score);
            Assert.Equal(101, scores.LocalTop10Scores[9].Score);
        }

        private static JCScoresRecord Record(string name, long score)
        {
            JCScoresRecord r = new JCScoresRecord();
            r.PlayerName = name;
            r.Score = score;
            r.SessionGUID = Guid.NewGuid().ToString();
            return r;
        }

        private static long[] Top(JCScores scores, int n)
        {
            long[] top = new long[n];
            for (int i = 0; i < n; i++)
                top[i] = scores.LocalTop10Scores[i].Score;
            return top;
        }
    }
}
