/*
 * Shows the high-score list, either the local list or the web list, in a dialog. On load it posts
 * the current player's score record to the scoreboard, sets the two button captions and plays a
 * sound if a render engine was given. The No button switches between local and web views and
 * repaints. OnPaint has the scoreboard draw the chosen list, with a name width that depends on the
 * dialog's shape.
 */
using System.Windows.Forms;

namespace WelvaLio
{
	/// <summary>
	/// Dialog showing the local or web high scores.
	/// </summary>
	public class PJHiscDlg : PJBaseDialog
	{
		protected IxroRia.DeviceTypes mDeviceType;
		protected int ShowFlag;
		protected PJRenderEngine RenderEngine;
		protected PJGameState GameState;
		/// <summary>
		/// Starts true so the local list is drawn first, which matches the "Web Scores" caption set
		/// on load.
		/// </summary>
		protected bool ShowOffline = true;
		public PJHiscDlg(IxroRia.DeviceTypes DeviceType, 
			PJRenderEngine pRE, PJGameState pGS, int iShowFlag) : base() 
		{
			this.mDeviceType = DeviceType;
			this.ShowFlag = iShowFlag;
			this.GameState = pGS;
			this.RenderEngine = pRE;
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.PJHiscDlg_Load);
		}

		private void PJHiscDlg_Load(object sender, System.EventArgs e)
		{
			// Posts the score before anything is painted, so the current player's record can
			// appear in the first drawn list.
			GameState.ScoreBoard.PostScore(GameState.CurrentPlayer().ScoreRecord, true);
			this.NoButtonText = "Web Scores";
			this.YesButtonText = "Ok";
			// The render engine may be null, and then the dialog opens silently.
			if (RenderEngine != null)
				RenderEngine.PlaySound(SoundIDs.HISCORE, 0, 0, 0);
		}
		protected override void NoButton_Click(object sender, System.EventArgs e)
		{
			// Flips the view and sets the caption to name the other list, which is the one a
			// second press would show.
			if (ShowOffline)
			{
				ShowOffline = false;
				NoButtonText = "Local Scores";
			}
			else
			{
				ShowOffline = true;
				NoButtonText = "Web Scores";
			}
			// Forces OnPaint so the newly chosen list is drawn right away.
			this.Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			int iNameSize = 20;
			// A landscape or wide dialog gets wider name columns: 480x320 gives 40, while 240x320
			// stays at 20.
			if (this.Width > this.Height || this.Width > 400)
				iNameSize = 40;

			GameState.ScoreBoard.DrawHighscores(mDeviceType, GameState.CurrentPlayer().ScoreRecord, this, 
				this.TopMargin, ShowOffline, iNameSize, DPIFactor);
			base.OnPaint (e);
		}
	}
}
