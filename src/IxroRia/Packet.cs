/*
 * Converts sessions and telegrams to byte arrays and back for the network layers. Every packet
 * begins with the ASCII bytes of GFConsts.handshake_string and a type byte, and numbers above 255
 * are written big-endian in two or three bytes. The encoders write into a buffer supplied by the
 * caller without checking its size and return the number of bytes written. The decoders check each
 * field against the array length with HasBytes and return false on a wrong prefix, wrong type or
 * short data, leaving the target object partly filled.
 */
using System;
using System.Net;
using System.Text;

namespace IxroRia
{
	/// <summary>
	/// Hilfsklasse zur Serialisierung und Deserialisierung von
	/// MPSession- und MPTelegram-Objekten
	/// </summary>
	public class Packet
	{
		/// <summary>
		/// Fügt in einem byte-Array die angegebenen Daten ein
		/// </summary>
		/// <param name="b">Zielarray</param>
		/// <param name="add_b">Einzufügendes array</param>
		/// <param name="ind">Aktuelle Stelle an der eingefügt werden soll</param>
		public static void AddBytes(byte[] b ,byte[] add_b, ref Int32 ind)
		{
			// Copies add_b into b at ind and advances ind, e.g. ind 3 with two bytes writes b[3]
			// and b[4] and leaves ind at 5.
			for(int i = 0;i < add_b.Length ;i++)
			{
				b[ind+i] = add_b[i];
			}
			ind += add_b.Length;
		}

		private static bool HasBytes(byte[] b, int ind, int cnt)
		{
			// True when cnt bytes starting at ind lie inside b, e.g. length 10, ind 8: cnt 2
			// passes (10 <= 10), cnt 3 fails.
			return cnt >= 0 && ind >= 0 && ind + cnt <= b.Length;
		}

		/// <summary>
		/// Liest Daten aus einem byte-Array in infos
		/// </summary>
		/// <param name="b">Quellarray</param>
		/// <param name="pSession">Zielinfo</param>
		/// <returns></returns>
		public static bool ByteToSession(Byte[] b,MPSession pSession)
		{
			// The prefix must match exactly, so any other text is rejected before the fields are
			// read.
			if(b == null || b.Length < (GFConsts.handshake_string.Length+2) || pSession == null)
				return false;

			int i = 0,l = 0;
			string pv = Encoding.ASCII.GetString(b,i,GFConsts.handshake_string.Length);

			if(!GFConsts.handshake_string.Equals(pv))
				return false;
			else
				i+=GFConsts.handshake_string.Length;


			// Covers the eight fixed bytes: type, telegram number, game type, running flag, two
			// port bytes, player count and IP count.
			if(!HasBytes(b,i,8))
				return false;
			TelegramTypes tt = (TelegramTypes)b[i];
			i++;
			if(tt != TelegramTypes.SessionDefinition)
				return false;

			// The telegram number byte is read past and not stored.
			byte TeleNo = b[i];
			i++;
			pSession.GameType = b[i];
			i++;
			if(b[i] == 1)
				pSession.isRunning = true;
			else
				pSession.isRunning = false;
			i++;
			// Two bytes high then low, e.g. 46 and 224 give 46*256 + 224 = 12000.
			pSession.HostPort = b[i] * 256;
			i++;
			pSession.HostPort += b[i];
			i++;
			pSession.PlayerCnt = b[i];
			i++;

			int ips = b[i]; 
			i++;
			// The array is sized from the count byte before the entries are checked, so a failure
			// can leave later entries null.
			pSession.HostIPs = new IPAddress [ips];
			for(int k = 0 ;k < ips;k++)
			{
				if(!HasBytes(b,i,1))
					return false;
				l = b[i];
				i++;
				// Each address needs at least four bytes; only the first four are used, as a
				// dotted IPv4 address.
				if(l < 4 || !HasBytes(b,i,l))
					return false;

				byte [] ba = new byte[l];
				for(int j = 0;j < l;j++)
				{
					ba[j] = b[i];
					i++;
				}
				pSession.HostIPs[k] = IPAddress.Parse(String.Format("{0}.{1}.{2}.{3}",ba[0],ba[1],ba[2],ba[3]));
			}


			
			if(!HasBytes(b,i,1))
				return false;
			l = b[i];
			i++;
			if(!HasBytes(b,i,l))
				return false;
			// A zero-length name leaves SessionName unchanged.
			if(l > 0)
			{
				pSession.SessionName = Encoding.ASCII.GetString(b,i,l);
			}

			return true;
		}

