/*
 * Lists multiplayer sessions and lets the player host one or join one. Load starts a broadcast
 * scan whose callback, OnPlaSesAdd, may arrive on lobby threads and is passed to ListChange
 * through BeginInvoke. Hosting stops the scan and starts a server with the same callback, so the
 * list then shows joined players, and a one-second timer multicasts the session. Yes closes a
 * hosted session with DialogResult.Yes, or joins the selected session and closes with OK. OnClosed
 * shuts MPData down for any other result, so a hosted or joined connection is kept for the caller.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using IxroRia;

namespace WelvaLio
{
	/// <summary>
	/// Challenge lobby: lists the sessions found on the LAN and in the web lobby,
	/// hosts a session or joins the chosen one.
	/// </summary>
	public class PJMPDialog : PJBaseDialog
	{
		protected string PlayerName;
		protected JCMultiPlayer MPData;
		protected bool isHosting = false;
		private ListBox listSessions;
		private Label labelSessions;
		private Button buttonHost;
		private Timer SendTimer;

		public PJMPDialog(string playerName, JCMultiPlayer mpData) : base()
		{
			this.PlayerName = playerName;
			this.MPData = mpData;
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.labelSessions = new Label();
			this.listSessions = new ListBox();
			this.buttonHost = new Button();
			this.SendTimer = new Timer();
			this.SuspendLayout();
			// 
			// labelSessions
			// 
			this.labelSessions.Anchor = (AnchorStyles)(AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			this.labelSessions.Location = new Point(8, 38);
			this.labelSessions.Size = new Size(224, 18);
			this.labelSessions.Text = "Sessions found:";
			// 
			// listSessions
			// 
			this.listSessions.Anchor = (AnchorStyles)(AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			this.listSessions.Location = new Point(8, 58);
			this.listSessions.Size = new Size(224, 196);
			// 
			// buttonHost
			// 
			this.buttonHost.Anchor = (AnchorStyles)(AnchorStyles.Bottom | AnchorStyles.Left);
			this.buttonHost.Location = new Point(8, 262);
			this.buttonHost.Size = new Size(110, 24);
			this.buttonHost.Text = "Host a Session";
			this.buttonHost.Click += new EventHandler(this.buttonHost_Click);
			// 
			// SendTimer
			// 
			this.SendTimer.Interval = 1000;
			this.SendTimer.Tick += new EventHandler(this.SendTimer_Tick);
			// 
			// PJMPDialog
			// 
			this.Controls.Add(this.labelSessions);
			this.Controls.Add(this.listSessions);
			this.Controls.Add(this.buttonHost);
			this.Text = "Challenge";
			this.Load += new EventHandler(this.PJMPDialog_Load);
			this.ResumeLayout(false);
		}

		private void PJMPDialog_Load(object sender, EventArgs e)
		{
			this.YesButtonText = "Join";
			this.NoButtonText = "Cancel";
			Cursor.Current = Cursors.WaitCursor;
			try
			{
				MPData.Lobby.ScanForBroadcast(new delegateOnPlaSesAdd(OnPlaSesAdd), true);
			}
			catch (Exception ex)
			{
				labelSessions.Text = ex.Message;
			}
			Cursor.Current = Cursors.Default;
		}

		/// <summary>
		/// Called from the lobby's threads: hands the change to the dialog's thread
		/// </summary>
		public void OnPlaSesAdd(ListCommands Command, MPSession Session)
		{
			try
			{
				// BeginInvoke does not wait, so the lobby thread is never held up by the UI; it
				// throws once the form's handle is gone.
				this.BeginInvoke(new delegateOnPlaSesAdd(ListChange), new object[] { Command, Session });
			}
			catch
			{
				// the dialog is closed already
			}
		}

		private void ListChange(ListCommands Command, MPSession Session)
		{
			if (Command == ListCommands.Add)
				listSessions.Items.Add(Session);
			else if (Command == ListCommands.Delete)
				listSessions.Items.Remove(Session);
		}

		private void buttonHost_Click(object sender, EventArgs e)
		{
			MPData.Lobby.StopListen();
			listSessions.Items.Clear();
			if (MPData.StartServer(new delegateOnPlaSesAdd(OnPlaSesAdd)))
			{
				isHosting = true;
				buttonHost.Enabled = false;
				labelSessions.Text = "Players joined:";
				YesButtonText = "Start";
				// The first announcement is sent right away rather than after the first one-second
				// tick.
				SendTimer_Tick(null, null);
				SendTimer.Enabled = true;
			}
			else
			{
				MPData.ShutDown();
				labelSessions.Text = "Sorry, the session could not be hosted";
			}
		}

		private void SendTimer_Tick(object sender, EventArgs e)
		{
			MPData.Lobby.SendMultiCast(GFConsts.DEV_DESKTOPPC, PlayerName, (byte)MPGameTypes.AllAtOnce, false);
		}

		protected override void YesButton_Click(object sender, EventArgs e)
		{
			if (isHosting)
			{
				DialogResult = DialogResult.Yes;
				Close();
				return;
			}
			MPSession Session = (MPSession)listSessions.SelectedItem;
			if (Session == null)
				return;

			Cursor.Current = Cursors.WaitCursor;
			string sRet = MPData.Connect(Session, PlayerName);
			Cursor.Current = Cursors.Default;
			// An empty string means the connection succeeded; any other text is an error message
			// and is shown to the player.
			if (sRet.Length == 0)
			{
				DialogResult = DialogResult.OK;
				Close();
				return;
			}

			PJBaseDialog dlg = new PJBaseDialog(sRet);
			dlg.NoButtonHide();
			dlg.ShowDialog();
			dlg.Dispose();

			// Connect stopped the scan: look again
			listSessions.Items.Clear();
			// The Load handler is reused to restart the broadcast scan after a failed join.
			PJMPDialog_Load(null, null);
		}

		protected override void NoButton_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			Close();
		}

		protected override void OnClosed(EventArgs e)
		{
			SendTimer.Enabled = false;
			MPData.Lobby.StopListen();
			// Yes (hosting) and OK (joined) keep the connection open for the game that follows.
			if (DialogResult != DialogResult.OK && DialogResult != DialogResult.Yes)
				MPData.ShutDown();
			base.OnClosed(e);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				SendTimer.Dispose();
			base.Dispose(disposing);
		}
	}
}
