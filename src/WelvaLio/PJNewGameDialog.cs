/*
 * Asks for the player's name and the game mode, starting from the current player's name and the
 * default mode. The results are read from PlayerName, NewGameMode and GoForIt after the dialog
 * closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WelvaLio
{
	/// <summary>
	/// Asks for the player's name and the mode (solitaire, tournament, challenge) of a new game.
	/// </summary>
	public class PJNewGameDialog : PJBaseDialog
	{
		public bool GoForIt;
		public string PlayerName;
		public GameModis NewGameMode;
		private Label labelName;
		private TextBox textName;
		private ComboBox comboMode;

		public PJNewGameDialog(PJGameDefaults GameDefaults, PJGameState GameState) : base()
		{
			PlayerName = GameState.CurrentPlayer().ScoreRecord.PlayerName;
			NewGameMode = GameDefaults.GameMode;
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.labelName = new Label();
			this.textName = new TextBox();
			this.comboMode = new ComboBox();
			this.SuspendLayout();
			this.labelName.Location = new Point(8, 40);
			this.labelName.Size = new Size(220, 20);
			this.labelName.Text = "Player Name:";
			this.textName.Location = new Point(8, 62);
			this.textName.Size = new Size(220, 22);
			this.textName.TabIndex = 0;
			this.textName.Text = PlayerName;
			this.comboMode.DropDownStyle = ComboBoxStyle.DropDownList;
			this.comboMode.Items.Add("Solitaire");
			this.comboMode.Items.Add("Tournament");
			this.comboMode.Items.Add("Challenge");
			this.comboMode.Location = new Point(8, 96);
			this.comboMode.Size = new Size(220, 22);
			this.comboMode.TabIndex = 1;
			this.comboMode.SelectedIndex = (int)NewGameMode;
			this.Controls.Add(this.labelName);
			this.Controls.Add(this.textName);
			this.Controls.Add(this.comboMode);
			this.Name = "PJNewGameDialog";
			this.Text = "New Game";
			this.Load += new EventHandler(this.PJNewGameDialog_Load);
			this.ResumeLayout(false);
		}

		private void PJNewGameDialog_Load(object sender, EventArgs e)
		{
			this.YesButtonText = "Start";
			this.NoButtonText = "Cancel";
		}

		protected override void YesButton_Click(object sender, EventArgs e)
		{
			PlayerName = textName.Text;
			// The combo's index is cast to GameModis, so the item order Solitaire, Tournament,
			// Challenge must match the enum's values.
			NewGameMode = (GameModis)comboMode.SelectedIndex;
			GoForIt = true;
			base.YesButton_Click(sender, e);
		}
	}
}