		/// <summary>
		/// Erstellt ein byte-Array aus einem _MultiPlayerSession-Objekt
		/// </summary>
		/// <param name="b">Zielarray</param>
		/// <param name="pSession">Enthält die zu schreibenden Daten</param>
		/// <returns>geschriebene Länge</returns>
		public static Int32 SessionToBytes(byte[] b, MPSession pSession)
		{
			if(pSession == null || b == null)
				return 0;

			Int32 index = 0;
			byte[] pva = Encoding.ASCII.GetBytes(GFConsts.handshake_string);
			AddBytes(b,pva,ref index); //Enter Project-Version

			// The number byte after the type is always written as 0.
			b[index] = (byte)TelegramTypes.SessionDefinition;
			index ++;
			b[index] = 0; index ++;
			b[index] = pSession.GameType; index ++;
			b[index] = 0;
			if(pSession.isRunning) b[index] = 1;
			index ++;
			// The port is split into high and low byte, so only values up to 65535 survive the
			// round trip.
			b[index] = (byte)(pSession.HostPort / 256); index++;
			b[index] = (byte)(pSession.HostPort % 256); index ++;
			b[index] = (byte)pSession.PlayerCnt;	index++;
			b[index] = (byte)pSession.HostIPs.Length;	index++;

			for(int m = 0 ;m < pSession.HostIPs.Length ;m++)
			{
				if(pSession.HostIPs[m] != null)
				{
					// Splits the dotted text form into bytes, so an IPv4 address gives a length
					// byte of 4 followed by its four octets; null entries write nothing.
					string [] st = pSession.HostIPs[m].ToString().Split(new Char [] {'.'});
					byte[] ia = new byte[st.Length];

					for(int i = 0 ;i < st.Length ;i++)
						ia[i] = byte.Parse(st[i]);
					
					b[index] = (byte)ia.Length;	index++;
					for(int i= 0;i <ia.Length ;i++)
					{
						b[index] = ia[i];
						index ++;
					}
				}
			}


			// Name length then ASCII name, e.g. "Lobby" gives 5 and five bytes; the single length
			// byte limits names to 255 characters.
			b[index] = (byte)pSession.SessionName.Length;	index ++;
			pva = Encoding.ASCII.GetBytes(pSession.SessionName);
			AddBytes(b,pva,ref index);

			return index;
		}

