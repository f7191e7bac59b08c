/*
 * Edits the game defaults. The Load handler copies each setting into check boxes, a skill combo
 * and a start-round box, and fills the tile-set combo with a built-in entry plus every tile-set
 * file in the settings folder. If the score board reports an address, Load then asks a web service
 * asynchronously for remote tile sets. The callback marshals back to the UI thread, which appends
 * new or newer sets with a marker in the name and turns the combo red. Saving writes the controls
 * back, returns Yes instead of OK when the tile set changed, and saves the defaults.
 */
using IxroRia;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Web.Services;
using System.Windows.Forms;
using System.Xml;
using WelvaLio.com.welvalio;

namespace WelvaLio
{
    public class PJOptionsDialog : PJBaseDialog
    {
        public TileSetEnum tEnum;
        public PJGameDefaults GameDefaults;
        /// <summary>
        /// Set by YesButton_Click together with DialogResult.Yes when a different or newer tile set
        /// was chosen.
        /// </summary>
        public bool tilesChanged;
        private JCScores ScoreBoard;
        /// <summary>
        /// Remote tile sets from the last successful service reply; null until AddRemoteSets has
        /// received one.
        /// </summary>
        private TileSetEnum[] mTsEnum;
        protected PJRenderEngine RenderEngine;
        protected ws PJws;
        /// <summary>
        /// Any status other than GAMESTART locks the help, round-jump, skill and start-round
        /// controls at load.
        /// </summary>
        private GameStatusFlags inGame;
        private IContainer components;
        private Panel groupBox1;
        private Panel groupBox2;
        private CheckBox checkHelp;
        private CheckBox checkLevelJump;
        private CheckBox checkAutoscale;
        private CheckBox checkSound;
        private CheckBox checkHisc;
        private CheckBox checkScore;
        private CheckBox checkMyPicBack;
        private CheckBox checkMyPicTiles;
        private ComboBox comboSkill;
        private Button setDefaults;
        private Label label1;
        private ComboBox comboTileSet;
        private TextBox startat;
        private Button SetGraphics;

        /// <summary>
        /// Leaves GameDefaults, RenderEngine, ScoreBoard and PJws null, but the Load handler reads
        /// them, so a dialog that will be shown needs the four-argument constructor.
        /// </summary>
        public PJOptionsDialog()
        {
            this.InitializeComponent();
        }

        private void OnGotFocus(object sender, EventArgs e)
        {
            this.inputPanel1.Enabled = true;
        }

        private void OnLostFocus(object sender, EventArgs e)
        {
            this.inputPanel1.Enabled = false;
        }

        /// <summary>
        /// The graphics button starts hidden and is shown, moved and wired to the engine's option
        /// dialog only when the render engine reports options.
        /// </summary>
        private void PlatformOnLoad()
        {
            if (this.RenderEngine.HasOptions)
            {
                this.SetGraphics.Location = new Point(8, 268);
                this.SetGraphics.Size = new Size(130, 24);
                this.SetGraphics.Text = "Graphic Options...";
                this.SetGraphics.Click += new EventHandler(this.SetGraphics_Click);
                this.SetGraphics.Visible = true;
            }
        }

        /// <summary>
        /// Landscape (wider than tall) moves the defaults button and the help and sound boxes to a
        /// right-hand column, and portrait restores the InitializeComponent positions, both
        /// multiplied by DPIFactor; at a factor of 2 in portrait the defaults button sits at 72,
        /// 504.
        /// </summary>
        private void PJOptions_Resize(object sender, EventArgs e)
        {
            if (base.Width > base.Height)
            {
                this.setDefaults.Location = new Point(242 * base.DPIFactor, 40 * base.DPIFactor);
                this.checkHelp.Location = new Point(209 * base.DPIFactor, 3 * base.DPIFactor);
                this.checkSound.Location = new Point(209 * base.DPIFactor, 29 * base.DPIFactor);
            }
            else
            {
                this.setDefaults.Location = new Point(36 * base.DPIFactor, 252 * base.DPIFactor);
                this.checkHelp.Location = new Point(8 * base.DPIFactor, 132 * base.DPIFactor);
                this.checkSound.Location = new Point(134 * base.DPIFactor, 132 * base.DPIFactor);
            }
        }

