/*
 * Hosts a tile game in a full-screen Windows CE form. It builds the PJGame object, shows an intro
 * picture until a game starts, and passes menu, mouse, key and timer events into the game. It
 * saves state and posts scores when the form closes. All of these paths branch on the shared
 * TheGame.LevelData.GameState.TITSHOW flag: OnPaint and GameTimer_Tick move it through the start,
 * wait, run and end phases, and Activated/Deactivate toggle it between running and paused. The
 * paint, mouse, key-up, key-down and resize handlers tolerate a null TheGame, but menu handlers
 * and the timer do not. They can only fire once InitForm has attached the menu and enabled the
 * timer.
 */
#region Using Directives

using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

using System.Drawing;
using System.Drawing.Imaging;
using Microsoft.WindowsCE.Forms;
using System.ComponentModel;

using IxroRia;
using WebGameFrame = IxroRia.WebGameFrame;

#endregion

namespace WelvaLio
{
	public class MainFrame : System.Windows.Forms.Form
	{
		#region Constructor, etc.

		/// <summary>
		/// Required designer variable.
		/// </summary>
        private System.ComponentModel.IContainer components;
 
        #endregion

        #region Variables

        /// <summary>
        /// Set true only at the end of InitForm and cleared on close or "Continue later". The
        /// Activated/Deactivate handlers ignore events while it is false, and OnResize uses it to
        /// choose the intro picture height.
        /// </summary>
        public bool bIsReady;
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem newGameToolStripMenuItem;
        private System.Windows.Forms.MenuItem menuItem2;
        private System.Windows.Forms.MenuItem toggleSoundToolStripMenuItem;
        private System.Windows.Forms.MenuItem buttonShowScore;
        private System.Windows.Forms.MenuItem allOptionsToolStripMenuItem;
        private System.Windows.Forms.MenuItem menuItem8;
        private System.Windows.Forms.MenuItem showHiscoresToolStripMenuItem;
        private System.Windows.Forms.MenuItem menuItem9;
        private System.Windows.Forms.MenuItem continueLaterToolStripMenuItem;
        private System.Windows.Forms.MenuItem endGameToolStripMenuItem;
        private System.Windows.Forms.MenuItem nextLevelToolStripMenuItem;
        private System.Windows.Forms.MenuItem menuItem12;
        private System.Windows.Forms.MenuItem aboutToolStripMenuItem;
        /// <summary>
        /// Null until InitForm runs; OnPaint draws a loading message while it is null.
        /// </summary>
        public	PJGame					TheGame;
		/// <summary>
		/// When true, SetHelpState, CheckNextLevel and SetMenuStates return early and leave the
		/// menu items as they are.
		/// </summary>
		protected bool					IsFullscreen;
		/// <summary>
		/// Pointer position from the last mouse down or left-button move; OnMouseMove subtracts the
		/// current position from it to get drag deltas.
		/// </summary>
		protected int					LastMouseX, LastMouseY;
		private PictureBox				IntroScreen;
		private System.Windows.Forms.Timer GameTimer;

		#endregion

		/// <summary>
		/// Creates the game, then either shows the start picture for a fresh session or resumes a
		/// saved game in progress. It returns true on every path it completes.
		/// </summary>
		public bool			InitForm()
		{
			string	HelpDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
			System.Version	AppVersion = Assembly.GetExecutingAssembly().GetName().Version;
			// The help and state folder sits under the Personal folder and is keyed by the major
			// version only; an assembly version of 5.2 gives "...\WelvaLio V5 Files".
			HelpDir += string.Format("\\WelvaLio V{0} Files", AppVersion.Major);

			string	StateDir		= HelpDir;

            // DPIFactor is 2 on windows wider than 400 pixels, so the game scales its layout for
            // high-resolution screens.
            TheGame = new PJGame(this, DeviceTypes.CEP_POCKETPC, 0, 0, 0, 0, StateDir, HelpDir, DPIFactor);
			TheGame.RenderEngine.SetScreenSize(this, this.CreateGraphics(), this.ClientRectangle.Width, this.ClientRectangle.Height,0);

			// GAMESTART means no game is in progress; any other saved phase is treated as a game
			// to resume.
			if(TheGame.LevelData.GameState.TITSHOW == GameStatusFlags.GAMESTART)
			{
				// An image supplied by the level data takes priority; the embedded resource
				// picture is only a fallback when it returns null.
				IntroScreen.Image = TheGame.LevelData.GetImageData(ImageIDs.STARTPIC);
				ShowToolBars(true);
				if(IntroScreen.Image == null)
					SetIntroScreen();
			}
			else
			{
				// in progress
				TheGame.LevelData.InitializeTileSetFromState();
				// The resume path rebuilds the tiles from the saved state before resizing and
				// cleaning the field, so the sizes are computed from the restored tile set.
				TheGame.RenderEngine.RecalcStonesSizes(false);
				TheGame.CleanPlayField();
				TheGame.RenderEngine.PlaySound(SoundIDs.NEWROUND,0,0,0);
			   
				ShowToolBars(false);
				SetHelpState();
				CheckNextLevel();
				this.GameTimer.Interval = 1000;
				this.GameTimer.Enabled = true;
				IntroScreen.Image = null;
				IntroScreen.Visible = false;
				IntroScreen.Hide();
            
				// GAMEMPSTART makes the next OnPaint, triggered by Invalidate, call NowStart,
				// which switches to GAMERUNS.
				TheGame.LevelData.GameState.TITSHOW = GameStatusFlags.GAMEMPSTART;
                this.Invalidate();
			}

			SetMenuStates();
			bIsReady = true;
			return true;
		}

