/*
 * Frames data over a connected Socket: strings travel as a 4-byte Int32 length from BitConverter
 * (machine byte order) followed by ASCII bytes, while telegrams travel either as fixed 512-byte
 * blocks or as a length prefix plus payload. Every timeout overload treats 0 as a plain blocking
 * Socket.Receive and any other value as a TimedTcp receive, which closes the socket and returns 0
 * when it runs out of time.
 */
using System.Net.Sockets;
using System.Text;
using System;

namespace IxroRia
{
    /// <summary>
    /// LowerTcp wurde um Timeout-Ereignisse erweitert
    /// </summary>
    public class LowerTcp
    {
        /// <summary>
        /// Liest von einer verbundenen socket einen String ein.
        /// </summary>
        /// <param name="s">offene socket</param>
        /// <returns>gelesener Text</returns>
        public static string ReadString(Socket s)
        {
            byte []bLen = new byte[4];
            string sRet = null;
            
			// Reads the 4-byte length; a negative value means no string and gives null.
			int hr = s.Receive(bLen,4,SocketFlags.None);
			int tmpLen = BitConverter.ToInt32(bLen,0);
			if(tmpLen < 0)
				return null;
			// Clamps the announced length to the socket's receive buffer, e.g. a prefix of 100000
			// with a 65536-byte buffer reads at most 65536 bytes.
			tmpLen = ReceiveLimit(s, tmpLen);
            if(hr > 0) 	
			{
				// The result is decoded from only the bytes this single Receive returned, which
				// can be fewer than announced; either receive returning 0 gives null.
				byte[] bVal=new byte[tmpLen + 5];
                hr = s.Receive(bVal,tmpLen,SocketFlags.None);
				if(hr > 0)
				{
					sRet = Encoding.ASCII.GetString(bVal,0,hr);
				}
			}
            return sRet;
    
        }//ReadString(Socket s)
        /// <summary>
        /// Liest von einer verbundenen socket einen String mit timeout ein.
        /// </summary>
        /// <param name="s">offene socket</param>
        /// <param name="timeOut">Timeout in ms</param>
        /// <returns>gelesener Text</returns>
        public static string ReadString(Socket s, int timeOut)
        {
            byte[] bLen = new byte[4];
            string sRet = null;
            TimedTcp tt = new TimedTcp(s);
            int hr;
            // On timeout TimedTcp returns 0, and since bLen is then still zero, the method returns
            // null.
            if (timeOut == 0)
            {
                hr = s.Receive(bLen, 4, SocketFlags.None);
            }
            else
            {
                hr = tt.Receive(bLen, 4, timeOut);
            }
            int tmpLen = BitConverter.ToInt32(bLen, 0);
            if (tmpLen < 0)
            {
                return null;
            }
            tmpLen = ReceiveLimit(s, tmpLen);
            if (hr > 0)
            {
                byte[] bVal = new byte[tmpLen + 5];
                if (timeOut == 0)
                {
                    hr = s.Receive(bVal, tmpLen, SocketFlags.None);
                }
                else
                {
                    hr = tt.Receive(bVal, tmpLen, timeOut);
                }
                if (hr > 0)
                {
                    sRet = Encoding.ASCII.GetString(bVal, 0, hr);
                }
            }
            return sRet;
        }//ReadString(Socket s, int timeOut)

        private static int ReceiveLimit(Socket s, int len)
        {
            int bufSize = (int)s.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer);
            return Math.Min(len, bufSize);
        }
        /// <summary>
        /// Schickt einen String über eine Socket
        /// </summary>
        /// <param name="s">geöffnete Verbindung</param>
        /// <param name="str">zu schickender Text</param>
        /// <returns></returns>
        public static int SendString(Socket s,string str)
        {
		    // ASCII gives one byte per character, so str.Length equals the byte count, e.g. "12"
		    // sends prefix 2 then two bytes; the return value counts only the body.
		    byte[] LenBytes=BitConverter.GetBytes(str.Length);
			s.Send(LenBytes,4,SocketFlags.None);
            return s.Send(Encoding.ASCII.GetBytes(str),str.Length,SocketFlags.None);
        }
        /// <summary>
        /// Schickt den Inhalt von b über s
        /// </summary>
        /// <param name="s"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static int SendBytes(Socket s, byte [] b)
        {
            // Always sends exactly the first 512 bytes of b whatever the telegram length, so b
            // must hold at least 512 bytes; NetHelper passes 1024-byte buffers.
            return s.Send(b, 512, SocketFlags.None);
        }
        public static int ReadBytes(Socket s,byte[] buf)
        {
            int hr = 0, l;
            int bufSize = 512;
            // Loops until a full 512-byte block has arrived; if the peer closes first (Receive
            // returns 0), the partial data is discarded and 0 is returned.
            do
            {
                l = s.Receive(buf, hr, bufSize - hr, SocketFlags.None);
                hr += l;
            } while (l > 0 && hr < bufSize);
            return (l > 0) ? hr : 0;
        }
        public static int ReadBytes(Socket s, byte[] buf, int timeOut)
        {
            TimedTcp tt = new TimedTcp(s);
            byte[] LenBytes = new byte[4];
            int hr;
            if (timeOut == 0)
            {
                hr = s.Receive(LenBytes, 4, SocketFlags.None);
            }
            else
            {
                 hr = tt.Receive(LenBytes, 4, timeOut);
            }
            int packetSize = BitConverter.ToInt32(LenBytes, 0);
            // A negative size or one larger than buf is refused with 0, so buf can never be
            // overrun by the announced size.
            if (packetSize < 0 || packetSize > buf.Length)
            {
                return 0;
            }
            if (hr > 0)
            {
                if (timeOut == 0)
                {
                    hr = s.Receive(buf, packetSize, SocketFlags.None);
                }
                else
                {
                    hr = tt.Receive(buf, packetSize, timeOut);
                }
            }
            return hr;
        }
    }//class LowerTcp
}//namespace IxroRia