        public PJOptionsDialog(PJGameDefaults tGameDefaults, GameStatusFlags tInGame, PJRenderEngine pRE, JCScores tScores)
        {
            this.GameDefaults = tGameDefaults;
            this.inGame = tInGame;
            this.ScoreBoard = tScores;
            this.RenderEngine = pRE;
            this.InitializeComponent();
            this.PJws = new ws();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
        }

        /// <summary>
        /// Each remote set is matched by ID against the listed entries: no match means new, a match
        /// with a later LastUpdate per IsLaterThan means updated, and any other match is skipped.
        /// Added entries get a suffix on their name, and the last added entry whose ID equals the
        /// current default's becomes the selection.
        /// </summary>
        public void UpdateTileSetCombo(object sender, EventArgs e)
        {
            int index = 0;
            int selectIndex = -1;
            for (int i = 0; i < this.mTsEnum.Length; i++)
            {
                bool upToDate = false;
                bool updated = false;
                // The list already holds local files and entries added earlier in this loop, so a
                // remote set whose ID repeats one of those is not added as new.
                foreach (TileSetEnum listed in this.comboTileSet.Items)
                {
                    if (listed.ID == this.mTsEnum[i].ID)
                    {
                        if (JCh.IsLaterThan(this.mTsEnum[i].LastUpdate, listed.LastUpdate))
                        {
                            updated = true;
                        }
                        else
                        {
                            upToDate = true;
                        }
                        break;
                    }
                }
                if (!upToDate || updated)
                {
                    if (updated)
                    {
                        this.mTsEnum[i].Name = this.mTsEnum[i].Name + " (Updated!)";
                    }
                    else
                    {
                        this.mTsEnum[i].Name = this.mTsEnum[i].Name + " (NEW!)";
                    }
                    index = this.comboTileSet.Items.Add(this.mTsEnum[i]);
                    // The red background marks that at least one remote entry was added.
                    this.comboTileSet.BackColor = Color.Red;
                    if (this.GameDefaults.DEFLevelFile.ID == this.mTsEnum[i].ID)
                    {
                        selectIndex = index;
                    }
                }
            }
            // If no added entry matches the default's ID, the current selection is kept.
            if (selectIndex >= 0)
            {
                this.comboTileSet.SelectedIndex = selectIndex;
            }
        }

        /// <summary>
        /// Copies every control back into GameDefaults; the combo's selected item decides between
        /// OK and Yes.
        /// </summary>
        protected override void YesButton_Click(object sender, EventArgs e)
        {
            this.GameDefaults.AllowHelps = this.checkHelp.Checked;
            this.GameDefaults.AllowNextRound = this.checkLevelJump.Checked;
            this.GameDefaults.AutoScale = this.checkAutoscale.Checked;
            this.GameDefaults.Zwischenspiel = this.checkHisc.Checked;
            this.GameDefaults.SoundOn = this.checkSound.Checked;
            this.GameDefaults.MyPicBackground = this.checkMyPicBack.Checked;
            this.GameDefaults.MyPicTiles = this.checkMyPicTiles.Checked;
            this.GameDefaults.SkillLevel = this.comboSkill.SelectedIndex;
            this.GameDefaults.ShowScore = this.checkScore.Checked;
            this.GameDefaults.StartRound = JCh.CInt(this.startat.Text);
            // Clamps the start round, so entering 0 or a negative number saves round 1.
            if (this.GameDefaults.StartRound < 1)
            {
                this.GameDefaults.StartRound = 1;
            }
            // Snapshot taken before DEFLevelFile may be replaced, so the comparison below uses the
            // old values.
            TileSetEnum current = new TileSetEnum();
            current.ID = this.GameDefaults.DEFLevelFile.ID;
            current.Name = this.GameDefaults.DEFLevelFile.TileSetName;
            current.Path = "";
            current.LastUpdate = this.GameDefaults.DEFLevelFile.LastUpdate;
            base.DialogResult = DialogResult.OK;
            try
            {
                // A different ID, or the same ID with a later LastUpdate, replaces DEFLevelFile
                // with the selected entry's name, ID, path and date. With nothing selected, the
                // cast or ID access throws, the catch swallows it, and the result stays OK.
                if ((current.ID != ((TileSetEnum) this.comboTileSet.SelectedItem).ID) || JCh.IsLaterThan(((TileSetEnum) this.comboTileSet.SelectedItem).LastUpdate, current.LastUpdate))
                {
                    this.GameDefaults.DEFLevelFile = new TileSetNames();
                    this.GameDefaults.DEFLevelFile.TileSetName = ((TileSetEnum)this.comboTileSet.SelectedItem).Name;
                    this.GameDefaults.DEFLevelFile.ID = ((TileSetEnum)this.comboTileSet.SelectedItem).ID;
                    this.GameDefaults.DEFLevelFile.Path = ((TileSetEnum)this.comboTileSet.SelectedItem).Path;
                    this.GameDefaults.DEFLevelFile.LastUpdate = ((TileSetEnum)this.comboTileSet.SelectedItem).LastUpdate;
                    base.DialogResult = DialogResult.Yes;
                    this.tilesChanged = true;
                }
            }
            catch (Exception)
            {
            }
            // Skills are applied and the defaults saved on every Save click, whether or not the
            // tile set changed.
            this.GameDefaults.SetSkills();
            this.GameDefaults.Save();
        }

