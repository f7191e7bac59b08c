/*
 * Shows an about screen with rules, credit and version text, and also serves as the entry point
 * for an online update check. The constructor that takes a game stores the game and its render
 * engine. The Load handler then fills the labels from the assembly version and game defaults,
 * relabels the base dialog's two buttons and plays a sound. The second button, labelled Updates,
 * runs a chain of modal dialogs: optional device registration, a web service query, and then
 * either reuse of a local file, a download, or a message that nothing is available.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace WelvaLio
{
    public class PJAboutDialog : PJBaseDialog
    {
        private IContainer components;
        private Label label1;
        private Label label2;
        private Label label3;
        private Label label4;
        private Label label5;
        /// <summary>
        /// Caller-supplied message; at load, a non-empty value replaces the rules text in label1,
        /// and it must not be null because Load reads its Length.
        /// </summary>
        private string addMsgText = "";
        private PJRenderEngine RenderEngine;
        private PJGame mGame;
        /// <summary>
        /// Set to true just before this dialog closes itself after starting an installer or
        /// finishing an installable download; callers can read it after ShowDialog returns.
        /// </summary>
        public bool closeApp;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            base.SuspendLayout();
            this.label1.Location = new System.Drawing.Point(14, 43);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(208, 90);
            this.label1.Text = "Remove matching tiles off the playfield. You can only remove tiles that can be moved to the same direction or if you can draw a zigzag line between them.";
            this.label1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.label2.Location = new System.Drawing.Point(14, 228);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(208, 18);
            this.label2.Text = "WelvaLio";
            this.label2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.label3.Location = new System.Drawing.Point(14, 201);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(208, 27);
            this.label3.Text = "(C) 1992/2005 - ZenneBex.";
            this.label3.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.label4.Location = new System.Drawing.Point(14, 163);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(208, 16);
            this.label4.Text = "www.tilegame.example";
            this.label4.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.label5.Location = new System.Drawing.Point(14, 143);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(208, 12);
            this.label5.Text = "For more information visit";
            this.label5.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            base.AutoScaleDimensions = new System.Drawing.SizeF(96f, 96f);
            base.AutoScaleMode = AutoScaleMode.Dpi;
            base.ClientSize = new System.Drawing.Size(240, 320);
            base.Controls.Add(this.label1);
            base.Controls.Add(this.label5);
            base.Controls.Add(this.label2);
            base.Controls.Add(this.label4);
            base.Controls.Add(this.label3);
            base.Location = new System.Drawing.Point(0, 0);
            base.Name = "PJAboutDialog";
            base.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            base.Resize += new EventHandler(this.PJAboutDialog_Resize);
            base.Load += new EventHandler(this.PJAboutDialog_Load);
            base.ResumeLayout(false);
        }

        /// <summary>
        /// Leaves mGame and RenderEngine null, but the Load handler dereferences both, so a form
        /// that will be shown needs the two-argument constructor.
        /// </summary>
        public PJAboutDialog()
        {
            this.InitializeComponent();
        }

        private void PlatformOnLoad()
        {
            this.Text = "About WelvaLio...";
            base.MinimizeBox = false;
        }

        public PJAboutDialog(PJGame pGame, string MsgText)
        {
            this.mGame = pGame;
            this.RenderEngine = this.mGame.RenderEngine;
            this.InitializeComponent();
            this.addMsgText = MsgText;
        }

        private void PJAboutDialog_Load(object sender, EventArgs e)
        {
            this.label5.TextAlign = ContentAlignment.TopCenter;
            Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            this.label5.Text = "WelvaLio " + string.Format("{0}.{1}.{2}", version.Major, version.Minor, version.Build);
            this.PlatformOnLoad();
            this.YesButtonText = "Ok";
            // The base dialog's No button becomes the Updates button, which the NoButton_Click
            // override below handles.
            this.NoButtonText = "Updates";
            if (this.mGame.LevelData.GameDefaults.KidsMode)
            {
                this.label2.Text = this.label2.Text + " (Kids Edition)";
            }
            if (this.addMsgText.Length > 0)
            {
                this.label1.Text = this.addMsgText;
            }
            this.RenderEngine.PlaySound(SoundIDs.ABOUT, 0, 0, 0);
        }

        private void PJAboutDialog_Resize(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Registration is a precondition for the check: an unregistered device is offered
        /// registration first, and the query runs only if IsRegistered is true afterwards, so
        /// declining or a failed registration ends the click with no query.
        /// </summary>
        protected override void NoButton_Click(object sender, EventArgs e)
        {
            if (!this.mGame.LevelData.GameState.ScoreBoard.IsRegistered)
            {
                PJBaseDialog dialog = new PJBaseDialog("To check for updates your device has to be registerd with tilegame.example. We do not collect any personal information. We only register this device with a unique idenftifier (GUID). Do you want to register now?");
                dialog.Text = "Register first...";
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    Cursor.Current = Cursors.WaitCursor;
                    // The returned message is shown whether or not registration succeeded, but the
                    // game state is saved only when the score board now reports itself registered.
                    string registerMessage = this.mGame.LevelData.GameState.ScoreBoard.RegisterPlayer(this.mGame.LevelData.GameState.CurrentPlayer().ScoreRecord);
                    if (this.mGame.LevelData.GameState.ScoreBoard.IsRegistered)
                    {
                        this.mGame.LevelData.GameState.Save();
                    }
                    Cursor.Current = Cursors.Default;
                    // The consent dialog is released here and the variable reused for the result
                    // dialog, which the Dispose after this block then releases.
                    dialog.Dispose();
                    dialog = new PJBaseDialog(registerMessage);
                    dialog.NoButtonHide();
                    dialog.YesButtonText = "Ok";
                    dialog.Text = "Score Registration...";
                    dialog.ShowDialog();
                }
                dialog.Dispose();
            }
            if (this.mGame.LevelData.GameState.ScoreBoard.IsRegistered)
            {
                PJBaseDialog updateDialog;
                Cursor.Current = Cursors.WaitCursor;
                Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                WelvaLio.com.welvalio.UpdateInfo updateInfo = null;
                string updateServer = "http://updates.tilegame.example";
                string checkError = null;
                try
                {
                    using (com.welvalio.ws ws = new com.welvalio.ws())
                    {
                        ws.Url = updateServer + "/ws.asmx";
                        // Sends the game and platform identifiers, two fixed type strings and the
                        // major, minor and build numbers; the using block disposes the proxy even
                        // when the call throws.
                        updateInfo = ws.GetUpdateInfo(this.mGame.LevelData.GameState.ScoreBoard.GameGUID, "NET11", "CAB", this.mGame.LevelData.GameState.ScoreBoard.PlatformGUID, version.Major, version.Minor, version.Build);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure is kept as text, and because updateInfo stays null, the
                    // no-updates branch below shows it.
                    checkError = "The update check failed: " + ex.Message;
                }
                Cursor.Current = Cursors.Default;
                if ((updateInfo != null) && updateInfo.IsAvailable)
                {
                    bool askFirst = true;
                    bool canInstall = false;
                    // Only an MSI action counts as installable; other action types are downloaded
                    // but do not close the application.
                    if (updateInfo.ActionType == "MSI")
                    {
                        canInstall = true;
                    }
                    string localFile = null;
                    // A local path is built only from a bare file name: for sub\x.cab, GetFileName
                    // gives x.cab, so the test fails and localFile stays null, as it also does for
                    // an empty name or the parent-folder name.
                    if (!string.IsNullOrEmpty(updateInfo.FileName) && (updateInfo.FileName != "..") && (System.IO.Path.GetFileName(updateInfo.FileName) == updateInfo.FileName))
                    {
                        localFile = this.mGame.LevelData.GameDefaults.SettingsPath + @"\" + updateInfo.FileName;
                    }
                    if ((localFile != null) && System.IO.File.Exists(localFile))
                    {
                        updateDialog = new PJBaseDialog("There is a file with the same name already on your PC. Do you want to install it instead of trying to download a new copy again? The one on the web might be newer");
                        updateDialog.Text = "Use existing?";
                        if (updateDialog.ShowDialog() == DialogResult.OK)
                        {
                            updateDialog.Dispose();
                            // Reusing the existing file ends the handler at once, with closeApp
                            // set and no download.
                            IxroRia.JCh.StartInstaller(localFile);
                            this.closeApp = true;
                            this.Close();
                            return;
                        }
                        updateDialog.Dispose();
                        // Declining reuse skips the second question and goes straight to
                        // downloading a fresh copy.
                        askFirst = false;
                    }
                    if (askFirst)
                    {
                        // The placeholders are in reverse order to the arguments: {1} is the new
                        // version and {0} the publish date.
                        string msgText = string.Format("There is a new update available: new Version ({1}) published at {0}.", updateInfo.LastUpdated.ToString(), updateInfo.newVersion);
                        if (canInstall)
                        {
                            msgText = msgText + "Do you want to download and install it now?";
                        }
                        else
                        {
                            msgText = msgText + "Do you want to download it now?";
                        }
                        updateDialog = new PJBaseDialog(msgText);
                        updateDialog.Text = "Update now?";
                        if (updateDialog.ShowDialog() == DialogResult.OK)
                        {
                            askFirst = false;
                        }
                        updateDialog.Dispose();
                    }
                    if (!askFirst)
                    {
                        Application.DoEvents();
                        updateDialog = new PJBaseDialog("Downloading, please wait...");
                        updateDialog.YesButtonHide();
                        updateDialog.NoButtonText = "Cancel";
                        IxroRia.WebGameFrame.WGFUpdateInfo found = new IxroRia.WebGameFrame.WGFUpdateInfo();
                        found.Url = updateInfo.Url;
                        // localFile is null here when the server's file name was rejected above.
                        found.FileName = localFile;
                        updateDialog.GFcanInstall = canInstall;
                        // The download begins before the modal dialog is shown; with Yes hidden,
                        // Cancel is its only button.
                        updateDialog.StartDownload(found);
                        updateDialog.ShowDialog();
                        // Once the download dialog returns, an installable update sets closeApp
                        // and closes this dialog, while a non-MSI download leaves it open.
                        if (canInstall)
                        {
                            this.closeApp = true;
                            this.Close();
                        }
                    }
                }
                else
                {
                    // Shows the caught error text if the query threw; otherwise shows the standard
                    // message, which also covers a reply whose IsAvailable is false.
                    updateDialog = new PJBaseDialog(checkError ?? "No Updates currently available. Please check again later.");
                    updateDialog.YesButtonText = "Ok";
                    updateDialog.NoButtonHide();
                    updateDialog.Text = "Update Check...";
                    updateDialog.ShowDialog();
                    updateDialog.Dispose();
                }
            }
        }
    }
}
