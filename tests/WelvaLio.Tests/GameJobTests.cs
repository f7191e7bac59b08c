/*
 * Plays the game the way a user does, through the main window that GameWindow.Start opens: menu
 * clicks, mouse clicks at the pixels of tiles, and key presses. Modal dialogs are answered by
 * GameWindow.Answer, Yes or No, each returning a disposable scope, so a using block around a click
 * arms the answer for the dialog that click opens. Tests reach into frm.TheGame.LevelData to set
 * up the board with Put and KeepAMoveLeft, then assert on game state, menu texts and tile numbers.
 * Run advances the window between steps, and each window is disposed by its using block.
 */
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
            return StartGame(GameModis.PL_SOLIT);
        }

        private static GameWindow StartGame(GameModis mode)
        {
            GameWindow frm = GameWindow.Start();
            // The answer is set up before New Game is clicked, so it applies to the
            // PJNewGameDialog that click opens. Every TextBox gets the name and every ComboBox
            // gets the mode's numeric value as its index, so the combo's entries must follow the
            // GameModis order. The dialog's first menu item confirms it.
            using (GameWindow.Answer<PJNewGameDialog>(dlg =>
            {
                foreach (Control c in dlg.Controls)
                {
                    if (c is TextBox) c.Text = "Ann";
                    if (c is ComboBox) ((ComboBox)c).SelectedIndex = (int)mode;
                }
                dlg.Menu.MenuItems[0].PerformClick();
            }))
                frm.MenuItem("New Game").PerformClick();
            frm.Run(40);
            return frm;
        }

        /// <summary>Makes the tiles at (0,0) and (0,1) a pair, keeping a move left elsewhere.</summary>
        private static void MakeLeftColumnPair(PJLevelData ld)
        {
            // KeepAMoveLeft runs first; the Put after it copies the number at (0,0) into (0,1), so
            // the pair is the last thing written to the board.
            GameWindow.KeepAMoveLeft(ld);
            GameWindow.Put(ld, 0, 1, ld.GetTileNr(0, 0));
        }

        /// <summary>A tile that does not match tile (x, y), by the game's kinds (35-38 and 39-42 match among themselves).</summary>
        private static Point NoMatchFor(PJLevelData ld, int x, int y)
        {
            int nr = ld.GetTileNr(x, y);
            for (int j = 0; j < ld.LevelSizeY; j++)
                for (int i = 0; i < ld.LevelSizeX; i++)
                {
                    int other = ld.GetTileNr(i, j);
                    // Skips empty fields (0), the same number, two seasons (35 to 38) and two
                    // flowers (39 and up). For a 36, a 38 is skipped but a 39 is returned.
                    if (other != 0 && other != nr && !(nr > 34 && nr < 39 && other > 34 && other < 39) && !(nr > 38 && other > 38))
                        return new Point(i, j);
                }
            // Point.Empty is (0,0), which is also a real field, so a caller cannot tell "none
            // found" from a hit there.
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
                // All 64 stones are on the board right after the deal.
                Assert.Equal(64, gs.StonesLeft);
                // The window is run before the first menu item is read, because that item is
                // expected to turn into the count of stones left.
                frm.Run(0, 1300);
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
                // Each click goes to the pixel that PixelOf gives for a field. The second click of
                // the matching pair takes both stones, leaving 62 of 64, and (0,0) stays empty
                // rather than being refilled.
                frm.Click(frm.PixelOf(0, 0));
                frm.Click(frm.PixelOf(0, 1));
                Assert.Equal(62, gs.StonesLeft);
                Assert.Equal(0, frm.TheGame.LevelData.GetTileNr(0, 0));
                long score = gs.CurrentPlayer().ScoreRecord.Score;
                Assert.True(score > 0);

                frm.Run(40);
                // The score from the removal above is above 0, so the penalty for this wrong pair
                // shows as a drop.
                Point other = NoMatchFor(frm.TheGame.LevelData, 0, 2);
                frm.Click(frm.PixelOf(0, 2));
                frm.Click(frm.PixelOf(other.X, other.Y));
                // A wrong pair keeps both stones, so the count stays at 62.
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
                // The mark starts at (0,0): Return selects it, Down moves to (0,1), and D5 picks
                // that field as Return would, removing the pair.
                frm.Press(Keys.Return);
                frm.Press(Keys.Down);
                frm.Press(Keys.D5);
                Assert.Equal(62, frm.TheGame.LevelData.GameState.StonesLeft);
                Assert.Equal(0, frm.TheGame.LevelData.GetTileNr(0, 1));

                // from an empty column of a view taller than wide, down finds a stone five rows on
                PJLevelData ld = frm.TheGame.LevelData;
                // Rebuilds the whole 8 by 8 board: 20 at (0,0), 23 at (0,7), a pair of 11 at (1,0)
                // and (1,1), a pair of 22 at (2,5) and (2,6), and all else empty.
                for (int y = 0; y < 8; y++)
                    for (int x = 0; x < 8; x++)
                        GameWindow.Put(ld, x, y, x == 0 && y == 0 ? 20 : x == 0 && y == 7 ? 23 : x == 1 && y < 2 ? 11 : x == 2 && y > 4 && y < 7 ? 22 : 0);
                // The mark is at (0,1) after the pair above. Right goes to (1,1), Return selects
                // its 11, Up goes to (1,0), and D5 takes the pair, which empties column 1.
                frm.Press(Keys.Right);
                frm.Press(Keys.Return);
                frm.Press(Keys.Up);
                frm.Press(Keys.D5);
                // Columns 0 to 2 still hold stones, so the layout is 3 wide and 8 tall.
                Assert.Equal(3, ld.LevelSizeX);
                // From empty column 1 at row 0, Down lands on (2,5), five rows on, and not on
                // (0,7), seven rows on; Return then selects it.
                frm.Press(Keys.Down);
                frm.Press(Keys.Return);
                Assert.True(ld.GetTile(2, 5).isSelected);
            }
        }

        [Fact]
        public void HintShowsAPairAndCostsPointsAndAHelp()
        {
            using (GameWindow frm = StartGame(GameModis.PL_TOURN))
            {
                // Keeps a pair on the board for the hint to show.
                GameWindow.KeepAMoveLeft(frm.TheGame.LevelData);
                PJPlayer player = frm.TheGame.LevelData.GameState.CurrentPlayer();
                player.ScoreRecord.Score = 500;
                int helps = player.helps;
                frm.Run(0, 1100);
                // Once the game runs, the first menu item is the score line, and clicking it asks
                // for the hint.
                frm.Menu.MenuItems[0].PerformClick();
                Assert.Equal(helps - 1, player.helps);
                // A hint costs ten times DefPoints: with a DefPoints of 5, the score would go from
                // 500 to 450.
                Assert.Equal(500 - 10 * frm.TheGame.LevelData.GameDefaults.DefPoints, player.ScoreRecord.Score);
                int flashed = 0;
                foreach (PJTiles t in frm.TheGame.LevelData.currentTileSet)
                    foreach (AnimationData a in t.AnimData)
                        if (a.AnimTask == AnimTasks.FLASHSTONE)
                            flashed++;
                // Both stones of the shown pair carry a FLASHSTONE animation, so exactly two are
                // counted across all tiles.
                Assert.Equal(2, flashed);
            }
        }

        [Fact]
        public void TournamentRoundsShowTheHiscoresAndTheTimerEndsTheGame()
        {
            using (GameWindow frm = StartGame(GameModis.PL_TOURN))
            {
                PJGameState gs = frm.TheGame.LevelData.GameState;
                frm.TheGame.LevelData.GameDefaults.AllowNextRound = true;
                gs.StonesLeft = frm.TheGame.LevelData.MinPiece;
                frm.Run(0, 1100);
                int level = gs.CurrentLevel;
                // The hiscore list opens once as the round changes and is answered Yes; Answered
                // counts how often it was shown.
                using (DialogAnswer hiscores = GameWindow.Yes<PJHiscDlg>())
                {
                    frm.MenuItem("Next Level").PerformClick();
                    Assert.Equal(1, hiscores.Answered);
                }
                Assert.Equal(level + 1, gs.CurrentLevel);
                frm.Run(40);

                // With two seconds allowed, the window runs for up to 5000 or until the intro is
                // back. The timer runs out, the hiscores show once, and the game ends at GAMESTART
                // with SecondsAllowed at 0.
                gs.SecondsAllowed = 2;
                using (DialogAnswer hiscores = GameWindow.Yes<PJHiscDlg>())
                {
                    frm.Run(0, 5000, () => gs.TITSHOW == GameStatusFlags.GAMESTART);
                    Assert.Equal(1, hiscores.Answered);
                }
                Assert.Equal(0, gs.SecondsAllowed);
                Assert.Equal(GameStatusFlags.GAMESTART, gs.TITSHOW);
            }
        }

        [Fact]
        public void EndGameAsksFirstThenListsTheScoreAndReturnsToTheIntro()
        {
            using (GameWindow frm = StartSolitaire())
            {
                // End Game first asks through a PJBaseDialog; answering No leaves the game
                // running.
                using (GameWindow.No<PJBaseDialog>())
                    frm.MenuItem("End Game").PerformClick();
                Assert.Equal(GameStatusFlags.GAMERUNS, frm.TheGame.LevelData.GameState.TITSHOW);

                using (GameWindow.Yes<PJBaseDialog>())
                    frm.MenuItem("End Game").PerformClick();
                // After Yes, the hiscore list appears on the next Refresh, so its Yes answer is
                // armed around that call.
                using (DialogAnswer hiscores = GameWindow.Yes<PJHiscDlg>())
                {
                    frm.Refresh();
                    Assert.Equal(1, hiscores.Answered);
                }
                Assert.Equal(GameStatusFlags.GAMESTART, frm.TheGame.LevelData.GameState.TITSHOW);
                Assert.Equal("New Game", frm.Menu.MenuItems[0].Text);
            }
        }

        [Fact]
        public void ShowHiscoresListsTheLocalScores()
        {
            using (GameWindow frm = StartSolitaire())
            {
                PJGameState gs = frm.TheGame.LevelData.GameState;
                gs.CurrentPlayer().ScoreRecord.Score = 77;
                using (DialogAnswer hiscores = GameWindow.Yes<PJHiscDlg>())
                    frm.MenuItem("Show Hiscores...").PerformClick();
                // The 77 is expected at the top of the local list, which holds only while no
                // higher local score is stored there.
                Assert.Equal(77, gs.ScoreBoard.LocalTop10Scores[0].Score);
                Assert.Equal("Ann", gs.ScoreBoard.LocalTop10Scores[0].PlayerName);
            }
        }

        [Fact]
        public void SoundMenuTurnsTheSoundsOffAndOn()
        {
            using (GameWindow frm = GameWindow.Start())
            {
                MenuItem sound = frm.MenuItem("Sound");
                // PlaySound reports whether a sound was played: true while sound is on, and false
                // once the menu item has turned it off.
                Assert.True(frm.TheGame.RenderEngine.PlaySound(SoundIDs.ABOUT, 0, 0, 0));
                sound.PerformClick();
                Assert.False(sound.Checked);
                Assert.False(frm.TheGame.RenderEngine.PlaySound(SoundIDs.ABOUT, 0, 0, 0));
                sound.PerformClick();
                // A second click turns SoundOn back on.
                Assert.True(frm.TheGame.LevelData.GameDefaults.SoundOn);
            }
        }

        [Fact]
        public void OptionsSaveTheSettingsAndDefaultsResetThem()
        {
            using (GameWindow frm = GameWindow.Start())
            {
                using (GameWindow.Answer<PJOptionsDialog>(dlg =>
                {
                    ((CheckBox)dlg.Controls.Find("checkSound", true)[0]).Checked = false;
                    ((ComboBox)dlg.Controls.Find("comboSkill", true)[0]).SelectedIndex = 2;
                    dlg.Controls.Find("startat", true)[0].Text = "3";
                    dlg.Menu.MenuItems[0].PerformClick();
                }))
                    frm.MenuItem("Options...").PerformClick();
                // A fresh PJGameDefaults for the same device and paths reads what the dialog
                // saved, so these asserts check the stored settings rather than the window's copy.
                PJGameDefaults saved = new PJGameDefaults(frm.TheGame.LevelData.GameDefaults.DeviceType,
                    frm.TheGame.LevelData.GameDefaults.SettingsPath, frm.TheGame.LevelData.GameDefaults.UserPath);
                Assert.False(saved.SoundOn);
                Assert.Equal(2, saved.SkillLevel);
                Assert.Equal(3, saved.StartRound);

                bool skillEnabled = true;
                using (GameWindow.Answer<PJOptionsDialog>(dlg =>
                {
                    ((Button)dlg.Controls.Find("setDefaults", true)[0]).PerformClick();
                    skillEnabled = dlg.Controls.Find("comboSkill", true)[0].Enabled;
                    dlg.Menu.MenuItems[0].PerformClick();
                }))
                    frm.MenuItem("Options...").PerformClick();
                Assert.True(skillEnabled);
                // Confirming with the first menu item applies the defaults: sound on and skill 1.
                Assert.True(frm.TheGame.LevelData.GameDefaults.SoundOn);
                Assert.Equal(1, frm.TheGame.LevelData.GameDefaults.SkillLevel);
            }

            using (GameWindow frm = StartSolitaire())
            {
                bool skillEnabled = true;
                using (GameWindow.Answer<PJOptionsDialog>(dlg =>
                {
                    // In a running game the skill combo is disabled, and the dialog is left by its
                    // second menu item.
                    skillEnabled = dlg.Controls.Find("comboSkill", true)[0].Enabled;
                    dlg.Menu.MenuItems[1].PerformClick();
                }))
                    frm.MenuItem("Options...").PerformClick();
                Assert.False(skillEnabled);
            }
        }

        [Fact]
        public void AboutClosesTheGameWhenItsUpdateIsToBeInstalled()
        {
            using (GameWindow frm = StartSolitaire())
            {
                // Setting closeApp before Close makes the main window close too: bIsReady goes
                // false and the form is disposed.
                using (GameWindow.Answer<PJAboutDialog>(dlg => { dlg.closeApp = true; dlg.Close(); }))
                    frm.MenuItem("About...").PerformClick();
                Assert.False(frm.bIsReady);
                Assert.True(frm.IsDisposed);
            }
        }

        [Fact]
        public void ContinueLaterSavesTheGameAndTheNextStartResumesIt()
        {
            byte[] tiles;
            using (GameWindow frm = StartSolitaire())
            {
                MakeLeftColumnPair(frm.TheGame.LevelData);
                // Return, Down, Return selects (0,0) and (0,1) and removes the pair.
                frm.Press(Keys.Return);
                frm.Press(Keys.Down);
                frm.Press(Keys.Return);
                // Cloned so that later changes to the game's array cannot alter the expected copy.
                tiles = (byte[])frm.TheGame.LevelData.GameState.Tiles.Clone();
                frm.MenuItem("Continue later").PerformClick();
                Assert.False(frm.bIsReady);
            }
            // Start(true) opens the window that resumes the saved game.
            using (GameWindow frm = GameWindow.Start(true))
            {
                frm.Refresh();
                PJGameState gs = frm.TheGame.LevelData.GameState;
                Assert.Equal(GameStatusFlags.GAMERUNS, gs.TITSHOW);
                Assert.Equal(GameModis.PL_SOLIT, gs.CurrentMode);
                Assert.Equal("Ann", gs.CurrentPlayer().ScoreRecord.PlayerName);
                Assert.Equal(tiles, gs.Tiles);
                Assert.Equal(0, frm.TheGame.LevelData.GetTileNr(0, 0));
                // Tiles is stored row by row, 8 wide, so (0,2) is index 2 * 8 + 0 = 16.
                Assert.Equal(tiles[16], (byte)frm.TheGame.LevelData.GetTileNr(0, 2));
            }
        }
    }
}
