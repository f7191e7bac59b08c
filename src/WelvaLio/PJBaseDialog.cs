/*
 * A yes/no dialog for Windows CE built on JCUpdateDialog. A two-item menu sets the dialog result
 * and closes the form, and a black header strip shows a banner image chosen by form width when the
 * form loads. The constructor that takes a question stores it, and on load the question is shown
 * in a bold label only if it is non-empty. Callers can relabel, enable or blank the menu items
 * through the public members, and TopMargin gives the header height for laying out content below
 * it.
 */
using System;
using System.Reflection;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using IxroRia;


namespace WelvaLio
{
	/// <summary>
	/// Summary description for msgbox.
	/// </summary>
	public class PJBaseDialog : JCUpdateDialog
	{
        private System.ComponentModel.IContainer components; 
        private MainMenu mainMenu1;
        private MenuItem YesButton;
        private MenuItem NoButton;
        private PictureBox pictureBoxHeader;
        public Microsoft.WindowsCE.Forms.InputPanel inputPanel1;

        public PJBaseDialog()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        private void PJBaseDialog_Resize(object sender, System.EventArgs e)
        {
       }

        //------------------------ platform specific handling -------------------------
        private void PlatformOnLoad()
        {
            // An empty question leaves the label untouched; a non-empty one is shown in bold
            // 11-point Tahoma.
            if (Question.Length > 0)
            {
                GFQuestionLabel.Font = new Font("Tahoma", 11F, FontStyle.Bold);
				GFQuestionLabel.Visible = true;
                GFQuestionLabel.Text = Question;
            }
        }

        /// <summary>
        /// Blanking the text as well as disabling the item leaves an empty soft-key slot rather
        /// than a greyed-out label.
        /// </summary>
        public void NoButtonHide()
        {
            NoButton.Enabled = false;
            NoButton.Text = "";
        }

        public void YesButtonHide()
        {
            YesButton.Enabled = false;
            YesButton.Text = "";
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu1 = new MainMenu();
            this.YesButton = new MenuItem();
            this.NoButton = new MenuItem();
            this.pictureBoxHeader = new PictureBox();
            this.inputPanel1 = new Microsoft.WindowsCE.Forms.InputPanel();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.YesButton);
            this.mainMenu1.MenuItems.Add(this.NoButton);
            // 
            // YesButton
            // 
            this.YesButton.Text = "Yes";
            this.YesButton.Click += new System.EventHandler(this.YesButton_Click);
            // 
            // NoButton
            // 
            this.NoButton.Text = "No";
            this.NoButton.Click += new System.EventHandler(this.NoButton_Click);
            // 
            // pictureBoxHeader
            // 
            this.pictureBoxHeader.Anchor = (AnchorStyles)(AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
            this.pictureBoxHeader.BackColor = Color.Black;
            this.pictureBoxHeader.Location = new Point(0, 0);
            this.pictureBoxHeader.Name = "pictureBoxHeader";
            this.pictureBoxHeader.Size = new Size(240, 32);
            // 
            // PJBaseDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 294);
            this.Controls.Add(this.pictureBoxHeader);
            this.Location = new System.Drawing.Point(0, 0);
            this.Menu = this.mainMenu1;
            this.Name = "PJBaseDialog";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Resize += new System.EventHandler(this.PJBaseDialog_Resize);
            this.Load += new System.EventHandler(this.PJBaseDialog_Load);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Question is set before InitializeComponent and is read only later, by PlatformOnLoad
        /// during Load.
        /// </summary>
        public PJBaseDialog(string pQuestion)
        {
            Question = pQuestion;

            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        /// <summary>
        /// Header strip height, designed as 32 pixels at 96 DPI, so content can start below the
        /// banner.
        /// </summary>
        public int TopMargin
        {
            get
            {
                return this.pictureBoxHeader.Height;
            }
        }
        //------------------------ platform specific handling -------------------------

		private void PJBaseDialog_Load(object sender, System.EventArgs e)
		{
			PlatformOnLoad();
            //
            // Load the picture and draw it.
            //
            GFprogressBar.Visible = false;
            GFprogressBar.Parent = this;

            Assembly _assembly = GetType().Assembly;
            Stream strm = null;
            // A form wider than 400 pixels, such as a maximized one on a 480-wide screen, gets the
            // wide banner, while a 240-wide form gets the standard one. Resources are found by
            // their full manifest name, so renaming the namespace or the folder changes the names
            // that must be looked up.
            if (this.Width > 400)
                strm = _assembly.GetManifestResourceStream("WelvaLio.Pictures.msgboxbannerH.jpg");
            else
                strm = _assembly.GetManifestResourceStream("WelvaLio.Pictures.msgboxbanner.jpg");
            Bitmap bmp = new Bitmap(strm);
            pictureBoxHeader.Image = bmp;
        }

        public void AllButtonsHide(bool bHow)
        {
            NoButtonHide();
            YesButtonHide();
        }

        public bool YesButtonEnable
        {
            set { YesButton.Enabled = value; }
        }

        public string YesButtonText
        {
            get { return YesButton.Text; }
            set { YesButton.Text = value; }
        }

        public string NoButtonText
        {
            get { return NoButton.Text; }
            set { NoButton.Text = value; }
        }

 
        virtual protected void YesButton_Click(object sender, EventArgs e)
        {
            // The Yes item returns OK, not Yes, so callers test for DialogResult.OK. Both handlers
            // are virtual so that subclasses can replace them.
            DialogResult = DialogResult.OK;
            Close();
        }
        virtual protected void NoButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.No;
            Close();
        }
 	}
}
