/*
 * Runs a real host and a real visitor JCMultiPlayer in one process over the loopback address, and
 * checks what crosses between them: the join, a dealt layout, a move, a score update and the
 * leave. Both sides get the same session GUID string and loopback HostIPs before anything starts.
 * Each telegram is read back by polling the receiving side's in-queue with WaitFor, so every
 * exchange is asynchronous and bounded by a timeout. Two more tests hold a port with an exclusive
 * UDP socket to see how the server start and the LAN scan behave when their port is busy.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using IxroRia;
using Xunit;

namespace WelvaLio.Tests
{
	/// <summary>
	/// Challenge mode through JCMultiPlayer: a host and a visitor on 127.0.0.1 only.
	/// </summary>
	public class ChallengeTests
	{
		/// <summary>
		/// Polls the in-queue up to 500 times with 10 ms sleeps, about five seconds in all, and
		/// returns the first telegram of the wanted type, or null on timeout. Telegrams of other
		/// types are dequeued and dropped, so a later WaitFor will not find them.
		/// </summary>
		static MPTelegram WaitFor(JCMultiPlayer mp, TelegramTypes type)
		{
			for (int i = 0; i < 500; i++)
			{
				lock (mp.InTelegramQue)
				{
					while (mp.InTelegramQue.Count > 0)
					{
						MPTelegram t = (MPTelegram)mp.InTelegramQue.Dequeue();
						if (t.TelegramType == type) return t;
					}
				}
				Thread.Sleep(10);
			}
			return null;
		}

		[Fact]
		public void HostDealsLayoutVisitorMovesAndLeaves()
		{
			IPAddress[] loop = new IPAddress[] { IPAddress.Loopback };
			// Synchronized because the host's list callback fills it, and that callback may run
			// apart from the test's thread.
			ArrayList listed = ArrayList.Synchronized(new ArrayList());
			JCMultiPlayer host = new JCMultiPlayer(delegate { }, "{6B7AB1CC-B356-44C8-BF4B-CE1C7C8B2C2E}");
			JCMultiPlayer visitor = new JCMultiPlayer(delegate { }, "{6B7AB1CC-B356-44C8-BF4B-CE1C7C8B2C2E}");
			host.MPCurrentSession.HostIPs = loop;
			visitor.MPCurrentSession.HostIPs = loop;
			try
			{
				Assert.True(host.StartServer(delegate(ListCommands c, MPSession s) { if (c == ListCommands.Add) listed.Add(s.SessionName); }));

				// a session without addresses is refused and leaves the visitor its own session
				MPSession none = new MPSession(false);
				// Connect returns an empty string on success and a message otherwise; a refused
				// connect must not replace the visitor's own session with the one passed in.
				Assert.NotEqual("", visitor.Connect(none, "Visitor"));
				Assert.NotSame(none, visitor.MPCurrentSession);

				// the session as the web lobby hands it over
				MPSession session = new MPSession(false);
				session.HostIPs = loop;
				Assert.Equal("", visitor.Connect(session, "Visitor"));
				// The first visitor is given id 1, which is also its byte key in the host's
				// Visitors table below.
				Assert.Equal(1, visitor.VisitorID);
				// The host registers the visitor asynchronously, so the test waits up to about two
				// seconds.
				for (int i = 0; i < 200 && host.Visitors.Count == 0; i++) Thread.Sleep(10);
				Assert.Contains("Visitor", listed.ToArray());
				Assert.Equal("Visitor", ((MPPlayers)host.Visitors[(byte)1]).VisitorName);

				// the host deals its layout to all
				host.isRunning = true;
				MPTelegram tele = new MPTelegram(host.VisitorID);
				tele.TelegramType = TelegramTypes.LevelLayout;
				MPTilesInfo ti = new MPTilesInfo();
				ti.LayoutX = 18; ti.LayoutY = 8; ti.CurrentLevel = 3; ti.SecondsAllowed = 300;
				// 144 tiles fill the 18 by 8 layout; i % 37 gives values 0 to 36, so the whole
				// array is compared in content and order.
				ti.Tiles = new byte[144];
				for (int i = 0; i < ti.Tiles.Length; i++) ti.Tiles[i] = (byte)(i % 37);
				tele.Body = ti;
				host.Add2OutQues(tele);
				MPTelegram got = WaitFor(visitor, TelegramTypes.LevelLayout);
				Assert.NotNull(got);
				Assert.Equal(ti.Tiles, ((MPTilesInfo)got.Body).Tiles);
				Assert.Equal(18, ((MPTilesInfo)got.Body).LayoutX);

				// a pair selected by the visitor reaches the host with the visitor's id
				tele = new MPTelegram(visitor.VisitorID);
				tele.TelegramType = TelegramTypes.Move;
				MPMoveInfo mo = new MPMoveInfo();
				mo.MoveType = (byte)MoveTypes.Select; mo.PosX = 5; mo.PosY = 2;
				tele.Body = mo;
				visitor.Add2OutQues(tele);
				got = WaitFor(host, TelegramTypes.Move);
				Assert.NotNull(got);
				// The id given to the MPTelegram constructor on the visitor side arrives on the
				// host as OriginatorID.
				Assert.Equal(1, got.OriginatorID);
				Assert.Equal(5, ((MPMoveInfo)got.Body).PosX);

				// scores reach the visitor
				tele = new MPTelegram(host.VisitorID);
				tele.TelegramType = TelegramTypes.ScoreUpdate;
				MPScoreUpdate su = new MPScoreUpdate();
				// 70000 does not fit in 16 bits, so the compare would catch scores cut down in
				// transit.
				su.NumPlayers = 2; su.Score = new long[] { 70000, 15 };
				tele.Body = su;
				host.Add2OutQues(tele);
				got = WaitFor(visitor, TelegramTypes.ScoreUpdate);
				Assert.NotNull(got);
				Assert.Equal(su.Score, ((MPScoreUpdate)got.Body).Score);

				// the leaving visitor is marked not alive on the host
				visitor.ShutDown();
				got = WaitFor(host, TelegramTypes.Leave);
				Assert.NotNull(got);
				Assert.Equal(1, got.OriginatorID);
				// isAlive may change after the Leave telegram is queued, so it gets its own wait
				// of up to two seconds.
				for (int i = 0; i < 200 && ((MPPlayers)host.Visitors[(byte)1]).isAlive; i++) Thread.Sleep(10);
				Assert.False(((MPPlayers)host.Visitors[(byte)1]).isAlive);
			}
			finally
			{
				// Runs even after the visitor's ShutDown above, so both sides are stopped
				// whichever assert fails.
				visitor.ShutDown();
				host.ShutDown();
			}
		}

		[Fact]
		public void AHostWhoseOwnNetworkHelperCannotStartListensNoMore()
		{
			JCMultiPlayer host = new JCMultiPlayer(delegate { }, "{6B7AB1CC-B356-44C8-BF4B-CE1C7C8B2C2E}");
			host.MPCurrentSession.HostIPs = new IPAddress[] { IPAddress.Loopback };
			using (Socket taken = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
			{
				taken.ExclusiveAddressUse = true; // the port is in use by another program
				taken.Bind(new IPEndPoint(IPAddress.Loopback, GFConsts.MasterPort));
				try
				{
					// With the UDP port MasterPort held exclusively, StartServer must report
					// false, and a TCP connect to the same port number must be refused, showing no
					// listener was left open.
					Assert.False(host.StartServer(delegate { }));
					Assert.Throws<SocketException>(() => new TcpClient().Connect(IPAddress.Loopback, GFConsts.MasterPort));
				}
				finally
				{
					host.ShutDown();
				}
			}
		}

		[Fact]
		public void ALanScanWhosePortWasTakenStartsOnceItIsFree()
		{
			JCMultiPlayer visitor = new JCMultiPlayer(delegate { }, "{6B7AB1CC-B356-44C8-BF4B-CE1C7C8B2C2E}");
			using (Socket taken = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
			{
				taken.ExclusiveAddressUse = true; // the broadcast port is in use by another program
				taken.Bind(new IPEndPoint(IPAddress.Any, GFConsts.BroadCastPort));
				// While another socket holds BroadCastPort exclusively, the SocketException from
				// ScanForBroadcast reaches the caller.
				Assert.Throws<SocketException>(() => visitor.Lobby.ScanForBroadcast(delegate { }, false));
			}
			try
			{
				// The same Lobby scans again once the blocking socket is disposed; the failed
				// first call must not stop this one from starting.
				visitor.Lobby.ScanForBroadcast(delegate { }, false);
				using (Socket other = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
				{
					other.ExclusiveAddressUse = true;
					// An exclusive bind now fails, which shows the scan holds the broadcast port.
					Assert.Throws<SocketException>(() => other.Bind(new IPEndPoint(IPAddress.Any, GFConsts.BroadCastPort)));
				}
			}
			finally
			{
				visitor.Lobby.StopListen();
			}
		}
	}
}