		/// <summary>
		/// Picks an embedded intro picture by window width: wider than 400 uses the H picture,
		/// wider than 200 the plain one, otherwise the S one. For example, 480 gives H and 240
		/// gives the plain picture.
		/// </summary>
		private void			SetIntroScreen()
		{
			try
			{
				Assembly	thisExe = this.GetType().Assembly;
				Stream		file = null;
				if(this.Width > 400)
					file = thisExe.GetManifestResourceStream("WelvaLio.Pictures.IntroScreenH.jpg");
				else if(this.Width > 200)
					file = thisExe.GetManifestResourceStream("WelvaLio.Pictures.IntroScreen.jpg");
				else
					file = thisExe.GetManifestResourceStream("WelvaLio.Pictures.IntroScreenS.jpg");
				Bitmap bitmap;
				using(Bitmap fromFile = new Bitmap(file))
					bitmap = new Bitmap(fromFile); // a copy: a bitmap needs its stream open while it lives
				file.Close();
				IntroScreen.Image = bitmap;
			}
			catch(Exception er)
			{
				string err = er.Message;
			}
		}

		/// <summary>
		/// Draws according to the current phase. OnPaintBackground is empty, so each branch that
		/// needs a blank screen clears it itself.
		/// </summary>
		protected override void OnPaint(PaintEventArgs pe)
		{
			if(TheGame != null)
			{
				switch(TheGame.LevelData.GameState.TITSHOW)
				{
				// While waiting for a host, each repaint also polls multiplayer events, in
				// addition to the polling done by GameTimer_Tick.
				case GameStatusFlags.GAMEWAITING:
					TheGame.OnMPEvents();
					base.OnPaint (pe);
					using(Font WaitFont = new System.Drawing.Font("Tahoma",12,FontStyle.Bold))
					using(SolidBrush WaitBrush = new System.Drawing.SolidBrush(Color.Yellow))
						pe.Graphics.DrawString("Waiting for Host...",
							WaitFont, WaitBrush, 15, this.Height /2);
					break;
				case GameStatusFlags.GAMEMPSTART:
					NowStart();
					break;
				case GameStatusFlags.GAMEENDING:
					// The phase is reset to GAMESTART before the dialogs and saves. Repaints
					// caused by the high-score dialog then take the GAMESTART branch instead of
					// repeating this end-of-game block.
					TheGame.LevelData.GameState.TITSHOW = GameStatusFlags.GAMESTART;
					IntroScreen.Visible = true;
					GlobalDraw();
					IntroScreen.Show();
					ShowToolBars(true);
					SetMenuStates();
					IntroScreen.Image = TheGame.LevelData.GetImageData(ImageIDs.STARTPIC);
					if(IntroScreen.Image == null)
						SetIntroScreen();
					TheGame.LevelData.GameState.Save();
					TheGame.LevelData.GameDefaults.Save();
					// The end-of-game high-score list uses list mode 0 and is skipped when no game
					// mode was set.
					if(TheGame.LevelData.GameState.CurrentMode != GameModis.NA_GAME)
					{
						PJHiscDlg	HiscDlg = new PJHiscDlg(TheGame.LevelData.GameDefaults.DeviceType, TheGame.RenderEngine,
							TheGame.LevelData.GameState, 0);
						HiscDlg.ShowDialog();
						HiscDlg.Dispose();
					}
					break;
				case GameStatusFlags.GAMESTART:
					TheGame.OnMPEvents();
					SetHelpState();
					CheckNextLevel();
					pe.Graphics.Clear(Color.Black);
					base.OnPaint (pe);
					break;
				}
			}
			else
			{
				pe.Graphics.Clear(Color.Black);
				base.OnPaint (pe);

				// Drawn before TheGame exists, 25*DPIFactor pixels above the bottom edge; for
				// example, a height of 640 with factor 2 puts it at y = 590. OnResize keeps that
				// strip clear of the intro picture.
				string	LoadingText = "Loading, please wait...";
				using(Font    BoldFont = new Font("Tahoma",12,FontStyle.Bold))
				using(SolidBrush LoadingBrush = new System.Drawing.SolidBrush( Color.Yellow))
					pe.Graphics.DrawString(LoadingText, BoldFont, LoadingBrush, 40, this.Height - 25*DPIFactor);
			}
		}