        private void PJOptions_Load(object sender, EventArgs e)
        {
            this.PlatformOnLoad();
            this.NoButtonText = "Cancel";
            this.YesButtonText = "Save";
            this.checkAutoscale.Checked = this.GameDefaults.AutoScale;
            this.checkSound.Checked = this.GameDefaults.SoundOn;
            this.checkHelp.Checked = this.GameDefaults.AllowHelps;
            this.checkLevelJump.Checked = this.GameDefaults.AllowNextRound;
            this.checkHisc.Checked = this.GameDefaults.Zwischenspiel;
            this.checkScore.Checked = this.GameDefaults.ShowScore;
            this.comboSkill.SelectedIndex = this.GameDefaults.SkillLevel;
            this.startat.Text = this.GameDefaults.StartRound.ToString();
            if (this.inGame != GameStatusFlags.GAMESTART)
            {
                this.checkHelp.Enabled = false;
                this.checkLevelJump.Enabled = false;
                this.comboSkill.Enabled = false;
                this.startat.Enabled = false;
            }
            this.checkMyPicBack.Checked = this.GameDefaults.MyPicBackground;
            this.checkMyPicTiles.Checked = this.GameDefaults.MyPicTiles;
            // Entry 0 is the built-in set with ID 0. Files without the ID prefix also get ID 0, so
            // a later file matching the default's ID takes the selection from this entry.
            TileSetEnum item = new TileSetEnum();
            item.ID = 0L;
            item.Name = "Default TileSet";
            this.comboTileSet.Items.Clear();
            int selectIndex = 0;
            int index = this.comboTileSet.Items.Add(item);
            DirectoryInfo settingsDir = new DirectoryInfo(this.GameDefaults.SettingsPath);
            // Each file is read inside its own try block, so a file that fails to open or parse,
            // or has an unexpected name, is skipped without stopping the scan.
            foreach (FileSystemInfo file in settingsDir.GetFileSystemInfos())
            {
                // The extension is upper-cased, so .tileset, .Tileset and .TILESET all match.
                if (file.Extension.ToUpper() == ".TILESET")
                {
                    try
                    {
                        XmlTextReader reader;
                        item = new TileSetEnum();
                        using (FileStream stream = new FileStream(file.FullName, FileMode.Open))
                        {
                            reader = new XmlTextReader(stream);
                            item.Name = JCh.XMLGetTagValueByName(reader, "Name");
                            reader.Close();
                        }
                        string prefix = "WelvaLio_";
                        // The ID comes from the characters between the 9-character prefix and the
                        // 8-character extension: a 19-character name yields Substring(9, 19 - 17),
                        // the 2 characters before the extension.
                        if (file.Name.Substring(0, prefix.Length) == prefix)
                        {
                            item.ID = JCh.CLng(file.Name.Substring(prefix.Length, file.Name.Length - (prefix.Length + ".Tileset".Length)));
                        }
                        else
                        {
                            item.ID = 0L;
                        }
                        item.Path = this.GameDefaults.SettingsPath + @"\" + file.Name;
                        // Local sets are dated by the file's last write time as a short date
                        // string, which UpdateTileSetCombo and YesButton_Click pass to
                        // IsLaterThan.
                        item.LastUpdate = file.LastWriteTime.ToShortDateString();
                        index = this.comboTileSet.Items.Add(item);
                        if (this.GameDefaults.DEFLevelFile.ID == item.ID)
                        {
                            selectIndex = index;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            this.comboTileSet.SelectedIndex = selectIndex;
            // Passes the proxy as the async state so AddRemoteSets can end the call; every Load,
            // including the one from the Defaults button, starts another query.
            if (this.ScoreBoard.HasIP())
            {
                try
                {
                    this.PJws.Url = "http://levels5.tilegame.example/ws.asmx";
                    this.PJws.BeginEnumTileSets(0L, (int)this.GameDefaults.DeviceType, new AsyncCallback(this.AddRemoteSets), this.PJws);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// The completion callback may run off the UI thread, so the combo is updated through
        /// Invoke; a failed call leaves mTsEnum and the combo unchanged.
        /// </summary>
        public void AddRemoteSets(IAsyncResult ar)
        {
            bool received = false;
            ws service = (ws)ar.AsyncState;
            try
            {
                this.mTsEnum = service.EndEnumTileSets(ar);
                received = true;
            }
            catch
            {
            }
            if (received)
            {
                try
                {
                    base.Invoke(new EventHandler(this.UpdateTileSetCombo));
                }
                catch (InvalidOperationException)
                {
                    // the dialog was closed before the list came
                }
            }
        }

        /// <summary>
        /// Resets GameDefaults in place and reruns the Load handler, which clears and refills every
        /// control and the tile-set combo from the reset values.
        /// </summary>
        private void setDefaults_Click(object sender, EventArgs e)
        {
            this.GameDefaults.SetDefaults();
            this.PJOptions_Load(sender, e);
        }

        private void SetGraphics_Click(object sender, EventArgs e)
        {
            this.RenderEngine.OptionDlg();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.groupBox1 = new Panel();
            this.checkMyPicTiles = new CheckBox();
            this.checkMyPicBack = new CheckBox();
            this.checkScore = new CheckBox();
            this.checkHisc = new CheckBox();
            this.checkSound = new CheckBox();
            this.checkAutoscale = new CheckBox();
            this.checkLevelJump = new CheckBox();
            this.checkHelp = new CheckBox();
            this.groupBox2 = new Panel();
            this.label1 = new Label();
            this.comboTileSet = new ComboBox();
            this.startat = new TextBox();
            this.comboSkill = new ComboBox();
            this.setDefaults = new Button();
            this.SetGraphics = new Button();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            base.SuspendLayout();
            this.groupBox1.Anchor = (AnchorStyles) ((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right);
            this.groupBox1.Controls.Add(this.checkMyPicTiles);
            this.groupBox1.Controls.Add(this.checkMyPicBack);
            this.groupBox1.Controls.Add(this.checkScore);
            this.groupBox1.Controls.Add(this.checkHisc);
            this.groupBox1.Controls.Add(this.checkSound);
            this.groupBox1.Controls.Add(this.checkAutoscale);
            this.groupBox1.Controls.Add(this.checkLevelJump);
            this.groupBox1.Controls.Add(this.checkHelp);
            this.groupBox1.Location = new Point(0, 90);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(240, 156);
            this.checkMyPicTiles.Location = new Point(8, 29);
            this.checkMyPicTiles.Name = "checkMyPicTiles";
            this.checkMyPicTiles.Size = new Size(199, 20);
            this.checkMyPicTiles.TabIndex = 2;
            this.checkMyPicTiles.Text = "My Pictures Tiles";
            this.checkMyPicBack.Location = new Point(8, 3);
            this.checkMyPicBack.Name = "checkMyPicBack";
            this.checkMyPicBack.Size = new Size(199, 20);
            this.checkMyPicBack.TabIndex = 3;
            this.checkMyPicBack.Text = "My Pictures Backgrounds";
            this.checkScore.Location = new Point(8, 55);
            this.checkScore.Name = "checkScore";
            this.checkScore.Size = new Size(100, 20);
            this.checkScore.TabIndex = 4;
            this.checkScore.Text = "Show Score";
            this.checkHisc.Location = new Point(8, 81);
            this.checkHisc.Name = "checkHisc";
            this.checkHisc.Size = new Size(206, 20);
            this.checkHisc.TabIndex = 5;
            this.checkHisc.Text = "Hiscore Between rounds";
            this.checkSound.Location = new Point(134, 132);
            this.checkSound.Name = "checkSound";
            this.checkSound.Size = new Size(100, 20);
            this.checkSound.TabIndex = 6;
            this.checkSound.Text = "Sound On";
            this.checkAutoscale.Location = new Point(134, 55);
            this.checkAutoscale.Name = "checkAutoscale";
            this.checkAutoscale.Size = new Size(100, 20);
            this.checkAutoscale.TabIndex = 7;
            this.checkAutoscale.Text = "Autoscale On";
            this.checkLevelJump.Location = new Point(8, 107);
            this.checkLevelJump.Name = "checkLevelJump";
            this.checkLevelJump.Size = new Size(220, 20);
            this.checkLevelJump.TabIndex = 8;
            this.checkLevelJump.Text = "Allow jump to next round";
            this.checkHelp.Location = new Point(8, 132);
            this.checkHelp.Name = "checkHelp";
            this.checkHelp.Size = new Size(100, 20);
            this.checkHelp.TabIndex = 9;
            this.checkHelp.Text = "Allow Help";
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Controls.Add(this.comboTileSet);
            this.groupBox2.Controls.Add(this.startat);
            this.groupBox2.Controls.Add(this.comboSkill);
            this.groupBox2.Location = new Point(0, 31);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new Size(240, 57);
            this.label1.Location = new Point(162, 3);
            this.label1.Name = "label1";
            this.label1.Size = new Size(45, 15);
            this.label1.Text = "Start at";
            this.comboTileSet.Location = new Point(8, 30);
            this.comboTileSet.Name = "comboTileSet";
            this.comboTileSet.Size = new Size(226, 22);
            this.comboTileSet.TabIndex = 12;
            this.startat.Location = new Point(209, 3);
            this.startat.Name = "startat";
            this.startat.Size = new Size(25, 21);
            this.startat.TabIndex = 14;
            this.startat.Text = "1";
            this.comboSkill.Items.Add("Novice");
            this.comboSkill.Items.Add("Advanced");
            this.comboSkill.Items.Add("Expert");
            this.comboSkill.Location = new Point(8, 3);
            this.comboSkill.Name = "comboSkill";
            this.comboSkill.Size = new Size(148, 22);
            this.comboSkill.TabIndex = 0;
            this.setDefaults.Location = new Point(36, 252);
            this.setDefaults.Name = "setDefaults";
            this.setDefaults.Size = new Size(72, 22);
            this.setDefaults.TabIndex = 2;
            this.setDefaults.Text = "Defaults";
            this.setDefaults.Click += new EventHandler(this.setDefaults_Click);
            this.SetGraphics.Location = new Point(114, 252);
            this.SetGraphics.Name = "SetGraphics";
            this.SetGraphics.Size = new Size(93, 22);
            this.SetGraphics.TabIndex = 3;
            this.SetGraphics.Text = "Graphics";
            this.SetGraphics.Visible = false;
            base.AutoScaleDimensions = new SizeF(96f, 96f);
            base.AutoScaleMode = AutoScaleMode.Dpi;
            base.ClientSize = new Size(240, 320);
            base.Controls.Add(this.SetGraphics);
            base.Controls.Add(this.setDefaults);
            base.Controls.Add(this.groupBox2);
            base.Controls.Add(this.groupBox1);
            base.Location = new Point(0, 0);
            base.Name = "PJOptionsDialog";
            base.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            base.Resize += new EventHandler(this.PJOptions_Resize);
            base.Load += new EventHandler(this.PJOptions_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            base.ResumeLayout(false);
        }
    }
}
