/*
 * Keeps a game's local top-ten score table in a file, talks to a web score service for
 * registration, sign-in, presence, score posting and the online top scores, and draws either table
 * onto a control. Load and Save read and write the whole object as XML through JCh, in
 * SettingsPath\ApplicationName.scores. InitScores has to run before the online calls, because it
 * sets the game and platform identifiers they send. RegisterPlayer has to succeed before SignIn,
 * UpdatePresence or PostScore reach the server, because each checks IsRegistered. Asynchronous
 * replies arrive in static callbacks that write through the static mScores, so they land in
 * whichever instance last started a request.
 */
using System;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using System.Drawing;

namespace IxroRia
{
    public class JCScores
    {
        #region Data
        /// <summary>
        /// Instance the static callbacks SetOnlineTop and SetSessionGUID write into. It is set just
        /// before each asynchronous request.
        /// </summary>
        [NonSerialized]
        public static JCScores mScores;
        [NonSerialized]
        protected JCScoresRecord csrTemp;
        /// <summary>
        /// Folder of the scores file. Save and Load join it with a backslash to ApplicationName
        /// plus ".scores".
        /// </summary>
        [NonSerialized]
        public string SettingsPath = "";
        public string ApplicationName = "noname";
        /// <summary>
        /// Braced device identifier returned by a successful registration and sent with every
        /// sign-in.
        /// </summary>
        public string DeviceGUID = "";
        public string GameGUID = "";
        public string PlatformGUID = "";
        /// <summary>
        /// Address found by HasIP, sent with registration, sign-in and presence updates.
        /// </summary>
        public string MyIP = "";
        /// <summary>
        /// Set only by a successful RegisterPlayer, and it gates SignIn, UpdatePresence and
        /// PostScore.
        /// </summary>
        public bool IsRegistered = false;
        /// <summary>
        /// Local time, in general date/time format, at which the last online list arrived. It is
        /// shown above the online table.
        /// </summary>
        public string OnlineCacheUpdate = "";
        /// <summary>
        /// After SetOnlineTop runs, its length follows the length of the server's reply.
        /// </summary>
        public JCScoresRecord[] OnlineTopScores;
        /// <summary>
        /// Kept in descending score order by InsertLocalScore and SortLocalScores.
        /// </summary>
        public JCScoresRecord[] LocalTop10Scores;
        #endregion

        #region Constructor
        /// <summary>
        /// Both tables get ten slots, but only the local slots are filled with empty records. The
        /// online slots stay null until a reply arrives, and DrawHighscores stops at the first null
        /// slot.
        /// </summary>
        public JCScores()
        {
            this.OnlineTopScores = new JCScoresRecord[10];
            this.OnlineTopScores.Initialize();
            this.LocalTop10Scores = new JCScoresRecord[10];
            this.LocalTop10Scores.Initialize();
            for (int i = 0; i < 10; i++)
            {
                this.LocalTop10Scores[i] = new JCScoresRecord();
            }
        }
        #endregion

        #region Serializing and DeSerializing
        /// <summary>
        /// Save writes this text, so it must be the format that Load later hands to
        /// JCh.DeSerialize.
        /// </summary>
        public override String ToString()
        {
            return JCh.Serialize(this);
        }

        public bool Save()
        {
            bool RetVal = true;
            try
            {
                // FileMode.Create replaces any existing file. Any failure, such as a missing
                // folder, returns false instead of throwing.
                FileStream FS = new FileStream(this.SettingsPath + "\\" + this.ApplicationName + ".scores", FileMode.Create, FileAccess.Write);
                // Disposing the writer flushes it and closes the FileStream underneath.
                using (StreamWriter SW = new StreamWriter(FS))
                {
                    // Writing an object to a StreamWriter calls its ToString, so the file receives
                    // the JCh serialization.
                    SW.Write(this);
                }
            }
            catch (System.Exception)
            {
                RetVal = false;
            }
            return RetVal;
        }

