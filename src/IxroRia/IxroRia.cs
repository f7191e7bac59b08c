/*
 * Defines the records that game peers exchange, and the logic that builds and orders a session's
 * host addresses. MPTelegram wraps any message body, such as a move, layout, sync or score update,
 * with a type and routing IDs. MPSession fills its address list from the DNS entry of the local
 * host name, leaving out IPv6 and 127.x loopback addresses. SortIPs then moves addresses whose
 * first octet is 192 or 169 to the front, or to the back for web sessions. IPInRange loads this
 * machine's own addresses on its first call and checks a host address against them. MPPlayers ties
 * a session to a socket, and players compare equal when their sessions do.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Net;
using System.Net.Sockets;

namespace IxroRia
{
	/// <summary>
    /// Constants used by the Game Framework
    /// </summary>
    public class GFConsts
    {
        public const int MasterPort = 12978;
        public const int BroadCastPort = 12977;
        public const string handshake_string = "PJV410";

        public const string DEV_DESKTOPPC = "{A0E8EE25-D5E3-4e2a-86EC-7E1ACF1EDEF9}";
        public const string DEV_POCKETPC = "{A7F6D962-E273-4109-9832-618897B41C24}";
        public const string DEV_SMARTPHONE = "{910407D4-5B0B-40a5-ABE3-6B7EE9755F2D}";
        public const string DEV_OEM = "{2BAF8643-5859-4b60-8AF1-BD4604E23855}";
	}

    /// <summary>
    /// Holds Info about all Players in a MultiPlayer Session
    /// </summary>
    public class MPPlayersInfo
    {
        public byte NumPlayers;
        public MPPlayerInfo[] Player;
    }

    /// <summary>
    /// Holds Info about a specific Player
    /// </summary>
    public class MPPlayerInfo
    {
        public byte ID;
        public string Name = "";
        public long Score;
        public bool isAlive = true;
    }

    /// <summary>
    /// Describes the move for another player
    /// </summary>
    public class MPMoveInfo
    {
        public byte MoveType;
        public byte MoveDirection;
        public byte PosX; // destination position 
        public byte PosY; // destination position 
    }

    /// <summary>
    /// Holds the Master Layout so that
    /// clients know where to arrange the
    /// stones
    /// </summary>
    public class MPTilesInfo
    {
        public byte LayoutX;
        public byte LayoutY;
        public byte CurrentLevel;
        public int SecondsAllowed; // must be int!
        public byte[] Tiles;
    }

    public class MPSyncTelegram
    {
        public int SecondsAllowed; // must be int!
        public bool[] Selected;
        public bool[] Marked;
        public byte[] StoneNr;
    }

    public class MPScoreUpdate
    {
        public byte NumPlayers;
        public long[] Score;
    }


    /// <summary>
    /// Central game message structure
    /// for messages received from server and other clients
    /// </summary>
    public class MPTelegram
    {
        public TelegramTypes TelegramType;
        public bool IsEvent;

        public byte[] TransactionID;
        public byte OriginatorID;
        public byte DestinationID;
        public int  TelegramNo;

        public object Body;

        /// <summary>
        /// Only OriginatorID is set here, so TelegramNo and DestinationID start at 0 and
        /// TransactionID and Body start as null until the sender fills them.
        /// </summary>
        public MPTelegram(byte VisitorID)
        {
            this.OriginatorID = VisitorID;
        }
    }

    /// <summary>
    /// Describes a multiplayer session and its host addresses.
    /// </summary>
    public class MPSession
    {
        /// <summary>
        /// The constructor assigns the same port again, so the port stays MasterPort however the
        /// object is built.
        /// </summary>
        public int HostPort = GFConsts.MasterPort;
        public IPAddress[] HostIPs;
        public IPAddress HIP;

        public string SessionName;
        public byte GameType;
        public bool isWeb = true;
        public bool isRunning;

        public Guid SessionID;
        public string PlatformGUID;
        
        public int PlayerCnt;

        /// <summary>
        /// Cache of this machine's own addresses, filled on the first IPInRange call and reused
        /// after that.
        /// </summary>
        private IPAddress[] myIPs;

        /// <summary>
        /// With InitIPs false, HostIPs stays null, so HasIP reports false until SortIPs fills the
        /// list.
        /// </summary>
        public MPSession(bool InitIPs)
        {
            if (InitIPs) GetIPs(ref HostIPs);
            HostPort = GFConsts.MasterPort;
            PlayerCnt = 1;
        }

        public bool HasIP()
        {
            if (HostIPs == null)
                return false;
            else
                return true;
        }
        
        /// <summary>
        /// returns true if this is a segment that is accepted as local
        /// only IPs of type 192 and 169 are considered
        /// </summary>
        /// <param name="seg"></param>
        /// <returns></returns>
        private static bool IsPrivateSegment(byte seg)
        {
            // Only the first octet is tested, so 192.x and 169.x give true while 10.x or 172.x
            // give false and count like public addresses.
            bool flag = false;

            if (seg == 192 || seg == 169)
                flag = true;

            return flag;
        }

        /// <summary>
        /// Split the IP into its four segments
        /// </summary>
        /// <param name="tip">server host IP</param>
        /// <returns></returns>
        private static byte[] GetIPSegs(IPAddress tip)
        {
            string ip = tip.ToString();
            string[] ips = ip.Split(new Char[] { '.' });
            byte[] bips = new byte[ips.Length];

            for (int i = 0; i < ips.Length; i ++)
            {
                bips[i] = Byte.Parse(ips[i]);
            }

            return bips;
        }

        /// <summary>
        /// returns true if the Host IP is in range
        /// </summary>
        /// <param name="idx"></param>
        /// <returns></returns>
        public bool IPInRange(int idx)
        {
            bool flag = false;
            byte[] hip = GetIPSegs(HostIPs[idx]); // host ip segmented into bytes

            if (myIPs == null)
                GetIPs(ref myIPs);

            // only if a local IP avail: check if both host and visitor are local IPs
            if (IsPrivateSegment(hip[0]))
            {
                for (int i = 0; i < myIPs.Length; i++)
                {
                    byte[] mip = GetIPSegs(myIPs[i]); // own ip segmented into bytes

                    // The flag is never reset, so one own private address with the same first
                    // octet is enough.
                    if (IsPrivateSegment(mip[0]))
                        if (hip[0].Equals(mip[0]))
                            flag = true;
                }
            }
            else
                flag = true;

            return flag;
        }

        /// <summary>
        /// Sort IPs to try the local ones first
        /// This method is important for WiFi connections
        /// </summary>
        /// <returns></returns>
        public bool SortIPs()
        {
            // With no host list set, the session takes this machine's own addresses as its host
            // list.
            if (!this.HasIP()) 
                GetIPs(ref HostIPs);

            int[] keys = new int[HostIPs.Length];
            int local = 1;

            if (this.isWeb) local = 3;

            for (int i = 0; i < HostIPs.Length; i++)
            {
                byte[] hip = GetIPSegs(HostIPs[i]);

                // private addresses go first, or last for web sessions
                if (IsPrivateSegment(hip[0])) keys[i] = local;
                else keys[i] = 2;
            }

            // An exchange sort that compares each position with every later one; keys and
            // addresses are swapped together so every rank stays with its address.
            for (int i = 0; i < HostIPs.Length; i++) 
            {
                for (int j = i; j < HostIPs.Length; j++)
                {
                    if (keys[i] > keys[j])
                    {
                        int key = keys[i];
                        keys[i] = keys[j]; // switch 
                        keys[j] = key;
 
                        IPAddress addr = HostIPs[i]; // switch 
                        HostIPs[i] = HostIPs[j];
                        HostIPs[j] = addr;
                    }
                }
            }

            // The result is always true, whatever the list held.
            return true;
        }

        /// <summary>
        /// Get IP list from local name
        /// </summary>
        /// <param name="ips"> list of IP addresses </param>
        /// <returns></returns>
        private static bool GetIPs(ref IPAddress[] ips)
        {
            bool flag = false;

            try
            {
                // An array that is already filled is kept untouched, which is why HostIPs and
                // myIPs are resolved only once.
                if (ips != null) return true;

                String hostname = Dns.GetHostName();
                IPHostEntry ipEntry;

                IPAddress[] myips;

                ipEntry = Dns.Resolve(hostname);

                // Sized for every resolved address, but only the first j entries are filled; they
                // are copied into an array of exact length at the end.
                myips = new IPAddress[ipEntry.AddressList.Length];

                // sieve out IP V6
                int j = 0;

                foreach (IPAddress ip in ipEntry.AddressList) 
                {
                    // The address family and InterNetworkV6 are compared by their names as text.
                    if (!ip.AddressFamily.ToString().Equals(ProtocolFamily.InterNetworkV6.ToString())) 
                    {
                        // do not use loopback addresses (127.)
                        byte[] bip = GetIPSegs(ip);
                        // The flag becomes true only when at least one address is kept. If every
                        // address is IPv6 or loopback, ips ends as an empty array and the result
                        // is false.
                        if (bip[0] != 127) 
                        {
                            myips[j] = ip;
                            j++;
                            flag = true;
                        }
                    }
                }

                ips = new IPAddress[j];

                for (int i = 0; i < j; i++)
                {
                    ips[i] = myips[i];
                }

            }
            catch (Exception ex)
            {
                // A resolution failure ends up here, and the flag as set so far is returned.
                string str = ex.Message;
            }

            return flag;
        }

        /// <summary>
        /// Two sessions are equal when game type, port and the web flag match and they have as many
        /// host addresses, agreeing one by one as text. Order counts, so the same addresses sorted
        /// differently are unequal. Name, ID and player count are not compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            MPSession o = (MPSession)obj;

            if (this.GameType == o.GameType && this.HostPort == o.HostPort && this.isWeb == o.isWeb)
            {
                if (HostIPs.Length != o.HostIPs.Length) return false;
                for (int i = 0; i < o.HostIPs.Length; i++)
                    if (!HostIPs[i].ToString().Equals(o.HostIPs[i].ToString())) return false;

                return true;
            }

            return false;
        }
 
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            // GameType is cast to the enum only for display.
            string ret = string.Format("{0} {1}", this.SessionName, (WelvaLio.MPGameTypes)this.GameType);
            if (this.isWeb) ret += " (WEB)";

            return ret;
        }
    }

    public class MPPlayers
    {
        public bool isDeleted;
        public bool useTcp;

        public bool isAlive = true;
        public MPSession Session;
        public String VisitorName;
        public Socket ConnectionSocket;
        public NetHelper myNetHelper;

        /// <summary>
        /// Players are equal when their sessions are; name, socket and flags are ignored.
        /// </summary>
        public override bool Equals(object obj)
        {
            MPSession o = ((MPPlayers)obj).Session;

            if (this.Session.Equals(o)) return true;

            return false;
            
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

    }

}