		/// <summary>
		/// Erstellt ein byte-Array aus einem _MultiPlayerTelegram-Objektes
		/// </summary>
		public static Int32 TelegramToBytes(byte[] b,MPTelegram Telegram)
		{
			Int32 index = 0;

			lock(Telegram)
			{
				// Type none produces no packet and returns 0.
				if(Telegram == null || b == null || Telegram.TelegramType == TelegramTypes.none)
					return 0;
				byte[] pva = Encoding.ASCII.GetBytes(GFConsts.handshake_string);
				AddBytes(b,pva,ref index); //Enter Project-Version
	
				b[index] = (byte)Telegram.TelegramType; index ++;
				b[index] = Telegram.OriginatorID; index++;
				b[index] = 0;
				if(Telegram.IsEvent) b[index] = 1;
				index++;
				// A missing or empty TransactionID is encoded as a single 0 length byte.
				if(Telegram.TransactionID == null || Telegram.TransactionID.Length == 0)
				{
					b[index] = 0; index ++;
				}
				else
				{
					b[index] = (byte)Telegram.TransactionID.Length; index ++;
					for(int i2 = 0;i2 < Telegram.TransactionID.Length;i2++)
					{
						b[index] = Telegram.TransactionID[i2]; index++;
					}
				}
	
	
				switch(Telegram.TelegramType)
				{
					case TelegramTypes.ScoreUpdate:
						MPScoreUpdate su = (MPScoreUpdate)Telegram.Body;
						// Each score takes three bytes, e.g. 70000 gives 70000/65536 = 1,
						// (70000%65536)/256 = 17 and 70000%256 = 112; decoding gives 65536 +
						// 17*256 + 112 = 70000.
						b[index] = su.NumPlayers; index++;
						for(Int32 i = 0;i < su.NumPlayers;i++)
						{
							b[index] = (byte)(su.Score[i]/65536);index++;
							b[index] = (byte)((su.Score[i]%65536)/256);index++;
							b[index] = (byte)(su.Score[i]%256);index ++;
						}
						break;
					case TelegramTypes.PlayerInfo:
						MPPlayersInfo  pi = (MPPlayersInfo)Telegram.Body;
						b[index] = pi.NumPlayers; index++;
						// Per player: ID, alive flag, three score bytes, then name length and
						// ASCII name.
						for(Int32 i = 0;i < pi.NumPlayers ;i++)
						{
							b[index] = pi.Player[i].ID; index++;
							b[index] = 0;if(pi.Player[i].isAlive) b[index] = 1;  
							index++;
	
							b[index] = (byte)(pi.Player[i].Score/65536);index++;
							b[index] = (byte)((pi.Player[i].Score%65536)/256);index++;
							b[index] = (byte)(pi.Player[i].Score%256);index ++;
	
							b[index] = (byte)pi.Player[i].Name.Length;	index++;
							pva = Encoding.ASCII.GetBytes(pi.Player[i].Name);
							AddBytes(b,pva,ref index);
						}
						break;
					case TelegramTypes.LevelLayout:
						MPTilesInfo ti = (MPTilesInfo)Telegram.Body;
						// Level, width and height take one byte each, while time and tile count
						// take two bytes each, high first.
						b[index] = ti.CurrentLevel; index ++;
						b[index] = ti.LayoutX; index ++;
						b[index] = ti.LayoutY; index ++;
						b[index] = (byte)(ti.SecondsAllowed/256); index ++;
						b[index] = (byte)(ti.SecondsAllowed%256); index ++;
						b[index] = (byte)(ti.Tiles.Length/256); index ++;
						b[index] = (byte)(ti.Tiles.Length%256); index ++;
						for(Int32 i = 0;i < ti.Tiles.Length; i++)
						{
							b[index] = ti.Tiles[i];	index++;
						}
						break;
					case TelegramTypes.Sync:
						MPSyncTelegram sy = (MPSyncTelegram)Telegram.Body;
						b[index] = (byte)(sy.SecondsAllowed/256); index ++;
						b[index] = (byte)(sy.SecondsAllowed%256); index ++;
						// The single count byte comes from Marked; Selected and StoneNr follow
						// with no count of their own, and the decoder reads each with that same
						// count.
						b[index] = (byte)sy.Marked.Length; index ++;

						for(Int32 i = 0;i < sy.Marked.Length; i++)
						{
							b[index] = 0;
							if(sy.Marked[i])
								b[index] = 1;
							index++;
						}
						for(Int32 i = 0;i < sy.Selected.Length; i++)
						{
							b[index] = 0;
							if(sy.Selected[i])
								b[index] = 1;
							index++;
						}
						for(Int32 i = 0;i < sy.StoneNr.Length; i++)
						{
							b[index] = sy.StoneNr[i];
							index++;
						}

						break;
					case TelegramTypes.Move:
						MPMoveInfo mo = (MPMoveInfo)Telegram.Body;
						b[index] = mo.MoveType;				index++;
						b[index] = mo.MoveDirection;		index++;
						b[index] = mo.PosX;					index++;
						b[index] = mo.PosY;					index++;
						break;
				}
			}
			return index;
		}