        public bool Load()
        {
            bool RetVal = true;
            FileStream FS = null;
            try
            {
                FileInfo FI = new FileInfo(this.SettingsPath + "\\" + this.ApplicationName + ".scores");
                // A missing file returns false and leaves the current values alone, so a first run
                // keeps the constructor's empty tables.
                if (FI.Exists)
                {
                    FS = FI.OpenRead();
                    XmlTextReader XR = new XmlTextReader(FS);
                    JCh.DeSerialize(XR, this);
                    XR.Close();
                }
                else
                {
                    RetVal = false;
                }
            }
            catch (System.Exception)
            {
                RetVal = false;
            }
            finally
            {
                // The stream is closed even when deserializing throws.
                if (FS != null)
                {
                    FS.Close();
                }
            }
            return RetVal;
        }
        #endregion

        #region Online
        /// <summary>
        /// Returns true even when the online refresh could not be started.
        /// </summary>
        public bool InitScores(string AppPath, string AppName, string pGameGUID, DeviceTypes PlatForm)
        {
            this.ApplicationName = AppName;
            this.SettingsPath = AppPath;
            this.GameGUID = pGameGUID;
            // For example, CEP_POCKETPC053D maps to DEV_POCKETPC, while MAX or any value outside
            // the listed cases maps to DEV_OEM.
            switch (PlatForm)
            {
                case DeviceTypes.CEP_DESKTOPPC:
                case DeviceTypes.CEP_DESKTOPPC3D:
                    this.PlatformGUID = GFConsts.DEV_DESKTOPPC;
                    break;
                case DeviceTypes.CEP_POCKETPC:
                case DeviceTypes.CEP_POCKETPC03:
                case DeviceTypes.CEP_POCKETPC05:
                case DeviceTypes.CEP_POCKETPC053D:
                    this.PlatformGUID = GFConsts.DEV_POCKETPC;
                    break;
                case DeviceTypes.CEP_SMARTPHONEV1:
                case DeviceTypes.CEP_SMARTPHONEV2:
                    this.PlatformGUID = GFConsts.DEV_SMARTPHONE;
                    break;
                default:
                    this.PlatformGUID = GFConsts.DEV_OEM; //Unknown-Really not here
                    break;
            }
            // get online scores
            UpdateOnlineScores();
            return true;
        }

