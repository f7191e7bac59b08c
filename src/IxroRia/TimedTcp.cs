/*
 * Runs one blocking Socket.Receive on its own thread and polls its RecDone flag every 10 ms, so
 * iTimeOut counts polls, e.g. 100 waits about one second. If the receive has not finished by then,
 * the socket is closed and 0 is returned; otherwise the received byte count is returned.
 */
using System;
using System.Net.Sockets;
using System.Threading;

namespace IxroRia
{
    public class TimedTcp
    {
        public int RecLen;
        public int TimeOut;
        public byte[] RecBuf;
        public Socket RecSocket;
        public bool RecDone;
        public TimedTcp(Socket s)
        {
            RecSocket = s;
        }

        public int Receive(byte []pRecBuf, int Len, int iTimeOut)
        {
            //Initialize class members
            this.TimeOut = iTimeOut;
            this.RecLen = Len;
            this.RecBuf = pRecBuf;
            this.RecDone = false;

            //Create thread
            ThreadStart rt = new ThreadStart(ThreadRecStr);
            Thread r  = new Thread(rt);
            //Start thread 
            r.Start();
            for (int i = 0; i < TimeOut; i++)
            {
                if (RecDone)
                    break;
                Thread.Sleep(10);
            }

            if (!RecDone)
            {
                RecSocket.Close();
                return 0;
            }
            else
                return RecLen;
        }
        public void ThreadRecStr()
        {
            try
            {
                RecLen = RecSocket.Receive(RecBuf, RecLen, SocketFlags.None);
                RecDone = true;
            }
            catch (Exception ee)
            {
                System.Diagnostics.Debug.WriteLine(ee.Message);
                // After a failed receive RecDone stays false, so Receive waits out the full
                // timeout and then closes the socket.
                RecBuf = null;
            }
        }

    }
}
