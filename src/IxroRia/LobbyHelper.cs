using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace IxroRia
{
    /// <summary>
    /// Class to keep all lobby activities confined to one file
    /// BugBug:Should have spawned one thread for each Lobby type
    /// </summary>
    public class LobbyHelper
    {
        // Instance of the listbox AND generic route for all add/delete info
        // on any session to game delegate
        private delegateOnPlaSesAdd MPSessionListBox;
        private ArrayList SessionHolder;

        // Flags of the game handler so I can kill stuff off
        private bool EndAll;

        // Multicast Network Settings
        private UdpClient BCast_udp_sender;
        private UdpClient BCast_udp_reciever;
        private IPEndPoint remoteep_MCastSvr;

        // Broadcast Network Settings
        private Thread thread_receiveBC;
        private bool bCastThreadEnd = true;

        // MP Session class
        private MPSession mySession;
        private bool isHost;

        // MP Website settings
        private bool isWebRegistered = false;
        private String GUID_GAME;

        public LobbyHelper(MPSession tSess, string GameGUID)
        {
            mySession = tSess;
            GUID_GAME = GameGUID;
        }

        /// <summary>
        /// Starts broadcasting, even future broadcasting is controlled by StopServer
        /// </summary>
        /// <returns></returns>
        public bool StartLobbyServer(delegateOnPlaSesAdd pOnListAdd)
        {
            if (!mySession.HasIP())
            {
                return false;
            }

            //Setup instance of the delegate used to add to the list box
            MPSessionListBox = pOnListAdd;

            // Consruct Multicast Members
            this.BCast_udp_sender = new System.Net.Sockets.UdpClient();
            this.remoteep_MCastSvr = new System.Net.IPEndPoint(IPAddress.Broadcast, GFConsts.BroadCastPort);
            this.isHost = true;

            return true;
        }

        /// <summary>
        /// Called from Host always when ending a game, should be the chess game
        /// too, but not done yet, may change how it all works!
        /// </summary>
        public void StopServer()
        {
            // Now close off the sending socket
            try
            {
                if (this.BCast_udp_sender != null)
                {
                    this.BCast_udp_sender.Close();
                }
                UnRegisterMPWebSession();
            }
            catch
            {
            }

        }

        public void CleanUp(bool bDisconnect)
        {
            if (!isHost)
            {
                // This just stops listening for multicast\broadcast packets
                StopListen();
            }

            // Only do it for server when closing the application!
            if (bDisconnect && isHost)
            {
                // This clears sender resources - can not resume sending or receiving once done
                StopServer();
            }
        }

        #region MultiCastCalls

        /// <summary>
        /// Called from by Host game when it wants to Send a multicast packet 
        /// This normally gets called every so often, such as on joins, adds, etc.
        /// </summary>
        /// <returns></returns>
        public bool SendMultiCast(bool isRunning)
        {
            return SendMultiCast(mySession.PlatformGUID, mySession.SessionName, mySession.GameType, isRunning);
        }

        public bool SendMultiCast(String PlatformGUID, String SessionName, byte GType, bool isRunning)
        {
            if (mySession == null || !mySession.HasIP() || BCast_udp_sender == null)
            {
                return false;
            }

            if (SessionName == null || SessionName.Length == 0)
            {
                SessionName = "Un-named";
            }
            mySession.SessionName = SessionName;
            mySession.GameType = GType;
            mySession.isRunning = isRunning;
            mySession.PlatformGUID = PlatformGUID;

            byte[] msg = new byte[200];
            int index = Packet.SessionToBytes(msg, mySession);

            try
            {
                BCast_udp_sender.Send(msg, index, remoteep_MCastSvr);
                if (mySession.SessionID.Equals(Guid.Empty))
                {
                    // Just finished re-starting the server, register a new session on the web
                    RegisterMPWebSession();
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        #endregion

        #region BroadCast Servers
        /// <summary>
        /// Called by a chess player when it wants to find sessions to join
        /// </summary>
        public bool ScanForBroadcast(delegateOnPlaSesAdd pOnListAdd, bool doWebScan)
        {
            // Only start scanning if we are not already listening
            if (this.bCastThreadEnd)
            {
                this.MPSessionListBox = pOnListAdd;
                this.SessionHolder = new ArrayList();

                if (doWebScan)
                {
                    EnumMPWebSession(0);
                }

                // Create the reciever BroadCast listener instance
                // tell it to bind to all interfaces (eliminates the "run start server again" deal when you switch networks)
                this.BCast_udp_reciever = new UdpClient(GFConsts.BroadCastPort);
                this.bCastThreadEnd = false;
                // Recieve packets on a different thread
                this.thread_receiveBC = new Thread(new ThreadStart(this.BCast_Receiving));
                // And make it happen!
                thread_receiveBC.Start();
            }

            return true;
        }

        /// <summary>
        /// Kills library level thread for Broadcast Sending with minimal bumping the GUI
        /// </summary>
        public void StopListen()
        {
            bCastThreadEnd = true;

            try
            {
                if (this.BCast_udp_reciever != null)
                {
                    BCast_udp_reciever.Close();
                }
            }
            catch
            {
                // just that thread timed out
            }
        }


        /// <summary>
        /// This spawns an 'always on' thread, which listens always for multicast packets
        /// on all interfaces on port 12977.
        /// It will post to the GUI with invoke when it recieves a qualifying packet.
        /// </summary>
        private void BCast_Receiving()
        {
            // Remote Packet listener responsible for all comms from server
            IPEndPoint remoteep_Svr = new IPEndPoint(IPAddress.Any, 0);

            // Removed Invokes and control send behaviors
            // Problem - Closing an app in CF requires waiting for this to return!
            while (!EndAll && !bCastThreadEnd)
            {
                try
                {
                    byte[] ipPacket = BCast_udp_reciever.Receive(ref remoteep_Svr);

                    if (ipPacket.Length > 0)
                    {
                        MPSession tSession = new MPSession(false);
                        if (Packet.ByteToSession(ipPacket, tSession))
                        {
                            tSession.isWeb = false;
                            if (!SessionHolder.Contains(tSession))
                            {
                                // Control has inserted instance of the GUI Delegate for me in MultiPlayer_Holder
                                this.MPSessionListBox(ListCommands.Add, tSession);
                                SessionHolder.Add(tSession);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    string debugStr = e.Message;
                    // Just stop listening for now, if Exception is on the MultiCastSvr
                    // The error will happen every time! A later scan starts again.
                    bCastThreadEnd = true;
                    break;
                }
            }

            // Close the listen opp...
            try
            {
                if (this.BCast_udp_reciever != null)
                {
                    BCast_udp_reciever.Close();
                }
            }
            catch
            {
            }
        }

        #endregion

        #region WebRelated
        public bool RemoveSession(MPSession pSession)
        {
            if(MPSessionListBox != null)
            {
                MPSessionListBox(ListCommands.Delete, pSession);
                if (SessionHolder != null)
                {
                    SessionHolder.Remove(pSession);
                }
                return true;
            }
            return false;
        }

        public String RegisterMPWebSession()
        {
            // Only register once
            if (this.isWebRegistered)
            {
                return "";
            }

            String returnVal = "<ERR>";
            if (this.mySession.HasIP())
            {
                try
                {
                    this.isWebRegistered = true;
                    // Create an WGFSession class to user on web
                    WebGameFrame.WGFSession wSess = new WebGameFrame.WGFSession();

                    // Assign from mySession into wSess for web
                    wSess.HostPort = mySession.HostPort;
                    wSess.GameType = mySession.GameType;
                    wSess.isRunning = mySession.isRunning;
                    wSess.GameTitle = mySession.SessionName;
                    wSess.GameGUID = this.GUID_GAME;
                    wSess.PlatformGUID = mySession.PlatformGUID;
                    wSess.HostIPs = new string[mySession.HostIPs.Length];

                    for (int i = 0; i < mySession.HostIPs.Length; i++)
                    {
                        wSess.HostIPs[i] = this.mySession.HostIPs[i].ToString();
                    }

                    WebGameFrame.WGF pje = new WebGameFrame.WGF();
                    pje.Url = "http://lobby.example/WGF.asmx";
                    returnVal = pje.WGFMPRegisterSession(wSess);

                    if (!returnVal.Substring(0, 5).Equals("<ERR>"))
                    {
                        this.mySession.SessionID = new Guid(returnVal);
                    }
                }
                catch (Exception e)
                {
                    returnVal += e.Message;
                }
            }
            else
            {
                returnVal += "Device has no valid IP Address";
            }
            return returnVal;
        }

        public String UnRegisterMPWebSession()
        {
            if (mySession.SessionID.Equals(Guid.Empty))
            {
                // registering failed: the next hosting registers again
                this.isWebRegistered = false;
                return "";
            }
            String returnVal = "<ERR>";
            if (this.mySession.HasIP())
            {
                try
                {
                    WebGameFrame.WGF pje = new WebGameFrame.WGF();
                    pje.Url = "http://lobby.example/WGF.asmx";
                    returnVal = pje.WGFMPUnRegisterSession(mySession.SessionID.ToString());

                    // A guid as a return value means it worked
                    this.isWebRegistered = false;
                    mySession.SessionID = Guid.Empty;
                }
                catch (Exception e)
                {
                    returnVal += e.Message;
                }
            }
            else
            {
                returnVal += "Device has no valid IP Address";
            }
            return returnVal;
        }

        public String EnumMPWebSession(int MaxEntries)
        {
            String returnVal = "<ERR>";
            if (this.mySession.HasIP())
            {
                try
                {
                    WebGameFrame.WGF pje = new WebGameFrame.WGF();
                    pje.Url = "http://lobby.example/WGF.asmx";
                    WebGameFrame.WGFSession[] WebSess = pje.WGFMPEnumSession(this.GUID_GAME, "", MaxEntries);

                    for (int i = 0; i < WebSess.Length; i++)
                    {
                        MPSession tSession = new MPSession(false);
                        tSession.HostPort = WebSess[i].HostPort;
                        tSession.isRunning = WebSess[i].isRunning;
                        tSession.SessionName = WebSess[i].GameTitle;
                        tSession.GameType = WebSess[i].GameType;
                        tSession.HostIPs = new IPAddress[WebSess[i].HostIPs.Length];
                        tSession.isWeb = true;
                        tSession.PlayerCnt = WebSess[i].PlayerCnt;
                        for (int j = 0; j < WebSess[i].HostIPs.Length; j++)
                        {
                            tSession.HostIPs[j] = IPAddress.Parse(WebSess[i].HostIPs[j]);
                        }

                        if (!SessionHolder.Contains(tSession))
                        {
                            // Control has inserted instance of the GUI Delegate for me in MultiPlayer_Holder
                            this.MPSessionListBox(ListCommands.Add, tSession);
                            SessionHolder.Add(tSession);
                        }
                    }
                }
                catch (Exception e)
                {
                    returnVal += e.Message;
                }
            }
            else
            {
                returnVal += "Device has no valid IP Address";
            }
            return returnVal;
        }

        public bool MPUpdateWebSession(int PlayerCnt, bool isRunning)
        {
            if(mySession.SessionID.Equals(Guid.Empty))
            {
                return false;
            }
            bool retVal = true;
            if (mySession.HasIP())
            {
                try
                {
                    WebGameFrame.WGF pje = new WebGameFrame.WGF();
                    pje.Url = "http://lobby.example/WGF.asmx";
                    pje.BeginWGFMPUpdateSession(mySession.SessionID.ToString(), PlayerCnt, isRunning, null, null);
                }
                catch (Exception e)
                {
                    string dbg = e.Message;
                    retVal = false;
                }
            }
            return retVal;
        }
        #endregion
    }
}
