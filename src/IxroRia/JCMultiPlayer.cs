using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Threading;


namespace IxroRia
{
    /// <summary>
    /// Main MP Handler class
    /// </summary>
    public class JCMultiPlayer
    {
        /// <summary>
        /// The delegate to call when A MP event occurrs.
        /// This allows the GUI to Synchronize with MP Threads (not implemented)
        /// </summary>
        public delegateOnMPChange MPChanged = null;

        /// <summary>
        /// True if this MP instance is a Host
        /// </summary>
        public bool isHost = false;

        /// <summary>
        /// When true, tells the game that regular MP functions are
        /// now in action (Board Movements, Emotes, etc.)
        /// When false, the lobby is running (Synch Telegrams only)
        /// </summary>
        public bool isRunning = false;

        /// <summary>
        /// The ID in the current session
        /// </summary>
        public byte VisitorID = 0;

        /// <summary>
        /// Input Que
        /// </summary>
        public Queue InTelegramQue = null;

        /// <summary>
        /// Current Session
        /// </summary>
        public MPSession MPCurrentSession;

        /// <summary>
        /// If I am a host, set of Visitors in the current session
        /// else NULL
        /// </summary>
        public Hashtable Visitors;

        // Threads to listen for connections from others
        private HostHelper[] myHostHelpers = null;

        // My class that handles NetSocket Communications
        private NetHelper myNetHelper = null;

        // My class that handles Broadcast/Multicast and Website
        public LobbyHelper Lobby;

        /// <summary>
        /// The Constructor, must have a Delegate to call for OnChange and a GUID for connection to a specific game.
        /// </summary>
        public JCMultiPlayer(delegateOnMPChange PJOnMPChange, string GameGUID)
        {
            MPChanged = PJOnMPChange;
            InTelegramQue = new Queue();
            MPCurrentSession = new MPSession(true);
            Lobby = new LobbyHelper(MPCurrentSession, GameGUID);
        }

        /// <summary>
        /// Main way to Send a telegram, we do Queue management 
        /// and try to fire off or hold the telegram if needed
        /// </summary>
        public void Add2OutQues(MPTelegram pTele)
        {
            if (myNetHelper == null)
            {
                return;
            }

            // Past here we DO have a Socket
            // If we can fire a telegram let's go!
            myNetHelper.Add2Que(pTele);

            // If from a host, we have to look at the Destination ID
            // if not zero, only add it to that destination
            if (isHost)
            {
                if (pTele.DestinationID > 0)
                {
                    Add2AQue(pTele, pTele.DestinationID);
                }
                else
                {
                    // If it is destined to EVERYONE, just send to everyone!
                    foreach (byte key in Visitors.Keys)
                    {
                        Add2AQue(pTele, key);
                    }
                }
            }
        }

        /// <summary>
        /// Sends a telegram to a given NetHelper instance.
        /// </summary>
        private void Add2AQue(MPTelegram Tele, byte key)
        {
            MPPlayers playerRec = (MPPlayers)Visitors[key];

            // If it is not TCP, the game will handle it.
            if (playerRec.useTcp &&
                key != Tele.OriginatorID &&
                playerRec.isAlive &&
                playerRec.myNetHelper != null)
            {
                playerRec.myNetHelper.Add2Que(Tele);
            }
        }