		private void nextMoveToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			// Hints only work during a running game and when the defaults allow them.
			if(TheGame.LevelData.GameState.TITSHOW != GameStatusFlags.GAMERUNS ||  TheGame.LevelData.GameDefaults.AllowHelps == false)
				return;
			TheGame.ShowNextMove();
		}

		/// <summary>
		/// Runs the new-game dialog and starts the game when the player confirms. A StartGame
		/// result of 1 starts play at once, 2 shows the waiting screen, and any other value leaves
		/// the intro in place.
		/// </summary>
		private void				ShowNewDialog()
		{
			PJNewGameDialog	NewGameDlg = new PJNewGameDialog(TheGame.LevelData.GameDefaults, TheGame.LevelData.GameState);
			NewGameDlg.ShowDialog();
			if(NewGameDlg.GoForIt)
			{
				TheGame.LevelData.GameState.Player[0].ScoreRecord.PlayerName = NewGameDlg.PlayerName;
				TheGame.LevelData.GameState.CurrentMode = NewGameDlg.NewGameMode;
				int	RetVal = TheGame.StartGame();
				switch(RetVal)
				{
				case 1:// start
					NowStart();
					break;
				case 2:// wait
					IntroScreen.Image = null;
					IntroScreen.Visible = false;
					SetMenuStates();
					this.Invalidate();

					// The waiting message is drawn at once on a fresh Graphics object; later
					// repaints in GAMEWAITING draw the same text from OnPaint.
					using(Graphics gr = this.CreateGraphics())
					using(Font WaitFont = new System.Drawing.Font("Tahoma",12,FontStyle.Bold))
					using(SolidBrush WaitBrush = new System.Drawing.SolidBrush(Color.Yellow))
					{
						gr.Clear(Color.Black);
						gr.DrawString("Waiting for Host...", WaitFont, WaitBrush, 15, this.Height /2);
					}
					break;
				}
			}
			NewGameDlg.Dispose();
			NewGameDlg = null;
		}

