/*
 * Accepts TCP connections for a hosted session and admits each caller as a visitor of the
 * JCMultiPlayer after a short text handshake. Start binds a TcpListener on the first free port
 * from GFConsts.MasterPort upward and starts WaitingForClient on its own thread. Stop sets EndAll
 * and stops the listener, so the blocked AcceptSocket throws and the loop ends. For each caller
 * the host replies "0" to reject it, or sends the new connect ID. An accepted TCP visitor gets its
 * own NetHelper, and during a running game a Join telegram is queued into InTelegramQue.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.Threading;

namespace IxroRia
{
	/// <summary>
	/// Erledigt das Öffnen einer session und das Hinzufügen von Beiträgern
	/// </summary>
	public class HostHelper
	{
		bool EndAll = false;
		
		TcpListener mtcpLsn;
		System.Threading.Thread tcpThd;
		Socket TcpSock;
		//---------------------------------------------
		private IPAddress myIP;
		/// <summary>
		/// Keeps the port that was bound last, so a later Start resumes the search from here rather
		/// than from MasterPort.
		/// </summary>
		private int myPort = GFConsts.MasterPort;

		/// <summary>
		/// Not reset between connections: each accepted visitor gets the first ID from this value
		/// upward that is not already a key in myMP.Visitors.
		/// </summary>
		private byte connectId = 1;
		private JCMultiPlayer myMP;
		private IxroRia.delegateOnPlaSesAdd MPHostPlayerList;
		public HostHelper(JCMultiPlayer pMP,delegateOnPlaSesAdd pDelegate)
		{
			this.MPHostPlayerList =pDelegate;
			myMP = pMP;
		}

        /// <summary>
        /// Stops the HostHepler
        /// </summary>
        /// <returns></returns>
		public bool Stop()
		{
			this.EndAll = true;
			if(mtcpLsn!=null)
				mtcpLsn.Stop();
			return true;
		}
        /// <summary>
        /// Starts the HostHelper for a local IP address
        /// </summary>
        /// <param name="HostIP"></param>
        /// <returns></returns>
        public bool Start(IPAddress HostIP)
		{
			bool ret = false;
			try
			{
				myIP = HostIP;
				EndAll = false;

				bool tcplstnbound = false;
                // Tries ports upward until one binds; if none below 12988 binds, or MasterPort is
                // already 12988 or higher, Start returns false.
                while (!tcplstnbound && myPort < 12988)
                {
                    try
                    {
                        mtcpLsn = new TcpListener(myIP, myPort);
                        mtcpLsn.Start(); //an diesem Port wird lauscht.
                        tcpThd = new Thread(new ThreadStart(WaitingForClient));
                        tcpThd.Start();
                        tcplstnbound = true;
                        ret = true;
                    }
                    catch
                    {
                        myPort++;
                    }
                }
			}
			catch
			{
				ret = false;
			}
			return ret;
		}
        /// <summary>
        /// Waits for clients requests
        /// </summary>
		public void WaitingForClient()
		{
			while(!EndAll)
			{
				try
				{
					// Throws once Stop has stopped the listener, which leaves the loop.
					TcpSock = mtcpLsn.AcceptSocket();
				}
				catch (Exception e)
				{
					string x = e.Message;
					break;
				}
				try
				{
					bool isSyntaxOK = false;
					//BEGIN HANDSHAKE --------------------------------------------------------------------------
					bool bUseTcp = false;

					MPSession Session = new MPSession(false);

					// A timeout of 0 makes ReadString do a plain blocking receive.
					string sRet = LowerTcp.ReadString(TcpSock,0);

					// Expects "handshake:flag:name", for example "<handshake_string>:1:guest",
					// which gives TCP mode and session and visitor name "guest"; fewer than three
					// fields is rejected.
					string[] Parameter = sRet.Split(':');
					if(Parameter.Length >= 3)
					{
						if(Parameter[0].Equals(GFConsts.handshake_string))
						{
                            if (Parameter[1].Equals("1"))
                            {
                                bUseTcp = true;
                            }

                            Session.GameType = myMP.MPCurrentSession.GameType;
                            Session.isWeb = bUseTcp;

							Session.SessionName = Parameter[2];
							Session.HostIPs = new IPAddress[1];
							Session.HostIPs[0] = ((IPEndPoint)TcpSock.RemoteEndPoint).Address;
							// The host's player list is only told about the session while no game
							// is running.
							if(MPHostPlayerList != null && !myMP.isRunning)
							{
                                MPHostPlayerList(ListCommands.Add, Session);
                            }
							isSyntaxOK = true;
						}
					}
					if(!isSyntaxOK)
					{
						LowerTcp.SendString(TcpSock,"0");
						TcpSock.Close();
					}
					else
					{
                        MPPlayers visitor = new MPPlayers();

                        visitor.Session = Session;
                        visitor.VisitorName = Parameter[2];
                        visitor.ConnectionSocket = TcpSock;
                        visitor.useTcp = bUseTcp;

                        while (this.myMP.Visitors.Contains(connectId))
                        {
                            connectId++;
                        }

                        // The client learns its ID before it is added to Visitors.
                        LowerTcp.SendString(TcpSock, connectId.ToString());

                        //wenn wir angenommen worden sind, dann starte auch die Kommunikation

                        myMP.Visitors.Add(connectId, visitor);
                        if (visitor.useTcp)
                        {
                            visitor.myNetHelper = new NetHelper(myMP, visitor.useTcp, TcpSock);
                            // NetHelper.Start uses the port only in UDP mode, so for this TCP
                            // visitor it is only passed along.
                            visitor.myNetHelper.Start(myPort, connectId);
                        }
                        //THIS IS ONLY FOR JOINING LATER --------------------------------------------------
                        if (this.myMP.isRunning && this.myMP.MPChanged != null)
                        {
                            // Built with the new visitor's connect ID so the game loop can handle
                            // a late join like any other incoming telegram.
                            MPTelegram Telegram = new MPTelegram(connectId);
                            Telegram.TelegramType = TelegramTypes.Join;
                            //INSERT THIS TELEGRAM INTO THE NETWORK QUEUE

                            lock (myMP.InTelegramQue)
                            {
                                myMP.InTelegramQue.Enqueue(Telegram);
                            }
                            Telegram = null;
                        }
					}
				}
				catch
				{
					// Any failure during the handshake drops this caller, and the loop goes on
					// accepting.
					TcpSock.Close();
				}
			}
		}
	}
}
