/*
 * Moves telegrams over one connection with two threads: a receiving thread that parses incoming
 * bytes into myMP.InTelegramQue and a sending thread that drains this instance's OutTelegramQue.
 * Over TCP every telegram travels as a fixed 512-byte block through LowerTcp, and over UDP as a
 * single datagram. The receiving thread answers Ping with Pong and, on the host, relays other
 * traffic to the remaining visitors through myMP.Add2OutQues. A host in UDP mode fans each
 * outgoing telegram out to all visitors. Start must run before queued telegrams are sent; Stop
 * closes the sockets, which ends the receiving thread, and it then calls CloseTheThread.
 */
using System;
using System.Threading;
using System.Net.Sockets;
using System.Collections;
using System.Net;

namespace IxroRia
{
	/// <summary>
	/// Erledigt den Telegrammversand und empfang sowohl des Hosts als auch des Clients
	/// </summary>
	public class NetHelper
	{
		private byte MyID;
		/// <summary>
		/// True until Start runs; both worker loops run only while it is false.
		/// </summary>
		private bool EndAll = true;

		private JCMultiPlayer myMP;

		private Socket ConnectionSocket;
        private UdpClient udp_reciever;
        private UdpClient udp_sender;
        private bool bUseTcp = true;
        public NetHelper(JCMultiPlayer pMP,bool useTcp, Socket pSock)
		{
            bUseTcp = useTcp;
            ConnectionSocket = pSock;
            myMP = pMP;
			OutTelegramQue = new Queue();
		}

		private Thread thread_receive ;
		private Thread thread_send;
		private Queue OutTelegramQue;

		private int intTelRec;
		private int intTelSent;
        /// <summary>
        /// Startet den Net-Helfer mit der Angegebenen Port-Nummer und
        /// weist ihm eine Identifikations Nummer zu
        /// </summary>
        /// <param name="Port"></param>
        /// <param name="ID"></param>
        /// <returns></returns>
		public bool Start(int Port, byte ID)
		{
			bool ret = false;
			try
			{
				MyID = ID;
                if (!bUseTcp)
                {
                    udp_sender = new UdpClient();
                    // The receiver binds to Port, while the sender uses any free local port.
                    udp_reciever = new UdpClient(Port);

                }
				EndAll = false;
				thread_receive = new Thread(new ThreadStart(NetReceivingThrd));
				thread_receive.Start();

				thread_send = new Thread (new ThreadStart (NetSendingThrd));
				thread_send.Start ();
				ret = true;
			}
			catch (Exception e)
			{
				string s;
				s = e.Message;
			}
			return ret;
		}
        /// <summary>
        /// Stoppt den Net-Helfer
        /// </summary>
        /// <returns></returns>
		public bool Stop()
		{
			try
			{
				// Closing the socket makes a blocked receive throw or return 0, which ends the
				// receiving thread; errors while closing are ignored and Stop always returns true.
				EndAll = true;
                if (ConnectionSocket != null)
                {
                    ConnectionSocket.Close();
                }
                if (!bUseTcp)
                {
                    if (udp_reciever != null)
                    {
                        udp_reciever.Close();
                    }
                    if (udp_sender != null)
                    {
                        udp_sender.Close();
                    }
                }
			}
			catch
			{
			}
			return true;
		}
        /// <summary>
        /// adds a telegram to the out queue
        /// </summary>
        /// <param name="pTele"></param>
		public void Add2Que(MPTelegram pTele)
		{
			// Locked because the sending thread dequeues from the same queue.
			lock (OutTelegramQue)
			{
				OutTelegramQue.Enqueue(pTele);
			}
		}

