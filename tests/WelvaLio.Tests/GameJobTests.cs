using System.Drawing;
using System.Windows.Forms;
using WelvaLio;
using Xunit;

namespace WelvaLio.Tests
{
    /// <summary>The player's jobs, through MainFrame as Program.Main starts it.</summary>
    public class GameJobTests
    {
        /// <summary>Starts a solitaire game for "Ann" through New Game and its dialog.</summary>
        private static GameWindow StartSolitaire()
        {
            GameWindow frm = GameWindow.Start();
            using (GameWindow.Answer<PJNewGameDialog>(dlg =>
            {
                foreach (Control c in dlg.Controls)
                {
                    if (c is TextBox) c.Text = "Ann";
                    if (c is ComboBox) ((ComboBox)c).SelectedIndex = (int)GameModis.PL_SOLIT;
                }
                dlg.Menu.MenuItems[0].PerformClick();
            }))
                frm.MenuItem("New Game").PerformClick();
            frm.Step(40);
            return frm;
        }

        /// <summary>Makes the tiles at (0,0) and (0,1) a pair, swapping numbers inside the dealt layout.</summary>
        private static void MakeLeftColumnPair(PJLevelData ld)
        {
            PJTiles a = ld.GetTile(0, 1);
            for (int i = 2; i < ld.currentTileSet.Length && a.StoneNr != ld.GetTileNr(0, 0); i++)
            {
                PJTiles b = ld.currentTileSet[i];
                if (b.StoneNr == ld.GetTileNr(0, 0) && b != a)
                {
                    int nr = a.StoneNr;
                    a.Create(b.StoneNr, a.X, a.Y, 0);
                    b.Create(nr, b.X, b.Y, 0);
                }
            }
        }

        /// <summary>A tile that does not match tile (x, y), by the game's kinds (35-38 and 39-42 match among themselves).</summary>
        private static Point NoMatchFor(PJLevelData ld, int x, int y)
        {
            int nr = ld.GetTileNr(x, y);
            for (int j = 0; j < ld.LevelSizeY; j++)
                for (int i = 0; i < ld.LevelSizeX; i++)
                {
                    int other = ld.GetTileNr(i, j);
                    if (other != 0 && other != nr && !(nr > 34 && nr < 39 && other > 34 && other < 39) && !(nr > 38 && other > 38))
                        return new Point(i, j);
                }
            return Point.Empty;
        }

        [Fact]
        public void StartOpensTheIntroScreenWithItsMenus()
        {
            using (GameWindow frm = GameWindow.Start())
            {
                Assert.Equal(GameStatusFlags.GAMESTART, frm.TheGame.LevelData.GameState.TITSHOW);
                Assert.Equal("New Game", frm.Menu.MenuItems[0].Text);
                Assert.Equal("Game", frm.Menu.MenuItems[1].Text);
            }
        }

        [Fact]
        public void NewGameDealsASolitaireLevelAndShowsTheScoreLine()
        {
            using (GameWindow frm = StartSolitaire())
            {
                PJGameState gs = frm.TheGame.LevelData.GameState;
                Assert.Equal(GameStatusFlags.GAMERUNS, gs.TITSHOW);
                Assert.Equal(GameModis.PL_SOLIT, gs.CurrentMode);
                Assert.Equal("Ann", gs.CurrentPlayer().ScoreRecord.PlayerName);
                Assert.Equal(64, gs.StonesLeft);
                GameWindow.Pump(1300);
                Assert.Equal("Left: 64", frm.Menu.MenuItems[0].Text);
            }
        }

        [Fact]
        public void MouseRemovesAMatchingPairAndAWrongPairCostsPoints()
        {
            using (GameWindow frm = StartSolitaire())
            {
                PJGameState gs = frm.TheGame.LevelData.GameState;
                MakeLeftColumnPair(frm.TheGame.LevelData);
                frm.Click(frm.PixelOf(0, 0));
                frm.Click(frm.PixelOf(0, 1));
                Assert.Equal(62, gs.StonesLeft);
                Assert.Equal(0, frm.TheGame.LevelData.GetTileNr(0, 0));
                long score = gs.CurrentPlayer().ScoreRecord.Score;
                Assert.True(score > 0);

                frm.Step(40);
                Point other = NoMatchFor(frm.TheGame.LevelData, 0, 2);
                frm.Click(frm.PixelOf(0, 2));
                frm.Click(frm.PixelOf(other.X, other.Y));
                Assert.Equal(62, gs.StonesLeft);
                Assert.True(gs.CurrentPlayer().ScoreRecord.Score < score);
            }
        }

        [Fact]
        public void KeyboardMovesTheMarkAndRemovesAPair()
        {
            using (GameWindow frm = StartSolitaire())
            {
                MakeLeftColumnPair(frm.TheGame.LevelData);
                frm.Press(Keys.Return);
                frm.Press(Keys.Down);
                frm.Press(Keys.D5);
                Assert.Equal(62, frm.TheGame.LevelData.GameState.StonesLeft);
                Assert.Equal(0, frm.TheGame.LevelData.GetTileNr(0, 1));
            }
        }
    }
}
