/*
 * Checks the multiplayer wire layer on its own. Packet writes telegrams and session announcements
 * into byte buffers and reads them back, and cut or foreign buffers are refused. Session address
 * lists are ordered and matched against the machine's own addresses. LowerTcp strings and frames
 * cross a real loopback connection. Every input is built in the test itself, and the tcp test
 * closes its sockets and stops its listener in a finally block.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using IxroRia;
using Xunit;

namespace WelvaLio.Tests
{
	/// <summary>
	/// The rules the challenge mode rests on: telegram and session bytes, host address order, tcp framing.
	/// </summary>
	public class MultiPlayerRulesTests
	{
		/// <summary>
		/// Serializes into a buffer twice the allowed size and requires the written length to be
		/// between 1 and 512 bytes. It then parses the bytes and compares the header fields, and
		/// returns the parsed telegram so the caller can check the body.
		/// </summary>
		static MPTelegram RoundTrip(MPTelegram tele)
		{
			byte[] b = new byte[1024];
			int len = Packet.TelegramToBytes(b, tele);
			Assert.True(len > 0 && len <= 512);
			// The parser fills this blank telegram by reference, so the equality checks below show
			// that the type, originator and event flag came from the bytes.
			MPTelegram back = new MPTelegram(0);
			Assert.True(Packet.ByteToTelegram(b, ref back));
			Assert.Equal(tele.TelegramType, back.TelegramType);
			Assert.Equal(tele.OriginatorID, back.OriginatorID);
			Assert.Equal(tele.IsEvent, back.IsEvent);
			return back;
		}

		[Fact]
		public void TelegramsKeepTheirBodiesAndCutOnesAreRefused()
		{
			MPTelegram t = new MPTelegram(2);
			t.TelegramType = TelegramTypes.PlayerInfo;
			t.IsEvent = true;
			MPPlayersInfo pi = new MPPlayersInfo();
			pi.NumPlayers = 2;
			pi.Player = new MPPlayerInfo[] { new MPPlayerInfo(), new MPPlayerInfo() };
			// A score above 65535 shows the score field is not cut to 16 bits on the way through.
			pi.Player[0].Name = "Host"; pi.Player[0].Score = 123456;
			pi.Player[1].ID = 1; pi.Player[1].Name = "Visitor"; pi.Player[1].isAlive = false;
			t.Body = pi;
			MPPlayersInfo pb = (MPPlayersInfo)RoundTrip(t).Body;
			Assert.Equal("Visitor", pb.Player[1].Name);
			Assert.False(pb.Player[1].isAlive);
			Assert.Equal(123456, pb.Player[0].Score);

			// the biggest layout and its sync (18 x 8) fit into one frame
			t = new MPTelegram(0);
			t.TelegramType = TelegramTypes.Sync;
			MPSyncTelegram sy = new MPSyncTelegram();
			sy.SecondsAllowed = 600;
			// Each array has 144 entries, one per cell of 18 x 8. The marks at indexes 3, 140 and
			// 143 sit near both ends, so a shifted or shortened array fails the comparisons.
			sy.Marked = new bool[144]; sy.Selected = new bool[144]; sy.StoneNr = new byte[144];
			sy.Marked[3] = true; sy.Selected[140] = true; sy.StoneNr[143] = 42;
			t.Body = sy;
			MPSyncTelegram sb = (MPSyncTelegram)RoundTrip(t).Body;
			Assert.Equal(600, sb.SecondsAllowed);
			Assert.Equal(sy.Marked, sb.Marked);
			Assert.Equal(sy.Selected, sb.Selected);
			Assert.Equal(sy.StoneNr, sb.StoneNr);

			t = new MPTelegram(1);
			t.TelegramType = TelegramTypes.Move;
			MPMoveInfo mo = new MPMoveInfo();
			mo.MoveType = (byte)MoveTypes.Create; mo.MoveDirection = 17; mo.PosX = 9; mo.PosY = 7;
			t.Body = mo;
			MPMoveInfo mb = (MPMoveInfo)RoundTrip(t).Body;
			// MoveTypes.Create is expected as byte 5, so this also pins the enum's value on the
			// wire.
			Assert.Equal(new byte[] { 5, 17, 9, 7 }, new byte[] { mb.MoveType, mb.MoveDirection, mb.PosX, mb.PosY });

			// the answer to a ping, which has no body
			t = new MPTelegram(1);
			t.TelegramType = TelegramTypes.Pong;
			RoundTrip(t);

			// a layout cut short is refused, and so is a foreign packet
			t = new MPTelegram(0);
			t.TelegramType = TelegramTypes.LevelLayout;
			MPTilesInfo ti = new MPTilesInfo();
			ti.LayoutX = 18; ti.LayoutY = 8; ti.Tiles = new byte[144];
			t.Body = ti;
			byte[] b = new byte[1024];
			int len = Packet.TelegramToBytes(b, t);
			// Dropping the last 10 bytes of a valid layout telegram must make parsing fail instead
			// of yielding a partial tile array.
			byte[] cut = new byte[len - 10];
			Array.Copy(b, cut, cut.Length);
			MPTelegram back = new MPTelegram(0);
			Assert.False(Packet.ByteToTelegram(cut, ref back));
			// The full buffer, valid apart from its first byte, is refused, so parsing checks the
			// leading byte.
			b[0] = (byte)'X';
			Assert.False(Packet.ByteToTelegram(b, ref back));
		}

		[Fact]
		public void SessionBroadcastKeepsAddressesPortAndName()
		{
			MPSession s = new MPSession(false);
			// One private and one public-range address, so the equality checks below cover a list
			// with mixed kinds.
			s.HostIPs = new IPAddress[] { IPAddress.Parse("192.168.77.1"), IPAddress.Parse("203.0.113.9") };
			s.SessionName = "Anna";
			s.isRunning = true;
			s.PlayerCnt = 3;
			byte[] b = new byte[200];
			// The length is kept for the cut-buffer check at the end.
			int len = Packet.SessionToBytes(b, s);

			MPSession back = new MPSession(false);
			Assert.True(Packet.ByteToSession(b, back));
			Assert.Equal("Anna", back.SessionName);
			// HostPort is never set on the sent session, yet the parsed one reports
			// GFConsts.MasterPort.
			Assert.Equal(GFConsts.MasterPort, back.HostPort);
			Assert.True(back.isRunning);
			Assert.Equal(3, back.PlayerCnt);
			// isWeb is not compared through the bytes; copying it lets Equals judge the remaining
			// fields.
			back.isWeb = s.isWeb;
			Assert.Equal(s, back);

			// a host with fewer addresses is another session, either way round
			back.HostIPs = new IPAddress[] { s.HostIPs[0] };
			Assert.NotEqual(s, back);
			// Both directions are checked, so Equals must notice the shorter address array
			// whichever side holds it.
			Assert.NotEqual(back, s);

			// a telegram is no session, and a cut one is refused
			byte[] cut = new byte[len - 3];
			Array.Copy(b, cut, cut.Length);
			Assert.False(Packet.ByteToSession(cut, new MPSession(false)));
			// Writing a telegram type into byte 6 makes ByteToSession refuse the buffer.
			b[6] = (byte)TelegramTypes.Move;
			Assert.False(Packet.ByteToSession(b, new MPSession(false)));
		}

		[Fact]
		public void SortIPsTriesPrivateFirstOnLanAndLastOnWeb()
		{
			MPSession s = new MPSession(false);
			s.isWeb = false;
			s.HostIPs = new IPAddress[] { IPAddress.Parse("203.0.113.9"), IPAddress.Parse("10.1.1.1"), IPAddress.Parse("192.168.77.1"), IPAddress.Parse("169.254.3.4") };
			s.SortIPs();
			Assert.Equal(new string[] { "192.168.77.1", "169.254.3.4" }, new string[] { s.HostIPs[0].ToString(), s.HostIPs[1].ToString() });

			s.isWeb = true;
			s.SortIPs();
			Assert.Equal(new string[] { "192.168.77.1", "169.254.3.4" }, new string[] { s.HostIPs[2].ToString(), s.HostIPs[3].ToString() });
		}

		[Fact]
		public void IPInRangeNeedsAnOwnPrivateAddressForAPrivateHost()
		{
			MPSession s = new MPSession(false);
			s.HostIPs = new IPAddress[] { IPAddress.Loopback, IPAddress.Parse("203.0.113.9"), IPAddress.Parse("192.168.77.1"), IPAddress.Parse("169.254.3.4") };
			// The machine's own addresses are injected through the private field myIPs: one 10.x
			// address and 192.168.77.2. No link-local address is among them.
			typeof(MPSession).GetField("myIPs", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(s, new IPAddress[] { IPAddress.Parse("10.0.0.5"), IPAddress.Parse("192.168.77.2") });
			Assert.True(s.IPInRange(0));
			Assert.True(s.IPInRange(1));
			Assert.True(s.IPInRange(2));
			Assert.False(s.IPInRange(3));
		}

		[Fact]
		public void TcpFramingCarriesStringsAndWholeFrames()
		{
			// Port 0 lets the system choose a free port, which is read back for Connect.
			TcpListener lsn = new TcpListener(IPAddress.Loopback, 0);
			lsn.Start();
			Socket client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			Socket server = null;
			try
			{
				client.Connect(IPAddress.Loopback, ((IPEndPoint)lsn.LocalEndpoint).Port);
				server = lsn.AcceptSocket();

				LowerTcp.SendString(client, "PJV410:1:Visitor");
				Assert.Equal("PJV410:1:Visitor", LowerTcp.ReadString(server, 0));
				LowerTcp.SendString(server, "1");
				Assert.Equal("1", LowerTcp.ReadString(client, 1000));

				// a frame that the network hands over in two parts is read whole
				byte[] frame = new byte[1024];
				// Byte i holds i mod 256, so buf[255] is 255 and buf[511] is 511 mod 256 = 255.
				for (int i = 0; i < 512; i++) frame[i] = (byte)i;
				// Only the first 200 bytes go out now. The other 312 follow after 100 ms on a
				// second thread, then a whole frame is sent through SendBytes. ReadBytes must wait
				// for the rest and still return 512.
				client.Send(frame, 0, 200, SocketFlags.None);
				Thread th = new Thread(delegate() { Thread.Sleep(100); client.Send(frame, 200, 312, SocketFlags.None); LowerTcp.SendBytes(client, frame); });
				th.Start();
				byte[] buf = new byte[1024];
				Assert.Equal(512, LowerTcp.ReadBytes(server, buf));
				Assert.Equal(255, buf[255]);
				Assert.Equal(511 % 256, buf[511]);
				Assert.Equal(512, LowerTcp.ReadBytes(server, buf));
				Assert.Equal(1, buf[1]);
				th.Join();

				client.Close();
				// Once the client has closed, ReadBytes on the server returns 0 bytes.
				Assert.Equal(0, LowerTcp.ReadBytes(server, buf));
			}
			finally
			{
				client.Close();
				if (server != null) server.Close();
				lsn.Stop();
			}
		}
	}
}