        /// <summary>
        /// Called by any multiPlayer game when it wants to "Host" a session
        /// It Broadcast/Multicast's itself to the network
        /// Typically there will be a dropdown box in the delegate that will present various sessions for joining
        /// </summary>
        public bool StartServer(delegateOnPlaSesAdd pOnListAdd)
        {
            if (MPCurrentSession.HasIP())
            {
                isHost = true;
                int cnt;

                Visitors = new Hashtable();

                // Start listening for IIP connections

                myHostHelpers = new HostHelper[MPCurrentSession.HostIPs.Length];

                for (cnt = 0; cnt < MPCurrentSession.HostIPs.Length; cnt++)
                {
                    myHostHelpers[cnt] = new HostHelper(this, pOnListAdd);
                    myHostHelpers[cnt].Start(MPCurrentSession.HostIPs[cnt]);
                }

                // Send our broadcast date to the guys that want to know
                // and spawn a thread to keep doing it every so often
                if (!(Lobby.StartLobbyServer(pOnListAdd)))
                {
                    ShutDown();
                    return false;
                }

                myNetHelper = new NetHelper(this, false, null);
                if (!myNetHelper.Start(MPCurrentSession.HostPort, 0))
                {
                    ShutDown();
                    return false;
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Called to stop hosting and/or leave a MP Session
        /// </summary>
        public void ShutDown()
        {
            int cnt;
            MPTelegram tele = null;

            // First, if we have a outgoing socket
            // tell our self to leave
            if (myNetHelper != null)
            {
                // Send him leave
                tele = new MPTelegram(VisitorID);
                tele.TelegramType = TelegramTypes.Leave;
                myNetHelper.NetSendUpdateTo(tele);
            }

            // Stop listening for TCP connections
            // Kill off all of the FrameGrabber Listening Loops
            // Shutdown and dispose of all network connections
            if (isHost)
            {
                // Shutting down Host listeners...
                if (myHostHelpers != null)
                {
                    for (cnt = 0; cnt < myHostHelpers.Length; cnt++)
                    {
                        if (myHostHelpers[cnt] != null)
                        {
                            myHostHelpers[cnt].Stop();
                            myHostHelpers[cnt] = null;
                        }
                    }
                    myHostHelpers = null;
                }

                // Shutting down Visitor NetHelpers...
                if (Visitors != null)
                {
                    foreach (byte key in Visitors.Keys)
                    {
                        // tcp visitors do not hear the leave sent above
                        MPPlayers playerRec = (MPPlayers)Visitors[key];
                        if (tele != null && playerRec.myNetHelper != null)
                        {
                            playerRec.myNetHelper.NetSendUpdateTo(tele);
                        }
                        CloseTheThread(key, true);
                    }
                    Visitors.Clear();
                }

                // NOTE: Downstream, the Broadcast SEND loop picks up on 
                // Server no longer running and sends an UPDATE Session 
                // Visit Count zero telegram.
                // Client receive broadcast closes when it receives the 
                // above telegram
                Lobby.StopServer();

            }

            // Client Side shutdown of self
            // Kill off this clients FrameGrabber Listening Loop
            // Wait for half a second, then Dispose of the Client Receive
            if (myNetHelper != null)
            {
                myNetHelper.Stop();
                myNetHelper = null;
            }

            // Ready for the next session, hosted or joined
            if (!isHost)
            {
                MPCurrentSession = new MPSession(true);
            }
            isHost = false;
            isRunning = false;
            VisitorID = 0;
        }

        /// <summary>
        /// Used by ALL games to close off a active NetHelper
        /// When false is sent, it will not tell me it left
        /// </summary>
        public void CloseTheThread(byte realId, bool bMasterShutDown)
        {
            if (Visitors != null && Visitors.Contains(realId))
            {
                MPPlayers tgPlayer = (MPPlayers)Visitors[realId];
                // Next insure we kill off the gui thread routine.
                // tell gui that they left

                // This is to clean up in the lobby
                if (isRunning == false)
                {
                    // Just remove em
                    Lobby.RemoveSession(tgPlayer.Session);
                }
                else
                {
                    tgPlayer.isAlive = false;

                    if (bMasterShutDown == false)
                    {
                        if (tgPlayer.isDeleted == false)
                        {
                            tgPlayer.isDeleted = true;
                            // Send a message to the games update
                            MPTelegram tele = new MPTelegram(realId);
                            tele.TelegramType = TelegramTypes.Leave;
                            Monitor.Enter(InTelegramQue);
                            try { InTelegramQue.Enqueue(tele); }
                            finally { Monitor.Exit(InTelegramQue); }
                        }
                    }
                }


                // kill off the thread on the host player
                if (tgPlayer.ConnectionSocket.Connected)
                {
                    tgPlayer.ConnectionSocket.Close();
                }
                if (tgPlayer.myNetHelper != null)
                {
                    tgPlayer.myNetHelper.Stop();
                }
            }
        }

        /// <summary>
        /// Called to connect to another MP Session
        /// </summary>
        public String Connect(MPSession pSession, String PlayerName)
        {
            String retVal = "Connnect Error!\n";
            bool isSuccess = false;
            byte realId = 0;
            int cnt = 0;

            if (!MPCurrentSession.HasIP())
            {
                retVal += "Sorry, but you do not have a valid IP Address";
                return retVal;
            }

            // Current Session, and list of IPs it my listen on
            MPCurrentSession = pSession;
            if (MPCurrentSession == null)
            {
                MPCurrentSession = new MPSession(true);
                retVal += "No Session selected";
                return retVal;
            }

            if (MPCurrentSession.HostIPs == null)
            {
                MPCurrentSession = new MPSession(true);
                retVal += "Host has given no IP address";
                return retVal;
            }

            // Stop listening for broadcasts
            Lobby.StopListen();

            // First, let's attempt to connect...
            // try each exteded ipAddress in order until one works
            MPCurrentSession.SortIPs();
            while (cnt < MPCurrentSession.HostIPs.Length)
            {
                if (!MPCurrentSession.IPInRange(cnt))
                {
                    // Increment if not
                    cnt += 1;
                    continue;
                }

                Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                IPEndPoint epServer = new IPEndPoint(MPCurrentSession.HostIPs[cnt], MPCurrentSession.HostPort);
                String response = "";

                try
                {
                    // Attempt the connection...
                    socket.Connect(epServer);
                    if (socket.Connected)
                    {
                        // Can now tell between Web\Non Web clients.
                        string webOrPc = ":0:";
                        if (MPCurrentSession.isWeb)
                        {
                            webOrPc = ":1:";
                        }

                        LowerTcp.SendString(socket, GFConsts.handshake_string + webOrPc + PlayerName);

                        // Read back the response...
                        response = LowerTcp.ReadString(socket, 1000);

                        if (response == null)
                        {
                            throw new System.Exception("Connection Timeout");
                        }

                        try
                        {
                            realId = byte.Parse(response);
                        }
                        catch
                        {
                            throw new System.Exception("Host did not accept connection");
                        }

                    }

                    if (realId > 0 && socket.Connected)
                    {
                        VisitorID = realId;
                        // Create a new MPNetHelper
                        myNetHelper = new NetHelper(this, MPCurrentSession.isWeb, socket);
                        // Start Up the helper threads on it!
                        if (myNetHelper.Start(MPCurrentSession.HostPort + 1, realId))
                        {
                            // IP AND SERVERPORT SUCCEEDED!
                            // ASSIGN IP TO HOST_CURRENT IP AND WE'RE OUTTA HERE
                            MPCurrentSession.HIP = MPCurrentSession.HostIPs[cnt];
                            isSuccess = true;
                            retVal = "";
                            break;
                        }
                        else
                        {
                            throw new System.Exception("Network connection could not be established");
                        }
                    }
                    else
                    {
                        throw new System.Exception("ID from Server is not valid");
                    }
                }
                catch (System.Exception e)
                {
                    retVal = retVal + String.Format("IP:{0}:{1}\n{2}", MPCurrentSession.HostIPs[cnt], MPCurrentSession.HostPort, e.Message);
                    cnt++;
                    socket.Close();
                    socket = null;
                }
            }
            //handle for true and false
            if (!isSuccess)
            {
                // Remove the failed session from the list
                Lobby.RemoveSession(pSession);
                MPCurrentSession = new MPSession(true);
                if (myNetHelper != null)
                {
                    myNetHelper.Stop();
                    myNetHelper = null;
                }
            }

            return retVal;
        }
    }
}