		/// <summary>
		/// Erstellt ein _MultiPlayerTelegram aus einem byte-Object
		/// </summary>
		public static bool ByteToTelegram(Byte[] b,ref MPTelegram Telegram)
		{
			if(b == null || b.Length < (GFConsts.handshake_string.Length+2) || Telegram == null)
				return false;

			int i = 0,l = 0;
			string pv = Encoding.ASCII.GetString(b,i,GFConsts.handshake_string.Length);

			if(!GFConsts.handshake_string.Equals(pv))
				return false;
			else
				i+=GFConsts.handshake_string.Length;

			bool isOK = true;

			// Covers the header bytes type, originator, event flag and transaction ID length.
			if(!HasBytes(b,i,4))
				return false;

			lock(Telegram)
			{
				Telegram.TelegramType = (TelegramTypes)b[i];
				i++;
				Telegram.OriginatorID = b[i];	i++;
				if(b[i] == 1)
					Telegram.IsEvent = true;
				else
					Telegram.IsEvent = false;
				i++;
				l = b[i];	i++;
				// A zero length leaves any existing TransactionID on the object unchanged.
				if(!HasBytes(b,i,l))
					return false;
				if(l > 0)
				{
					Telegram.TransactionID = new byte[l];
					for(int j = 0;j < l;j++)
					{
						Telegram.TransactionID[j] = b[i];
						i++;
					}
				}
				
				switch(Telegram.TelegramType)
				{
					case TelegramTypes.ScoreUpdate:
						Telegram.Body = new MPScoreUpdate();
						if(!HasBytes(b,i,1))
							return false;
						byte scoreCount = b[i];i++;
						// Three bytes per score must be present before any are read.
						if(!HasBytes(b,i,scoreCount * 3))
							return false;
						((MPScoreUpdate)Telegram.Body).NumPlayers = scoreCount;
						((MPScoreUpdate)Telegram.Body).Score = new Int64[scoreCount];
						for(int j = 0;j < scoreCount;j++)
						{
							int score;
							score = b[i] * 65536;
							i++;
							score += b[i] * 256;
							i++;
							score += b[i];
							i++;
							((MPScoreUpdate)Telegram.Body).Score[j] = score;
						}
						break;
					case TelegramTypes.PlayerInfo:
						Telegram.Body = new MPPlayersInfo();
						if(!HasBytes(b,i,1))
							return false;
                        byte playerCount = b[i]; i++;
						((MPPlayersInfo)Telegram.Body).NumPlayers = playerCount;
						((MPPlayersInfo)Telegram.Body).Player =
							new  MPPlayerInfo[playerCount];

						for(Int32 j = 0;j < playerCount;j++)
						{
							((MPPlayersInfo)Telegram.Body).Player[j] = new MPPlayerInfo();
							// Six bytes per player: ID, alive flag, three score bytes and the name
							// length byte.
							if(!HasBytes(b,i,6))
								return false;
							((MPPlayersInfo)Telegram.Body).Player[j].ID = b[i]; i++;
							if(b[i] == 1)
								((MPPlayersInfo)Telegram.Body).Player[j].isAlive = true;
							else
								((MPPlayersInfo)Telegram.Body).Player[j].isAlive = false;
							i++;
							int score = b[i] * 65536;
							i++;
							score += b[i] * 256;
							i++;
							score += b[i];
							i++;
							((MPPlayersInfo)Telegram.Body).Player[j].Score = score;

							l = b[i]; i++;
							if(!HasBytes(b,i,l))
								return false;
							if(l > 0)
							{
								((MPPlayersInfo)Telegram.Body).Player[j].Name = 
									Encoding.ASCII.GetString(b,i,l);
							}
							i += l;
						}
						break;
					case TelegramTypes.LevelLayout:
						Telegram.Body = new MPTilesInfo();
						// Seven fixed bytes: level, X, Y, two time bytes and two tile count bytes.
						if(!HasBytes(b,i,7))
							return false;
                        ((MPTilesInfo)Telegram.Body).CurrentLevel = b[i]; i++;
						((MPTilesInfo)Telegram.Body).LayoutX = b[i]; i++;
						((MPTilesInfo)Telegram.Body).LayoutY = b[i]; i++;

						l = b[i] * 256; i++;
						l += b[i]; i++;
						((MPTilesInfo)Telegram.Body).SecondsAllowed = l;

						l = b[i] * 256; i++;
						l += b[i]; i++;
						if(!HasBytes(b,i,l))
							return false;
						((MPTilesInfo)Telegram.Body).Tiles = new byte[l];
						((MPTilesInfo)Telegram.Body).Tiles.Initialize();

						for(Int32 j = 0;j < l;j++)
						{
							((MPTilesInfo)Telegram.Body).Tiles[j] = b[i];
							i++;
						}
						break;
					case TelegramTypes.Move:
						Telegram.Body = new MPMoveInfo();
						if(!HasBytes(b,i,4))
							return false;
						((MPMoveInfo)Telegram.Body).MoveType = b[i];		i++;
						((MPMoveInfo)Telegram.Body).MoveDirection = b[i];	i++;
						((MPMoveInfo)Telegram.Body).PosX = b[i];			i++;
						((MPMoveInfo)Telegram.Body).PosY = b[i];			i++;

						break;
					// Unknown types make the result false; the position of default among the cases
					// has no effect on which case matches.
					default:
						isOK = false;
						break;
					case TelegramTypes.Sync:
						Telegram.Body = new MPSyncTelegram();
						if(!HasBytes(b,i,3))
							return false;
						
						l = b[i] * 256; i++;
						l += b[i]; i++;
						((MPSyncTelegram)Telegram.Body).SecondsAllowed = l;


						Int32 stoneCount;
						stoneCount = b[i]; i++;
						// Three arrays of stoneCount bytes each follow: marked flags, selected
						// flags and stone numbers.
						if(!HasBytes(b,i,stoneCount * 3))
							return false;
						((MPSyncTelegram)Telegram.Body).Marked = new bool[stoneCount];
						((MPSyncTelegram)Telegram.Body).Selected = new bool[stoneCount];
						((MPSyncTelegram)Telegram.Body).StoneNr = new byte[stoneCount];

						for(int j = 0; j < stoneCount;j++)
						{
							if(b[i] == 0)
								((MPSyncTelegram)Telegram.Body).Marked[j] = false;
							else
								((MPSyncTelegram)Telegram.Body).Marked[j] = true;
							i++;
						}
						for(int j = 0; j < stoneCount ;j++)
						{
							if(b[i] == 0)
								((MPSyncTelegram)Telegram.Body).Selected[j] = false;
							else
								((MPSyncTelegram)Telegram.Body).Selected[j] = true;
							i++;
						}
						for(Int32 j = 0;j < stoneCount ;j++)
						{
							((MPSyncTelegram)Telegram.Body).StoneNr[j] = b[i];
							i++;
						}

						break;
					// These types carry only the header and are accepted as they are.
					case TelegramTypes.Ping:
						break;
					case TelegramTypes.Pong:
						break;
					case TelegramTypes.Cheat:
						break;
					case TelegramTypes.StartGame:
						break;
					case TelegramTypes.Leave:
						break;
					case TelegramTypes.Waiting:
						break;
					case TelegramTypes.SyncMe:
						break;
				}
			}
			return isOK;
		}
    }
}