        /// <summary>
        /// Update the list of online top scores
        /// </summary>
        /// <returns>true if success</returns>
        public bool UpdateOnlineScores()
        {
            // Without a non-loopback IPv4 address no request is made, yet the method still returns
            // true. False only means an exception was raised while starting the request.
            if (HasIP())
            {
                try
                {
                    WebGameFrame.WGF WGFS = new WebGameFrame.WGF();
                    WGFS.Url = "http://scores.example/WGF.asmx";
                    // The callback is static, so this is how it finds the instance to fill.
                    JCScores.mScores = this;
                    AsyncCallback ac = new AsyncCallback(SetOnlineTop);
                    // The proxy is passed as the state object so SetOnlineTop can call the
                    // matching End method on it.
                    WGFS.BeginWGFGetTopScores(this.GameGUID, this.PlatformGUID, ac, WGFS);
                }
                catch (System.Exception Ex)
                {
                    //Yeah, right - not registered right now...
                    String Msg = Ex.Message;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Receive the list of online top scores
        /// </summary>
        public static void SetOnlineTop(IAsyncResult ar)
        {
            try
            {
                // This runs when the asynchronous call completes. If EndWGFGetTopScores throws,
                // nothing has been changed yet, so the earlier list and cache time stay.
                WebGameFrame.WGF WGFS = (WebGameFrame.WGF)ar.AsyncState;
                WebGameFrame.WGFScoresOnlineRecord[] WGFR = WGFS.EndWGFGetTopScores(ar);
                JCScores.mScores.OnlineTopScores = new JCScoresRecord[WGFR.Length];
                JCScores.mScores.OnlineTopScores.Initialize();
                // The cache time is stamped when the reply arrives, before any record is copied.
                JCScores.mScores.OnlineCacheUpdate = DateTime.Now.ToString("G");
                for (int i = 0; i < 10; i++)
                {
                    JCScores.mScores.OnlineTopScores[i] = new JCScoresRecord();
                    if (i < WGFR.Length)
                    {
                        JCScores.mScores.OnlineTopScores[i].LastUpdate = WGFR[i].LastUpdate;
                        JCScores.mScores.OnlineTopScores[i].mScore = WGFR[i].mScore;
                        // Braces are added around the session and player identifiers so they
                        // compare equal to the braced GUIDs that SignIn creates and DrawHighscores
                        // matches against.
                        JCScores.mScores.OnlineTopScores[i].SessionGUID = "{" + WGFR[i].SessionGUID + "}";
                        JCScores.mScores.OnlineTopScores[i].PUID = "{" + WGFR[i].PUID + "}";
                        JCScores.mScores.OnlineTopScores[i].PlayerName = WGFR[i].PlayerName;
                        JCScores.mScores.OnlineTopScores[i].xtra1 = WGFR[i].xtra1;
                        JCScores.mScores.OnlineTopScores[i].xtra2 = WGFR[i].xtra2;
                        JCScores.mScores.OnlineTopScores[i].xtra3 = WGFR[i].xtra3;
                        JCScores.mScores.OnlineTopScores[i].xtra4 = WGFR[i].xtra4;
                        JCScores.mScores.OnlineTopScores[i].xtra5 = WGFR[i].xtra5;
                    }
                }
            }
            catch (System.Exception Ex)
            {
                //NOP //Yeah, right - not registered right now...
                String Msg = Ex.Message;
            }
        }
        #endregion

        #region Local
        /// <summary>
        /// Insert a new player record in the local cache - keeps the list sorted largest to smallest
        /// </summary>
        /// <param name="PlayerRecord">player record with session identifier, name and score</param>
        /// <returns>always true</returns>
        public bool InsertLocalScore(JCScoresRecord PlayerRecord)
        {
            // SavePtr ends up as the first slot whose score is lower than the new one, or as a
            // slot that had to be created, and stays -1 when neither happens.
            int SavePtr = -1;
            bool Found = false;
            for (int i = 0; i < 10; i++)
            {
                if (i >= this.LocalTop10Scores.Length || LocalTop10Scores[i] == null)
                {
                    LocalTop10Scores[i] = new JCScoresRecord();
                    SavePtr = i;
                }
                // A record with the same SessionGUID overwrites its earlier entry, and the table
                // is re-sorted because the score may have changed.
                if (PlayerRecord.SessionGUID == LocalTop10Scores[i].SessionGUID)
                {
                    LocalTop10Scores[i].SetRecord(PlayerRecord);
                    SortLocalScores();
                    Found = true;
                    break;
                }
                // The test is strictly greater, so a score equal to existing entries goes below
                // them. A score not above any of the ten is dropped.
                if(PlayerRecord.Score > LocalTop10Scores[i].Score)
                {
                    if (SavePtr < 0)
                    {
                        SavePtr = i;
                    }
                }
            }
            // Example: with scores 90, 70 and 50 followed by seven zeros, inserting 60 sets
            // SavePtr to 2. Slots 9 down to 3 each take the record above them, 50 moves to slot 3,
            // 60 goes into slot 2, and the old slot 9 entry falls off.
            if (!Found && SavePtr >= 0)
            {
                // The shift runs from the bottom up so that each slot reads its upper neighbour
                // before that neighbour is overwritten.
                for (int i = 9; i > SavePtr; i--)
                {
                    if (LocalTop10Scores[i] != null)
                    {
                        LocalTop10Scores[i].SetRecord(LocalTop10Scores[i - 1]);
                    }
                }
                LocalTop10Scores[SavePtr].SetRecord(PlayerRecord);
            }
            return true;
        }

        /// <summary>
        /// Use a bubble sort to sort the list of local top scores decending
        /// </summary>
        private void SortLocalScores()
        {
            // Each slot is compared with every later slot and exchanged when the later one is
            // larger, so after pass i, slot i holds the largest remaining score. Swap is scratch
            // space reused for every exchange.
            JCScoresRecord Swap = new JCScoresRecord();
            for (int i = 0; i < 10; i++)
            {
                for (int j = i; j < 10; j++)
                {
                    if (LocalTop10Scores[i].Score < LocalTop10Scores[j].Score)
                    {
                        Swap.SetRecord(LocalTop10Scores[i]);
                        LocalTop10Scores[i].SetRecord(LocalTop10Scores[j]);
                        LocalTop10Scores[j].SetRecord(Swap);
                    }
                }
            }
        }
        #endregion

        #region Registration
        /// <summary>
        /// Determine if an IP exists
        /// </summary>
        /// <returns>true if we can guess a legitimate IP address from the local machine - not the localhost</returns>
        public bool HasIP()
        {
            // Returns true at the first address that is not IPv6 and whose first octet is not 127.
            // MyIP keeps the last address examined, which on success is that address.
            bool RetVal = false;
            try
            {
                String strHostName = System.Net.Dns.GetHostName();
                System.Net.IPHostEntry ipEntry = System.Net.Dns.Resolve(strHostName);
                foreach (System.Net.IPAddress i in ipEntry.AddressList)
                {
                    MyIP = i.ToString();
                    // The families are compared by their name, InterNetworkV6, so only IPv6
                    // entries are skipped.
                    if (!i.AddressFamily.ToString().Equals(System.Net.Sockets.ProtocolFamily.InterNetworkV6.ToString()))
                    {
                        String[] SPlit = i.ToString().Split('.');
                        byte[] Bi = new byte[SPlit.Length];
                        for (int o = 0; o < SPlit.Length; o++)
                        {
                            Bi[o] = System.Byte.Parse(SPlit[o]);
                        }
                        if (Bi[0] != 127) // Dont count the localhost
                        {
                            RetVal = true;
                            break;
                        }
                    }
                }
            }
            catch (System.Exception Ex)
            {
                // Any resolution or parse failure leaves the result false.
                String Msg = Ex.Message;
            }
            return RetVal;
        }

        /// <summary>
        /// RegisterPlayer the player with the Web Directory for posting scoring information
        /// </summary>
        /// <param name="PlayerRecord">player object with necessary attributes</param>
        /// <returns>a message describing the outcome of the registration</returns>
        public String RegisterPlayer(JCScoresRecord PlayerRecord)
        {
            String RetVal = "Registration Successful";
            try
            {
                // Called only to set MyIP, which is sent with the registration. Its result is
                // ignored.
                this.HasIP();
                WebGameFrame.WGF WGFS = new WebGameFrame.WGF();
                WGFS.Url = "http://scores.example/WGF.asmx";
                // This synchronous call waits up to 30000 milliseconds.
                WGFS.Timeout = 30000;
                this.DeviceGUID = WGFS.WGFRegisterPlayer(PlatformGUID, GameGUID, PlayerRecord.PUID, this.MyIP);
                if (this.DeviceGUID.Length > 0)
                {
                    // The reply counts as a device identifier only when it starts with "{" and
                    // ends with "}". Any other non-empty reply becomes the returned message, and
                    // DeviceGUID is cleared.
                    if (!this.DeviceGUID.Substring(0, 1).Equals("{") ||
                        !this.DeviceGUID.Substring(this.DeviceGUID.Length - 1, 1).Equals("}"))
                    {
                        RetVal = DeviceGUID;
                        this.DeviceGUID = "";
                    }
                    else
                    {
                        this.IsRegistered = true;
                    }
                }
                else
                {
                    RetVal = "Not successful due to unknown error.";
                }
            }
            catch (System.Exception Ex)
            {
                // If an earlier registration left a DeviceGUID, a failure here still returns the
                // success text.
                if (this.DeviceGUID.Length == 0)
                {
                    RetVal = "Not successful due to: " + Ex.Message;
                }
            }
            return RetVal;
        }

        /// <summary>
        /// SignIn the player with the web directory to receive a unique session identifier
        /// </summary>
        /// <param name="PlayerRecord">player object with necessary attributes</param>
        /// <returns>true if the sign-in request was made (player registered and an IP is available)</returns>
        public bool SignIn(JCScoresRecord PlayerRecord, WebGameFrame.WGFPresenceStates State, bool IsAsync)
        {
            // A fresh braced session identifier is made locally before any check, so the record
            // holds one even when false is returned.
            PlayerRecord.SessionGUID = JCh.NewGuid().ToString();
            PlayerRecord.SessionGUID = "{" + PlayerRecord.SessionGUID + "}";
            if (this.IsRegistered && this.HasIP())
            {
                // The record is kept in csrTemp so that the server's reply, synchronous or
                // asynchronous, overwrites its SessionGUID.
                JCScores.mScores = this;
                this.csrTemp = PlayerRecord;
                WebGameFrame.WGF WGFS = new WebGameFrame.WGF();
                WGFS.Url = "http://scores.example/WGF.asmx";
                if (IsAsync)
                {
                    AsyncCallback ac = new AsyncCallback(SetSessionGUID);
                    // Until SetSessionGUID runs, the record keeps the locally made identifier.
                    WGFS.BeginWGFSignIn(this.PlatformGUID, this.GameGUID, PlayerRecord.PUID, this.DeviceGUID, this.MyIP, State, ac, WGFS);
                }
                else
                {
                    this.csrTemp.SessionGUID = WGFS.WGFSignIn(this.PlatformGUID, this.GameGUID, PlayerRecord.PUID, this.DeviceGUID, this.MyIP, State);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Receive the unique session identifier of an asynchronous sign-in
        /// </summary>
        public static void SetSessionGUID(IAsyncResult ar)
        {
            // Writes the server's session identifier into the record kept by the last SignIn. A
            // failed call is swallowed, and the locally made identifier stays.
            try
            {
                WebGameFrame.WGF WGFS = (WebGameFrame.WGF)ar.AsyncState;
                JCScores.mScores.csrTemp.SessionGUID = (WGFS.EndWGFSignIn(ar));
            }
            catch (System.Exception Ex)
            {
                String Msg = Ex.Message;
            }
        }

        /// <summary>
        /// Update the players state on the server
        /// </summary>
        /// <param name="PlayerRecord">player object with necessary attributes</param>
        /// <returns>true if post was successful - it may be an error that you are viewing; it could have been canceled, who knows?</returns>
        public bool UpdatePresence(JCScoresRecord PlayerRecord, WebGameFrame.WGFPresenceStates State, bool IsAsync)
        {
            bool RetVal = false;
            try
            {
                if (this.IsRegistered && this.HasIP())
                {
                    WebGameFrame.WGF WGFS = new WebGameFrame.WGF();
                    WGFS.Url = "http://scores.example/WGF.asmx";
                    // With no session yet, the state is sent through SignIn instead, which also
                    // gives the record a session.
                    if (PlayerRecord.SessionGUID.Length == 0)
                    {
                        this.SignIn(PlayerRecord, State, IsAsync);
                    }
                    else
                    {
                        if (IsAsync)
                        {
                            // No callback is passed, so an asynchronous failure goes unseen and
                            // true is still returned.
                            WGFS.BeginWGFUpdatePresence(PlayerRecord.SessionGUID, this.MyIP, State, null, null);
                        }
                        else
                        {
                            WGFS.WGFUpdatePresence(PlayerRecord.SessionGUID, this.MyIP, State);
                        }
                    }
                    // True means a request was made or started. An exception from a synchronous
                    // call skips this line and returns false.
                    RetVal = true;
                }
            }
            catch (System.Exception Ex)
            {
                //NOP //Yeah, right - not registered right now...
                String Msg = Ex.Message;
            }
            return RetVal;
        }

        /// <summary>
        /// Post a score to the server, do NOT call this until the game is over
        /// </summary>
        /// <param name="PlayerRecord">player object with necessary attributes</param>
        /// <returns>true if post was successful - it may be an error that you are viewing; it could have been canceled, who knows?</returns>
        public bool PostScore(JCScoresRecord PlayerRecord, bool IsAsync)
        {
            bool RetVal = false;
            // The local table is updated before any network check, so the score is kept offline as
            // well.
            this.InsertLocalScore(PlayerRecord);
            try
            {
                if (this.IsRegistered && this.HasIP())
                {
                    // Only the synchronous path signs in first. An asynchronous post without a
                    // session sends an empty session identifier.
                    if (PlayerRecord.SessionGUID.Length == 0 && !IsAsync)
                    {
                        this.SignIn(PlayerRecord, WebGameFrame.WGFPresenceStates.Playing, false);
                    }
                    WebGameFrame.WGF WGFS = new WebGameFrame.WGF();
                    WGFS.Url = "http://scores.example/WGF.asmx";
                    if (IsAsync)
                    {
                        WGFS.BeginWGFPostScore(this.GameGUID, PlayerRecord.PUID, PlayerRecord.SessionGUID,
                            PlayerRecord.Score, PlayerRecord.xtra1, PlayerRecord.xtra2, PlayerRecord.xtra3, PlayerRecord.xtra4, PlayerRecord.xtra5, null, null);
                        WGFS = null;
                    }
                    else
                    {
                        WGFS.WGFPostScore(this.GameGUID, PlayerRecord.PUID, PlayerRecord.SessionGUID,
                            PlayerRecord.Score, PlayerRecord.xtra1, PlayerRecord.xtra2, PlayerRecord.xtra3, PlayerRecord.xtra4, PlayerRecord.xtra5);
                        // After a synchronous post the online list is refreshed. The asynchronous
                        // path starts no refresh.
                        this.UpdateOnlineScores();
                    }
                    RetVal = true;
                }
            }
            catch (System.Exception Ex)
            {
                //NOP //Yeah, right - not registered right now...
                String Msg = Ex.Message;
            }
            return RetVal;
        }
        #endregion

        #region DrawHighScores
        public bool DrawHighscores(DeviceTypes DevType, JCScoresRecord PlayerRecord, Control ctrlDlg, int TopMargin, bool ShowOffline, int namesize, int DPIFactor)
        {
            JCScoresRecord[] Scores;
            string Title = "Local High-Scores";
            if (ShowOffline)
            {
                Scores = LocalTop10Scores;
            }
            else
            {
                Title = "Online High-Scores";
                Scores = this.OnlineTopScores;
                // The online view draws the list already held and only then starts a refresh, so
                // new results show on a later call.
                this.UpdateOnlineScores();
            }

            int TopOffset = TopMargin;
            // Example: a 300-pixel-high control at DPIFactor 1 gives LineHeight 20 and SmallLine
            // 8. At 150 pixels, LineHeight 10 gives SmallLine 4, which is raised to 6 and lifts
            // LineHeight to 15.
            int LineHeight = ctrlDlg.Height / (15 * DPIFactor);
            int SmallLine = (int)(LineHeight / 2.5f);
            if (SmallLine < 6)
            {
                SmallLine = 6;
                LineHeight = (int)(SmallLine * 2.5f);
            }
            // A name width of 0 means 20 characters of left-aligned padding.
            if (namesize == 0)
            {
                namesize = 20;
            }

            // Drawing goes straight onto a new Graphics for the control, so it is not kept when
            // the control repaints itself.
            Graphics Grafix = ctrlDlg.CreateGraphics();
            Font Fonto = new Font("Tahoma", SmallLine + 2, FontStyle.Underline);
            Font FontoSmall = new Font("Tahoma", SmallLine, FontStyle.Bold);
            Font FontLarge = new Font("Tahoma", SmallLine + 2, FontStyle.Bold);
            Font FontLargeS = new Font("Tahoma", SmallLine - 2, FontStyle.Italic);
            SolidBrush SB = new SolidBrush(Color.Black);
            Grafix.DrawString(Title, Fonto, SB, 2 * DPIFactor, TopOffset);
            Grafix.DrawString("Rank", FontoSmall, SB, 2 * DPIFactor, TopOffset + LineHeight + LineHeight * DPIFactor);
            Grafix.DrawString("Score", FontLarge, SB, 45 * DPIFactor, TopOffset + LineHeight + LineHeight * DPIFactor - 2);
            Grafix.DrawString("Name", FontLarge, SB, 100 * DPIFactor, TopOffset + LineHeight + LineHeight * DPIFactor - 2);

            Brush Bi;
            // Stops after ten rows or at the first null slot, so an online list that has not yet
            // arrived draws only the headings.
            for (int i = 0; i < 10 && i < Scores.Length; i++)
            {
                if (Scores[i] == null) break;

                //Calculate rank
                int Rank = i;
                // Equal non-zero scores share the rank of the first of them, so 90, 80, 80, 70
                // shows ranks 1, 2, 2, 4. A zero score keeps its own position.
                while (Rank > 0)
                {
                    try
                    {
                        if (Scores[Rank].Score != 0 && Scores[Rank].Score == Scores[Rank - 1].Score)
                        {
                            Rank--;
                        }
                        else
                        {
                            break;
                        }
                    }
                    catch (System.Exception)
                    {
                        break;
                    }
                }                

                Bi = new SolidBrush(Color.Black);
                    try
                    {
                        // Rows of the same player are drawn green and the current session's row
                        // red. The session test runs second, so red wins, and both comparisons
                        // ignore case.
                        if (Scores[i].PUID.Length > 0 && PlayerRecord.PUID.ToUpper() == Scores[i].PUID.ToUpper())
                        {
                            Bi.Dispose();
                            Bi = new SolidBrush(Color.Green);
                        }
                        if (Scores[i].SessionGUID.Length > 0 && PlayerRecord.SessionGUID.ToUpper() == Scores[i].SessionGUID.ToUpper())
                        {
                            Bi.Dispose();
                            Bi = new SolidBrush(Color.Red);
                        }
                        // With TopMargin 0, LineHeight 20 and DPIFactor 1, the headings sit at 40
                        // and the rows at 60, 80, 100 and so on.
                        int YDelta = TopOffset + LineHeight + (LineHeight * 2) * DPIFactor + i * (LineHeight * DPIFactor);
                        Grafix.DrawString(String.Format("{0,-2}", Rank + 1), FontoSmall, Bi, 10 * DPIFactor, YDelta);
                        Grafix.DrawString(String.Format("{0,10}", Scores[i].Score), FontoSmall, Bi, 30 * DPIFactor, YDelta);
                        String MyName = Scores[i].PlayerName;
                        if (MyName == null)
                        {
                            MyName = "";
                        }                        
                        // An entry named ANONYMOUS, in any case, shows its xtra5 text instead when
                        // that text is not blank.
                        if (MyName.ToUpper().Equals("ANONYMOUS") &&
                            Scores[i].xtra5.Trim().Length > 0)
                        {
                            MyName = Scores[i].xtra5;
                        }
                        Grafix.DrawString(String.Format("{0,-" + namesize + "}", MyName), FontoSmall, Bi, 100 * DPIFactor, YDelta);
                        // The date goes SmallLine times DPIFactor below the row, in the smaller
                        // italic font. A failure anywhere in a row ends only that row, and the
                        // next row is still drawn.
                        if (Scores[i].LastUpdate != null && Scores[i].LastUpdate.Length > 0)
                        {
                            DateTime DT = DateTime.Parse(Scores[i].LastUpdate);
                            Grafix.DrawString(String.Format("on {0,-12}", DT.ToString("G")), FontLargeS, Bi, 100 * DPIFactor, YDelta + SmallLine * DPIFactor);
                        }
                    }
                    catch(System.Exception)
                    {}
                    // Each row's brush is disposed here whether or not the row drew completely.
                    Bi.Dispose();
                    Bi = null;
            }
            Fonto.Dispose();
            Fonto = null;
            FontoSmall.Dispose();
            FontoSmall = null;
            FontLarge.Dispose();
            FontLarge = null;
            FontLargeS.Dispose();
            FontLargeS = null;
            SB.Dispose();

            if (!ShowOffline)
            {
                // The footer font is two points below SmallLine but never under 6.
                int TTF = SmallLine - 2;
                if (TTF < 6)
                {
                    TTF = 6;
                }
                using (Font FontUpdate = new Font("Tahoma", TTF, FontStyle.Regular))
                using (SolidBrush SBUpdate = new SolidBrush(Color.Silver))
                using (Pen PenLine = new Pen(Color.Black))
                {
                    // With TopMargin 0, LineHeight 20 and DPIFactor 1, this text sits at 20 and
                    // the line below the rows at 180, running to the control width times
                    // DPIFactor.
                    Grafix.DrawString("Last updated at: " + OnlineCacheUpdate, FontUpdate, SBUpdate, 2, TopOffset + (LineHeight * DPIFactor));
                    Grafix.DrawLine(PenLine, 2 * DPIFactor, TopOffset + (LineHeight * 2) * DPIFactor + 7 * DPIFactor * LineHeight,
                        ctrlDlg.Width * DPIFactor, TopOffset + (LineHeight * 2) * DPIFactor + 7 * LineHeight * DPIFactor);
                }
            }
            Grafix.Dispose();

            return true;
        }
        #endregion

    }
}