		private void pauseGameToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
		}

		private void			endGameToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			string StopLine = "Are you sure you want to quit the game in progress? ";

			// The confirmation text is extended only for registered score boards, and its wording
			// depends on whether HasIP reports a connection.
			if(TheGame.LevelData.GameState.ScoreBoard.IsRegistered)
			{
				if(!TheGame.LevelData.GameState.ScoreBoard.HasIP())
					StopLine +=	@"If you want to post the score of this game to the web," +
						" you have to be online before you stop the game";
				else
					StopLine += @"As are online right now, your score will be posted as your " +
						"final score for this game.";
			}


			PJBaseDialog BaseDlg = new PJBaseDialog(StopLine);
			BaseDlg.ShowDialog();
			if(BaseDlg.DialogResult == DialogResult.OK)
			{
				TheGame.EndGame();
			}
			BaseDlg.Dispose();
		}

		private void nextLevelToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			if(TheGame.LevelData.GameState.TITSHOW != GameStatusFlags.GAMERUNS || TheGame.LevelData.GameDefaults.AllowNextRound == false)
				return;
					
			TheGame.NextRound();
		}

		private void showHiscoresToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			// List mode 4 is the normal high-score list; challenge mode (PL_CHALL) uses 5.
			int ListMode = 4;
			if(TheGame.LevelData.GameState.CurrentMode == GameModis.PL_CHALL)
				ListMode = 5;

			PJHiscDlg	HiscDlg = new PJHiscDlg(TheGame.LevelData.GameDefaults.DeviceType, TheGame.RenderEngine,
				TheGame.LevelData.GameState, ListMode);
			HiscDlg.ShowDialog();
			HiscDlg.Dispose();
		}

		private void			continueLaterToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			// Cleared before Close so the Deactivate handler no longer pauses the game; OnClosing
			// still saves the state.
			bIsReady = false;
			Close();
		}

		private void toggleSoundToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			if(TheGame.LevelData.GameDefaults.SoundOn)
			{
				TheGame.LevelData.GameDefaults.SoundOn = false;
				toggleSoundToolStripMenuItem.Checked = false;
			}
			else
			{
				TheGame.LevelData.GameDefaults.SoundOn = true;
				toggleSoundToolStripMenuItem.Checked = true;
			}
		}

		/// <summary>
		/// The Options dialog result decides what is applied. OK takes the new defaults and
		/// rebuilds a running level. Yes also reloads the level data and refreshes the start
		/// picture. Any other result discards the changes.
		/// </summary>
		private void allOptionsToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			PJOptionsDialog  OpDlg = new PJOptionsDialog(TheGame.LevelData.GameDefaults, TheGame.LevelData.GameState.TITSHOW, TheGame.RenderEngine, TheGame.LevelData.GameState.ScoreBoard);
			DialogResult Resu = OpDlg.ShowDialog();
			
			switch(Resu)
			{
			case DialogResult.OK:
				TheGame.LevelData.GameDefaults = OpDlg.GameDefaults;
				if(TheGame.LevelData.GameState.TITSHOW == GameStatusFlags.GAMERUNS)
				{
					// A running level is rebuilt in this order: cached bitmaps dropped, level
					// re-initialised, tile sizes recalculated, engine restarted. The redraw then
					// uses the new options.
					TheGame.LevelData.InvalidateOptimizedBitmaps();
					TheGame.LevelData.InitLevel();
					TheGame.RenderEngine.RecalcStonesSizes(true);
					TheGame.RenderEngine.StartEngine();
					this.Invalidate();
					
				}
				break;
			case DialogResult.Yes:
				TheGame.LevelData.GameDefaults = OpDlg.GameDefaults;
				// The level data is reloaded after the new defaults are assigned, so the load uses
				// the options just chosen.
				TheGame.LevelData.Load("");
				if(TheGame.LevelData.GameState.TITSHOW == GameStatusFlags.GAMESTART)
				{
					IntroScreen.Image = TheGame.LevelData.GetImageData(ImageIDs.STARTPIC);
					if(IntroScreen.Image == null)
						SetIntroScreen();
				}
				if(TheGame.LevelData.GameState.TITSHOW == GameStatusFlags.GAMERUNS)
				{
					TheGame.LevelData.InvalidateOptimizedBitmaps();
					TheGame.LevelData.InitLevel();
					TheGame.RenderEngine.RecalcStonesSizes(true);
					TheGame.RenderEngine.StartEngine();
					this.Invalidate();
				}
				break;
			default:
				break;
			}
			OpDlg.Dispose();
			OpDlg = null;
		}

		private void			aboutToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			PJAboutDialog  AboutDlg = new PJAboutDialog(TheGame, "");
			AboutDlg.ShowDialog();
			if(AboutDlg.closeApp == true)
			{
				Close();

			}
		}

		/// <summary>
		/// The host sends a sync telegram directly; a client instead queues a SyncMe request asking
		/// to be synchronised.
		/// </summary>
		private void dEBIGSTEPToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			if(TheGame.MPData.isHost)
				TheGame.SendSyncTelegram(0);
			else
			{
				MPTelegram Mp = new MPTelegram(0);
				Mp.TelegramType = TelegramTypes.SyncMe;
				TheGame.MPData.Add2OutQues(Mp);
			}
		}

		private void buttonShowScore_Click(object sender, System.EventArgs e)
		{
			if(TheGame == null || TheGame.LevelData.GameState.TITSHOW != GameStatusFlags.GAMERUNS)
				return;
			ToggleFullScreen();
		}
		
		/// <summary>
		/// Tracks the pointer during play. Deltas are last position minus current, so moving from
		/// x=100 to x=90 gives X=10. A right-button drag always moves the view. With the left
		/// button, strips 4*DPIFactor pixels wide on the right, top and left edges steer the
		/// camera. Otherwise the pointer acts as a hover.
		/// </summary>
		protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
		{
			if(TheGame == null || TheGame.LevelData.GameState.TITSHOW != GameStatusFlags.GAMERUNS)
				return;

			float	X = LastMouseX - e.X;
			float	Y = LastMouseY - e.Y;

			if(e.Button == System.Windows.Forms.MouseButtons.Right)
			{
				TheGame.RenderEngine.SetLookAt( X, Y, 0);
				LastMouseX = e.X;
				LastMouseY = e.Y;
			}
			else
			{
				bool	MouseHandled = false;
				if(e.Button == System.Windows.Forms.MouseButtons.Left)
				{
					// The right-edge strip changes the distance by the vertical delta only; the
					// top and left strips change the look-at point.
					if(e.X >= this.Width-(4*DPIFactor))
					{
						TheGame.RenderEngine.SetDistance(0,0, Y);
						MouseHandled = true;
					}
					else if(e.Y <= 4*DPIFactor)
					{
						TheGame.RenderEngine.SetLookAt( X, Y, 0);
						MouseHandled = true;
					}
					else if(e.X <= 4*DPIFactor)
					{
						TheGame.RenderEngine.SetLookAt( X, Y, 0);
						MouseHandled = true;
					}

					// The reference point only moves while right or left is held, so hovering with
					// no button keeps the last drag origin.
					LastMouseX = e.X;
					LastMouseY = e.Y;
				}
				if(!MouseHandled)
				{
					TheGame.OnHover( e.X, e.Y);
					// The offset is half the distance from the client centre; with a width of 240,
					// e.X = 100 gives (120-100)/2 = 10, passed as -10.
					X = (this.ClientSize.Width/2  - e.X)/2f;
					Y = (this.ClientSize.Height/2 - e.Y)/2f;
					TheGame.RenderEngine.SetDistanceAbs( X * -1, Y, 0);
				}

                if (TheGame.LevelData.GameState.TITSHOW == GameStatusFlags.GAMERUNS)
				    TheGame.UpdateObjects(0.1f);
			}
		}

		/// <summary>
		/// A left press outside the edge strips previews the stone under the pointer. Every press
		/// in a running game records the drag origin used by OnMouseMove.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			if(TheGame == null || TheGame.LevelData.GameState.TITSHOW != GameStatusFlags.GAMERUNS)
				return;
			
			if(e.Button == System.Windows.Forms.MouseButtons.Left &&
				e.X > 4*DPIFactor && e.X < this.Width -(4*DPIFactor) && e.Y > 4*DPIFactor)
			{
				TheGame.ShowBigStone( e.X, e.Y, 0, TheGame.LevelData.GameState.chalwer);
			}
			LastMouseX = e.X;
			LastMouseY = e.Y;
			base.OnMouseDown (e);
		}

		private void PJ_OnKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			OnKeyDown(e);
		}

		private void PJ_OnKeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			OnKeyUp(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			if(TheGame == null || TheGame.LevelData.GameState.TITSHOW != GameStatusFlags.GAMERUNS)
				return;

			// The release commits the click using a fixed 3-pixel margin, not one scaled by
			// DPIFactor.
			if(e.Button == System.Windows.Forms.MouseButtons.Left && e.X < this.Width -(3) && e.Y > 3)
			{
				TheGame.OnLeftMouseButton( e.X, e.Y, 0, TheGame.LevelData.GameState.chalwer);
			}
			base.OnMouseUp (e);
		}

		/// <summary>
		/// Return or keypad 5 released acts as a left click with key code 5. Unlike OnKeyDown, this
		/// is forwarded in any phase once TheGame exists.
		/// </summary>
		protected override void OnKeyUp(KeyEventArgs e)
		{
			if(TheGame == null)
				return;
			switch(e.KeyCode)
			{
                case Keys.Return:
                case Keys.D5:
				    TheGame.OnLeftMouseButton( 0, 0, 5, TheGame.LevelData.GameState.chalwer);
				    break;
			}
			base.OnKeyUp (e);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			if(TheGame == null || TheGame.LevelData.GameState.TITSHOW != GameStatusFlags.GAMERUNS)
				return;

			// Digit keys follow a phone keypad: 6 and 4 for right and left, 8 and 2 paired with
			// Down and Up.
			switch(e.KeyCode)
			{
			case Keys.D5:
                    TheGame.ShowBigStone(0, 0, 5, TheGame.LevelData.GameState.chalwer);
				break;
			case Keys.D6:
			case Keys.Right:		
				TheGame.KeyRight();
				break;
			case Keys.D4:
			case Keys.Left:
				TheGame.KeyLeft();
				break;
			case Keys.D8:
			case Keys.Down:
				TheGame.KeyDown();
				break;
			case Keys.D2:
			case Keys.Up:
				TheGame.KeyUp();
				break;
			case Keys.Return:
                // Alt+Return calls ToggleFullScreen; plain Return previews the stone, and the
                // matching key-up commits it.
                if (e.Alt == true)
					ToggleFullScreen();
				else
                    TheGame.ShowBigStone(0, 0, 5, TheGame.LevelData.GameState.chalwer);
				break;
			case Keys.D3:
				break;
			case Keys.D7:
				break;
			}
			base.OnKeyDown (e);
		}

		private void MainFrame_Load(object sender, System.EventArgs e)
		{
			SetIntroScreen();
		}

		/// <summary>
		/// Runs while the form closes to release multiplayer, update online presence and save
		/// state. Challenge mode is reset to GAMESTART and its multiplayer session shut down first.
		/// The GAMERUNS check below therefore fails for it, and only Offline presence is posted.
		/// Other running games post each player's score and mark them Away.
		/// </summary>
		protected override void OnClosing (CancelEventArgs e)
		{
			Cursor.Current = Cursors.WaitCursor;
			if(TheGame != null)
			{
				if(TheGame.LevelData.GameState.CurrentMode ==  GameModis.PL_CHALL)
				{
					TheGame.LevelData.GameState.TITSHOW = GameStatusFlags.GAMESTART;
					TheGame.MPData.ShutDown();
				}

				if(TheGame.LevelData.GameState.CurrentMode != GameModis.NA_GAME)
				{
					if(TheGame.LevelData.GameState.TITSHOW == GameStatusFlags.GAMERUNS)
					{
						for(int Count=0; Count < TheGame.LevelData.GameState.mPlayers; Count++)
						{
							TheGame.LevelData.GameState.ScoreBoard.PostScore(TheGame.LevelData.GameState.Player[Count].ScoreRecord, false);
							TheGame.LevelData.GameState.ScoreBoard.UpdatePresence(TheGame.LevelData.GameState.Player[Count].ScoreRecord, WebGameFrame.WGFPresenceStates.Away, true);
						}
					}
					else
						TheGame.LevelData.GameState.ScoreBoard.UpdatePresence(TheGame.LevelData.GameState.CurrentPlayer().ScoreRecord, WebGameFrame.WGFPresenceStates.Offline, true);
				} 
				// The game state is saved whenever a game object exists, whatever the mode.
				TheGame.LevelData.GameState.Save();
			}
			
			Cursor.Current = Cursors.Default;
			bIsReady = false;
			base.OnClosing (e);
		}


		/// <summary>
		/// Fires once a second. While waiting, it only polls multiplayer events. During play it
		/// refreshes the help item, next-level item and score line whenever OnTimer returns true.
		/// </summary>
		private void GameTimer_Tick(object sender, System.EventArgs e)
		{
			
			if(TheGame.LevelData.GameState.TITSHOW == GameStatusFlags.GAMEWAITING)
			{
				TheGame.OnMPEvents();
				return;
			}
			if(TheGame.LevelData.GameState.TITSHOW != GameStatusFlags.GAMERUNS)
				return;

			if(TheGame.OnTimer())
			{
				SetHelpState();
				CheckNextLevel();
				GlobalDraw();
			}
		}

		protected void		ToggleFullScreen()
		{
		}

		/// <summary>
		/// Switches from the intro to play. The tile sizes are recalculated only when SetScreenSize
		/// reports a change.
		/// </summary>
		private void NowStart()
		{
			IntroScreen.Image = null;
			IntroScreen.Visible = false;
			IntroScreen.Hide();
			SetMenuStates();
			if(TheGame.RenderEngine.SetScreenSize(this, null, this.ClientRectangle.Width,this.ClientRectangle.Height,0))
				TheGame.RenderEngine.RecalcStonesSizes(true);

			TheGame.LevelData.GameState.TITSHOW = GameStatusFlags.GAMERUNS;			
			this.GameTimer.Interval = 1000;
			this.GameTimer.Enabled = true;
			ShowToolBars(false);
		}

		/// <summary>
		/// Returns false when it skipped the update. Hints are enabled only when the defaults allow
		/// them and the current player has more than zero helps left.
		/// </summary>
		public bool			SetHelpState()
		{
			if(IsFullscreen)
				return false;
			if(TheGame.LevelData.GameState.TITSHOW != GameStatusFlags.GAMERUNS)
				return false;
			bool	help = true;

			if(TheGame.LevelData.GameDefaults.AllowHelps == false)
				help = false;
			if(TheGame.LevelData.GameState.CurrentPlayer().helps <= 0)
				help = false;
			EnableHelp( help );
			
			return true;
		}

		public void			CheckNextLevel()
		{
			if(IsFullscreen)
				return;
			if(Menu == null)
				return;
			if(TheGame.LevelData.GameState.TITSHOW != GameStatusFlags.GAMERUNS || (TheGame.LevelData.GameState.CurrentMode == GameModis.NA_GAME))
				return;

			if(TheGame.LevelData.GameDefaults.AllowNextRound)
			{
				bool help = true;
				// Next Level is enabled once StonesLeft minus MinPiece is at most zero. With
				// MinPiece 4, 4 stones left enables it and 6 disables it. When AllowNextRound is
				// false, the item is left unchanged.
				if(TheGame.LevelData.GameState.StonesLeft - TheGame.LevelData.MinPiece > 0)
					help = false;
				EnableNextLevel(help);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if( disposing )
			{
                if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose (disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.newGameToolStripMenuItem = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.buttonShowScore = new System.Windows.Forms.MenuItem();
			this.showHiscoresToolStripMenuItem = new System.Windows.Forms.MenuItem();
			this.menuItem8 = new System.Windows.Forms.MenuItem();
			this.toggleSoundToolStripMenuItem = new System.Windows.Forms.MenuItem();
			this.allOptionsToolStripMenuItem = new System.Windows.Forms.MenuItem();
			this.menuItem9 = new System.Windows.Forms.MenuItem();
			this.nextLevelToolStripMenuItem = new System.Windows.Forms.MenuItem();
			this.endGameToolStripMenuItem = new System.Windows.Forms.MenuItem();
			this.menuItem12 = new System.Windows.Forms.MenuItem();
			this.aboutToolStripMenuItem = new System.Windows.Forms.MenuItem();
			this.continueLaterToolStripMenuItem = new System.Windows.Forms.MenuItem();
			this.IntroScreen = new System.Windows.Forms.PictureBox();
			this.GameTimer = new System.Windows.Forms.Timer();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.newGameToolStripMenuItem);
			this.mainMenu1.MenuItems.Add(this.menuItem2);
			// 
			// newGameToolStripMenuItem
			// 
			this.newGameToolStripMenuItem.Text = "New Game";
			this.newGameToolStripMenuItem.Click += new System.EventHandler(this.newGameToolStripMenuItem_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.MenuItems.Add(this.showHiscoresToolStripMenuItem);
			this.menuItem2.MenuItems.Add(this.menuItem8);
			this.menuItem2.MenuItems.Add(this.toggleSoundToolStripMenuItem);
			this.menuItem2.MenuItems.Add(this.allOptionsToolStripMenuItem);
			this.menuItem2.MenuItems.Add(this.menuItem9);
			this.menuItem2.MenuItems.Add(this.nextLevelToolStripMenuItem);
			this.menuItem2.MenuItems.Add(this.endGameToolStripMenuItem);
			this.menuItem2.MenuItems.Add(this.menuItem12);
			this.menuItem2.MenuItems.Add(this.aboutToolStripMenuItem);
			this.menuItem2.MenuItems.Add(this.continueLaterToolStripMenuItem);
			this.menuItem2.Text = "Game";
			// 
			// buttonShowScore
			// 
			this.buttonShowScore.Text = "Show Score";
			// 
			// showHiscoresToolStripMenuItem
			// 
			this.showHiscoresToolStripMenuItem.Text = "Show Hiscores...";
			this.showHiscoresToolStripMenuItem.Click += new System.EventHandler(this.showHiscoresToolStripMenuItem_Click);
			// 
			// menuItem8
			// 
			this.menuItem8.Text = "-";
			// 
			// toggleSoundToolStripMenuItem
			// 
			this.toggleSoundToolStripMenuItem.Text = "Sound";
			this.toggleSoundToolStripMenuItem.Click += new System.EventHandler(this.toggleSoundToolStripMenuItem_Click);
			// 
			// allOptionsToolStripMenuItem
			// 
			this.allOptionsToolStripMenuItem.Text = "Options...";
			this.allOptionsToolStripMenuItem.Click += new System.EventHandler(this.allOptionsToolStripMenuItem_Click);
			// 
			// menuItem9
			// 
			this.menuItem9.Text = "-";
			// 
			// nextLevelToolStripMenuItem
			// 
			this.nextLevelToolStripMenuItem.Text = "Next Level";
			this.nextLevelToolStripMenuItem.Click += new System.EventHandler(this.nextLevelToolStripMenuItem_Click);
			// 
			// endGameToolStripMenuItem
			// 
			this.endGameToolStripMenuItem.Text = "End Game";
			this.endGameToolStripMenuItem.Click += new System.EventHandler(this.endGameToolStripMenuItem_Click);
			// 
			// menuItem12
			// 
			this.menuItem12.Text = "-";
			// 
			// aboutToolStripMenuItem
			// 
			this.aboutToolStripMenuItem.Text = "About...";
			this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
			// 
			// continueLaterToolStripMenuItem
			// 
			this.continueLaterToolStripMenuItem.Text = "Continue later";
			this.continueLaterToolStripMenuItem.Click += new System.EventHandler(this.continueLaterToolStripMenuItem_Click);
			// 
			// IntroScreen
			// 
			this.IntroScreen.Anchor = (AnchorStyles)(AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			this.IntroScreen.BackColor = System.Drawing.Color.Black;
			this.IntroScreen.Location = new System.Drawing.Point(0, 0);
			this.IntroScreen.Name = "IntroScreen";
			this.IntroScreen.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			// 
			// GameTimer
			// 
			this.GameTimer.Tick += new System.EventHandler(this.GameTimer_Tick);
			// 
			// MainFrame
			// 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.BackColor = System.Drawing.Color.Black;
			this.Controls.Add(this.IntroScreen);
			this.KeyPreview = true;
			this.Location = new System.Drawing.Point(0, 0);
			this.Menu = this.mainMenu1;
			this.Name = "MainFrame";
			this.Text = "WelvaLio 3D.V5";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Deactivate += new System.EventHandler(this.MainFrame_DeActivate);
			this.Load += new System.EventHandler(this.MainFrame_Load);
            this.Activated += new System.EventHandler(this.MainFrame_Activate);
			this.ResumeLayout(false);
        }
        #endregion

		#region Various Functions

		/// <summary>
		/// During play, the first menu item shows the engine's score line in place of "New Game".
		/// </summary>
		public void				GlobalDraw()
		{
			if(TheGame.LevelData.GameState.TITSHOW == GameStatusFlags.GAMERUNS)
			{
				newGameToolStripMenuItem.Text = TheGame.RenderEngine.ScoreLine;
			}
			else
				newGameToolStripMenuItem.Text = "New Game";
		}
          
		public				MainFrame()
		{
			InitializeComponent();
			// The menu is detached at construction, so none is shown while loading; ShowToolBars
			// attaches it again.
			base.Menu = null;		
		}

		/// <summary>
		/// Attaches the main menu if detached and stretches the intro picture over the whole
		/// window.
		/// </summary>
		private void ShowToolBars( bool how)
		{
			if(Menu == null)
				 Menu = mainMenu1;
			IntroScreen.Bounds = new Rectangle(0,0, this.Width, this.Height);
		}
      
		/// <summary>
		/// Refreshes menu items from the current phase. The first item means "New Game" at the
		/// start screen and "Next Move" in every other phase. Outside GAMESTART it is disabled here
		/// until SetHelpState enables it.
		/// </summary>
		public void SetMenuStates()
		{
			if(IsFullscreen)
				return;
			if(TheGame.LevelData.GameState.TITSHOW == GameStatusFlags.GAMERUNS)
			{
				IntroScreen.Hide();
				if(TheGame.CmdBar == 0)
					ShowToolBars(false);
				else
					ShowToolBars(true);
			}
			if(TheGame.LevelData.GameDefaults.SoundOn)
				toggleSoundToolStripMenuItem.Checked = true;
			else
				toggleSoundToolStripMenuItem.Checked = false;


			if(TheGame.LevelData.GameState.TITSHOW == GameStatusFlags.GAMESTART)
			{
				newGameToolStripMenuItem.Enabled = true;
				newGameToolStripMenuItem.Text = "New Game";
				endGameToolStripMenuItem.Enabled = false;
				showHiscoresToolStripMenuItem.Enabled = true;
				nextLevelToolStripMenuItem.Enabled =  false;
			}
			else
			{
				newGameToolStripMenuItem.Text = "Next Move";
				newGameToolStripMenuItem.Enabled =  false;
				endGameToolStripMenuItem.Enabled = true;
				if(TheGame.LevelData.GameDefaults.ShowScore)
				{
					buttonShowScore.Enabled = true;
					buttonShowScore.Checked = true;
				}
				else
				{
					buttonShowScore.Enabled = false;
					buttonShowScore.Checked = false;
				}
			}
			return;
		}
		
		private void EnableHelp( bool bSetit)
		{
			// The help switch drives the first menu item, because that item becomes "Next Move"
			// during play.
			newGameToolStripMenuItem.Enabled = bSetit;
		}

		private void EnableNextLevel( bool bSetit)
		{
			nextLevelToolStripMenuItem.Enabled = bSetit;
		}
        
		/// <summary>
		/// At the start screen this opens the new-game dialog; in any other phase it asks for a
		/// hint, if hints are allowed.
		/// </summary>
		private void newGameToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			if(TheGame.LevelData.GameState.TITSHOW == GameStatusFlags.GAMESTART)
				ShowNewDialog();
			else
			{
				if(TheGame.LevelData.GameDefaults.AllowHelps == true)
					TheGame.ShowNextMove();
			}
		}

		/// <summary>
		/// Scales edge strips and text offsets: 2 for windows wider than 400 pixels, otherwise 1.
		/// The 4-pixel drag strips become 8 pixels on a 480-wide screen.
		/// </summary>
		protected int		DPIFactor
		{
			get
			{
				if(this.Width > 400)
					return 2;
				return 1;
			}
		}
		#endregion

		/// <summary>
		/// Empty, so the background is never erased; this keeps the game frame from being wiped
		/// between paints.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		# region Main Form events

		/// <summary>
		/// Losing focus pauses only a running game and stops the timer.
		/// </summary>
		private void MainFrame_DeActivate(object sender, System.EventArgs e)
		{
			if(!bIsReady)
				return;
			if(TheGame.LevelData.GameState.TITSHOW == GameStatusFlags.GAMERUNS)
			{
				TheGame.LevelData.GameState.TITSHOW = GameStatusFlags.GAMEPAUSED;
				GameTimer.Enabled = false;
			}
		}

		/// <summary>
		/// Only GAMEPAUSED is resumed, so a game that was waiting or at the start screen is left in
		/// its phase.
		/// </summary>
		private void MainFrame_Activate(object sender, System.EventArgs e)
		{
			if(!bIsReady)
				return;
			if(TheGame.LevelData.GameState.TITSHOW == GameStatusFlags.GAMEPAUSED)
			{
				TheGame.LevelData.GameState.TITSHOW = GameStatusFlags.GAMERUNS;
				GameTimer.Enabled = true;
			}
		}

	    protected override void OnResize(EventArgs e)
	    {
		    if( TheGame != null && TheGame.LevelData.GameState.TITSHOW == GameStatusFlags.GAMERUNS)
			    TheGame.RenderEngine.HandleResize(this);
            else
            {
                // Before InitForm finishes, the intro stops 25*DPIFactor pixels short of the
                // bottom, which leaves room for the loading text OnPaint draws there.
                if(bIsReady == false)
			        IntroScreen.Bounds = new Rectangle(0,0, this.Width, this.Height - 25 * DPIFactor);
                else
			        IntroScreen.Bounds = new Rectangle(0,0, this.Width, this.Height);
            }
	    }
		#endregion
	}
}