        /// <summary>
        /// thread for receiving telegrams
        /// </summary>
        public void NetReceivingThrd()
		{
            IPEndPoint RemoteIpEndPoint = null;
            if (!this.bUseTcp)
            {
                // Receive fills this with the sender's address on every datagram.
                RemoteIpEndPoint = new IPEndPoint(IPAddress.Any, 0);
            }
            int l = 0;

			while(!EndAll)
			{
				try
				{
                    // Only the first 512 bytes are filled in TCP mode, since ReadBytes reads fixed
                    // blocks; l is 512 for a full block or 0 on close.
                    Byte[] b=new byte[1024];
                    if (bUseTcp)
                    {
                        l = LowerTcp.ReadBytes(ConnectionSocket, b);
                    }
                    else
                    {
                        b = udp_reciever.Receive(ref RemoteIpEndPoint);
                        l = b.Length;
                    }
					// A closed TCP connection (0 bytes) ends the loop.
					if(l > 0 )
					{
						MPTelegram Telegram = new MPTelegram(0);

						if(Packet.ByteToTelegram(b,ref Telegram))
						{
							// The Pong is queued for the sender, and the Ping itself is still
							// passed on to the game queue below.
							if(Telegram.TelegramType == TelegramTypes.Ping)
							{
								MPTelegram pong = new MPTelegram(MyID);
								pong.TelegramType = TelegramTypes.Pong;
								pong.DestinationID = Telegram.OriginatorID;
								Add2Que(pong);
							}
							// Numbers received telegrams in arrival order for this connection.
							Telegram.TelegramNo = intTelRec;
							intTelRec  += 1;
							
							lock(myMP.InTelegramQue)
							{ 
								myMP.InTelegramQue.Enqueue(Telegram);
							}
							if(myMP.isHost)
							{
								// Ping, Pong and Waiting are answered or handled locally and never
								// relayed to other visitors.
								if(Telegram.TelegramType != TelegramTypes.Ping
									&& Telegram.TelegramType != TelegramTypes.Pong
									&& Telegram.TelegramType != TelegramTypes.Waiting)
								{
									MPTelegram Telegram2 = new MPTelegram(MyID);
									// Parsing the bytes again gives the relay its own object apart
									// from the one in InTelegramQue; ByteToTelegram replaces the
									// MyID originator with the sender's ID, so the fan-out can
									// skip the sender.
									Packet.ByteToTelegram(b,ref Telegram2);
									myMP.Add2OutQues(Telegram2);
								}
							}
							
							if(Telegram.IsEvent)
								myMP.MPChanged();
						}
					}
					else
						break;
				}
				catch(Exception e)
				{
					string s = e.Message;
					break;
				}
				
			}
			// Runs after any exit from the loop, including errors, so the multiplayer object can
			// remove this connection.
			myMP.CloseTheThread(MyID,false);
		}

        /// <summary>
        /// thread for sending telegrams
        /// </summary>
		private void NetSendingThrd()
		{
			while(!EndAll)
			{
				MPTelegram Telegram = null;
				// Drains everything queued, then sleeps 1 ms before polling again.
				while (this.OutTelegramQue!= null && this.OutTelegramQue.Count >0) 
				{
					lock (OutTelegramQue)
					{
						Telegram = (MPTelegram) this.OutTelegramQue.Dequeue();
					}
					NetSendUpdateTo(Telegram);
				}
				Thread.Sleep(1);
			}
		}

