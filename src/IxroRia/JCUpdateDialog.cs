/*
 * Checks a web service for a newer build of the running assembly, downloads the offered file with
 * a progress bar and can launch its installer. GFCheckForUpdate fills mUI, rebuilds its download
 * Url and local FileName, and sets GFcanInstall for MSI packages; StartDownload hands such an info
 * object to the form before it is shown. On Load the form starts an asynchronous HTTP request.
 * ResponseReceived and the chained OnDataRead callbacks run off the UI thread, share m_resp, m_fs,
 * dataBuffer and pbVal, and reach the controls only through Invoke. When a read returns no bytes,
 * AllDone runs on the UI thread, starts the installer if allowed and closes the form.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Reflection;

namespace IxroRia
{
	public class JCUpdateDialog : System.Windows.Forms.Form
	{
        private System.ComponentModel.IContainer components;
        public ProgressBar GFprogressBar;
        public Label GFQuestionLabel;
        public bool GFcanInstall;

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
            this.GFprogressBar = new System.Windows.Forms.ProgressBar();
            this.GFQuestionLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // GFprogressBar
            // 
            this.GFprogressBar.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
            this.GFprogressBar.Location = new System.Drawing.Point(5, 270);
            this.GFprogressBar.Name = "GFprogressBar";
            this.GFprogressBar.Size = new System.Drawing.Size(230, 10);
            this.GFprogressBar.Visible = false;
            // 
            // GFQuestionLabel
            // 
            this.GFQuestionLabel.Location = new System.Drawing.Point(10, 35);
            this.GFQuestionLabel.Name = "GFQuestionLabel";
            this.GFQuestionLabel.Size = new System.Drawing.Size(220, 240);
            this.GFQuestionLabel.Visible = false;
            // 
            // JCUpdateDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 320);
            this.Controls.Add(this.GFQuestionLabel);
            this.Controls.Add(this.GFprogressBar);
            this.Location = new System.Drawing.Point(0, 0);
            this.Name = "JCUpdateDialog";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.JCUpdateDialog_Load);
            this.Resize += new System.EventHandler(this.JCUpdateDialog_Resize);
            this.ResumeLayout(false);
        }
        #endregion


        public string Question="";

		//other class specific globals
        private IxroRia.WebGameFrame.WGFUpdateInfo mUI;

        public JCUpdateDialog()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        //------------------------ platform specific handling -------------------------

        private void JCUpdateDialog_Resize(object sender, EventArgs e)
        {
            if (GFQuestionLabel.Visible)
            {
                // DPIFactor doubles every margin on forms wider than 400 pixels; at 480x640 the
                // label gets the bounds (30, 90, 420, 470).
                GFQuestionLabel.Bounds = new Rectangle(15 * DPIFactor, 45 * DPIFactor,
                                                               this.Width - 30 * DPIFactor, this.Height - 85 * DPIFactor);
            }
            if (GFprogressBar.Visible)
            {
                GFprogressBar.Bounds = new Rectangle(5 * DPIFactor, this.Height - 50 * DPIFactor,
                                                                this.Width - 10 * DPIFactor, 10 * DPIFactor);
            }
        }

		private void JCUpdateDialog_Load(object sender, System.EventArgs e)
		{
            if (mUI != null)
            {
                GFprogressBar.Visible = true;
                m_req = (System.Net.HttpWebRequest)System.Net.HttpWebRequest.Create(mUI.Url);
                // BeginGetResponse returns at once and ResponseReceived runs later on another
                // thread; the wait cursor set below stays until AllDone resets it.
                m_req.BeginGetResponse(new AsyncCallback(ResponseReceived), null);
                Cursor.Current = Cursors.WaitCursor;
            }
		}

        public int DPIFactor
        {
            get
            {
                if (this.Width > 400)
                    return 2;
                else 
                    return 1;
            }
        }

        public void StartDownload(IxroRia.WebGameFrame.WGFUpdateInfo ui)
        {
            // This only stores the info, because the download itself starts in the Load handler;
            // it must be called before the form is shown.
            mUI = ui;
        }

		public bool GFDoesUpdateExistLocally()
		{
				return System.IO.File.Exists(mUI.FileName);
		}

        public bool GFStartInstaller()
        {
            JCh.StartInstaller(mUI.FileName);
            return true;
        }

		public string GFGetUpdateInfoText()
		{
			// {0} takes LastUpdated and {1} takes newVersion, so the version is printed before the
			// date.
			return String.Format("There is a new update available: new Version ({1}) published at {0}.",
                                  mUI.LastUpdated.ToString(), mUI.newVersion);
		}
		public IxroRia.WebGameFrame.WGFUpdateInfo GFGetUpdateInfo()
		{
			return mUI;
		}

        //---- progress bar suport
        System.Net.HttpWebRequest m_req = null;
        System.Net.HttpWebResponse m_resp = null;
        System.IO.FileStream m_fs;
        const int DataBlockSize = 65536;
        int pbVal = 0;
        int maxVal = 0;
        byte[] dataBuffer;

        public void UpdateProgressValue(object sender, EventArgs e)
        {
            GFprogressBar.Value = Math.Min(pbVal, GFprogressBar.Maximum); // without a length the bar fills up to its default maximum
            Application.DoEvents();
        }

        public void SetProgressMax(object sender, EventArgs e)
        {
            // ContentLength is -1 when the server sends no length; the bar then keeps its default
            // Maximum of 100, which the Math.Min in UpdateProgressValue caps against.
            if (maxVal >= 0)
                GFprogressBar.Maximum = maxVal;
            Application.DoEvents();
        }

        private void ResponseReceived(System.IAsyncResult res)
        {
            try
            {
                m_resp = (System.Net.HttpWebResponse)m_req.EndGetResponse(res);
            }
            catch (System.Net.WebException ex)
            {
                MessageBox.Show(ex.ToString(), "Error");
                return;
            }

            dataBuffer = new byte[DataBlockSize];
            maxVal = (int)m_resp.ContentLength;
            // Invoke blocks this thread until SetProgressMax has run on the UI thread, so the
            // maximum is in place before any value is set.
            GFprogressBar.Invoke(new EventHandler(SetProgressMax));
            m_fs = new FileStream(mUI.FileName, FileMode.Create);
            m_resp.GetResponseStream().BeginRead(dataBuffer, 0, JCUpdateDialog.DataBlockSize,
                  new AsyncCallback(OnDataRead), this);
        }

        private void OnDataRead(IAsyncResult res)
        {
            // EndRead gives 0 only at the end of the stream, and that is the only thing that ends
            // the chain of reads.
            int numRead = m_resp.GetResponseStream().EndRead(res);
            m_fs.Write(dataBuffer, 0, numRead);
            pbVal += numRead;
            GFprogressBar.Invoke(new EventHandler(UpdateProgressValue));
            if (numRead > 0)     // We've gotta more data from the stream!!
            {
                // Each callback starts the next read, so at most one read is pending and the
                // shared dataBuffer is never filled by two reads at once.
                m_resp.GetResponseStream().BeginRead(dataBuffer, 0, JCUpdateDialog.DataBlockSize,
                      new AsyncCallback(OnDataRead), this);
                return;
            }
            // We've got the whole file, close the FileStream and finish up.
            m_fs.Close();
            m_fs = null;
            m_resp.Close();
            // Close and the installer start must run on the form's thread, so AllDone is invoked
            // rather than called directly.
            this.Invoke(new EventHandler(AllDone));
        }

        private void AllDone(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.Default;
            if (GFcanInstall)
            {
                GFQuestionLabel.Text = "Installing...";
                JCh.StartInstaller(mUI.FileName);
            }
            Close();
        }

        public bool GFCheckForUpdate(string Path, string GameGUID, string FrameWork, string Format, string PlatGUID, string DevGUID)
        {
            Cursor.Current = Cursors.WaitCursor;
			
            //Build to check for
            System.Version AppVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

            string url = @"http://updates.example";

            try 
            {
                IxroRia.WebGameFrame.WGF UpdateSv = new IxroRia.WebGameFrame.WGF();

                UpdateSv.Url = url + "/WGF.asmx";

                // The Major, Minor and Build of the executing assembly are sent; its Revision is
                // not part of the query.
                mUI = UpdateSv.WGFGetUpdateInfo(
                    GameGUID /* Game GUID */, 
                    FrameWork /* Framework used*/, 
                    Format /* Application Format*/,
                    PlatGUID /* PlatformID*/,
                    AppVersion.Major,
                    AppVersion.Minor,
                    AppVersion.Build
                    );
            }
            catch(Exception Ex)
            {
                string K = Ex.Message;
            }

            Cursor.Current = Cursors.Default;

            if (mUI != null && mUI.IsAvailable == true)
            {
                // The service's Url is a relative path; it is prefixed with the base address, and
                // DGUID is appended after an "&".
                mUI.Url = url + mUI.Url + "&DGUID=" + DevGUID;
                // Only the bare file name from the service is kept; Path "\Temp" and FileName
                // "dl\game.cab" give "\Temp\game.cab".
                mUI.FileName = Path + @"\" + System.IO.Path.GetFileName(mUI.FileName);
                // GFcanInstall is never set back to false here, so a true from an earlier check
                // stays.
                if (mUI.ActionType == "MSI")
                    GFcanInstall = true;
                return true;
            }
            return false;
        }
	}
}