        /// <summary>
        /// Sends a telegram to a connection socket
        /// </summary>
        /// <param name="OutTelegram"></param>
        /// <returns></returns>
        public bool NetSendUpdateTo(MPTelegram OutTelegram)
        {
            bool ret = true;
            // A UDP host has no single peer, so the telegram goes to every visitor instead.
            if (this.myMP.isHost && !this.bUseTcp)
            {
                ret = this.NetSendDataToAllClient(OutTelegram);
            }
            else
            {
                // Without a connected socket nothing is sent, and the result stays true.
                if (this.ConnectionSocket != null && this.ConnectionSocket.Connected)
                {
                    lock (OutTelegram)
                    {
                        byte[] bSend = new byte[1024];
                        try
                        {
                            // The sent counter is stamped on the object only; TelegramToBytes does
                            // not write TelegramNo into the bytes.
                            OutTelegram.TelegramNo = this.intTelSent;
                            this.intTelSent += 1;
                            int iBytes = Packet.TelegramToBytes(bSend, OutTelegram);
                            if (this.bUseTcp)
                            {
                                // Sends 512 bytes of the 1024-byte buffer regardless of iBytes, to
                                // match the fixed block size ReadBytes expects.
                                LowerTcp.SendBytes(this.ConnectionSocket, bSend);
                            }
                            else
                            {
                                // Clients send UDP to the session host's address and port.
                                IPEndPoint sendPoint = new IPEndPoint(myMP.MPCurrentSession.HIP, myMP.MPCurrentSession.HostPort);
                                udp_sender.Send(bSend, iBytes, sendPoint);
                            }
                        }
                        catch (Exception e)
                        {
                            string s = e.Message;
                            ret = false;
                        }
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// Sends a Telegram to a specific or all client sockets
        /// </summary>
        /// <param name="OutTelegram"></param>
        /// <returns></returns>
		private bool NetSendDataToAllClient(MPTelegram OutTelegram)
		{
			bool ret = true;
			lock (OutTelegram)
			{
				byte destId=OutTelegram.DestinationID;
				byte[] bSend = new byte[1024];
			    int iBytes = Packet.TelegramToBytes(bSend,OutTelegram);
			    // A DestinationID above 0 addresses one visitor; 0 means all alive visitors.
			    if (destId > 0)
			    {
                    Socket Sock = ((MPPlayers)myMP.Visitors[destId]).ConnectionSocket;
                    if (!NetHostSendTo(Sock, bSend, iBytes,((MPPlayers)myMP.Visitors[destId]).useTcp))
                        {
                        this.myMP.CloseTheThread(destId, false);
                        ret = false;
                    }
			    }
			    else
			    {
				    if(myMP.Visitors != null)
				    {
					    foreach(byte id in myMP.Visitors.Keys)
					    {
						    MPPlayers player = (MPPlayers)myMP.Visitors[id];
						    if(player.isAlive)
						    {
							    // The originator is skipped; on the first failed send that visitor
							    // is closed and the loop stops, so visitors after it in Keys order
							    // do not receive this telegram.
							    Socket Sock = player.ConnectionSocket;
							    //make sure old sender is omitted
                                if (id != OutTelegram.OriginatorID && !NetHostSendTo(Sock, bSend, iBytes, player.useTcp))
                                    {
								    this.myMP.CloseTheThread(id,false);
								    ret = false;
								    break;
							    }
						    }
					    }
				    }
			    }
            }
            return ret;
        }
        /// <summary>
        /// Sends a packet to an Socket
        /// </summary>
        /// <param name="pSock"></param>
        /// <param name="bytes"></param>
        /// <param name="len"></param>
        /// <param name="tuseTcp"></param>
        /// <returns></returns>
        private bool NetHostSendTo(Socket pSock, byte[] bytes, int len, bool tuseTcp)
        {//leave out it if protocol mismatches
            // A visitor using the other protocol is skipped and counts as success.
            if (tuseTcp != bUseTcp)
            {
                return true;
            }
            bool ret = true;
            
            if (pSock.Connected)
            {
                try
                {
                    if (bUseTcp)
                    {
                        LowerTcp.SendBytes(pSock, bytes);
                    }
                    else
                    {
                        // UDP to a visitor goes to its remote address on HostPort + 1, e.g.
                        // HostPort 12000 sends to port 12001.
                        IPEndPoint pTo = new IPEndPoint(((IPEndPoint)pSock.RemoteEndPoint).Address, myMP.MPCurrentSession.HostPort + 1);
                        udp_sender.Send(bytes, len, pTo);
                    }
                }
                catch (Exception e)
                {
                    string s = e.Message;
                    ret = false;
                }
            }
            else
            {
                ret = false;
            }

            return ret;
        }
	}
}
