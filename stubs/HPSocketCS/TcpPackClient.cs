/*
 * Stand-in for the HP-Socket .NET client (HPSocketCS), which no registry serves: only the members
 * the virtual camera calls. A real TCP client over System.Net.Sockets in "pack" mode: every message
 * goes out and comes in behind a 4-byte little-endian header, (PackHeaderFlag << 22) | body length,
 * and a reader thread raises OnReceive once per whole message. TcpPackServer (for the image server
 * stand-in) accepts connections and runs each as a TcpPackClient over the accepted socket.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace HPSocketCS
{
    public enum HandleResult { Ok = 0, Ignore = 1, Error = 2 }

    public enum SocketOperation { Unknown = 0, Accept, Connect, Send, Receive, Close }

    public enum ServiceState { Starting = 0, Started = 1, Stopping = 2, Stopped = 3 }

    public class TcpClientEvent
    {
        public delegate HandleResult OnPrepareConnectEventHandler(TcpClient sender, IntPtr socket);
        public delegate HandleResult OnConnectEventHandler(TcpClient sender);
        public delegate HandleResult OnSendEventHandler(TcpClient sender, byte[] bytes);
        public delegate HandleResult OnReceiveEventHandler(TcpClient sender, byte[] bytes);
        public delegate HandleResult OnCloseEventHandler(TcpClient sender, SocketOperation enOperation, int errorCode);
    }

    public class TcpClient
    {
        public event TcpClientEvent.OnPrepareConnectEventHandler OnPrepareConnect;
        public event TcpClientEvent.OnConnectEventHandler OnConnect;
        public event TcpClientEvent.OnSendEventHandler OnSend;
        public event TcpClientEvent.OnReceiveEventHandler OnReceive;
        public event TcpClientEvent.OnCloseEventHandler OnClose;

        public uint KeepAliveTime { get; set; }
        public uint KeepAliveInterval { get; set; }
        public ServiceState State { get; private set; } = ServiceState.Stopped;
        public bool IsStarted { get { return State == ServiceState.Started || State == ServiceState.Starting; } }
        public string ErrorMessage { get; private set; } = "";
        public int ErrorCode { get; private set; }

        private Socket m_pcSocket;
        private readonly object m_pcSendLock = new object();

        /// <summary>
        /// bAsyncConnect is ignored, so the connect always blocks until it succeeds or fails, and
        /// OnConnect runs on the caller's thread before Connect returns. HP-Socket with an async
        /// connect returns at once and reports the outcome later from its worker threads.
        /// </summary>
        public bool Connect(string strAddress, ushort nPort, bool bAsyncConnect = true)
        {
            if (IsStarted)
            {
                return false;
            }
            State = ServiceState.Starting;
            try
            {
                m_pcSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                if (OnPrepareConnect != null && OnPrepareConnect(this, m_pcSocket.Handle) == HandleResult.Error)
                {
                    throw new SocketException((int)SocketError.ConnectionAborted);
                }
                m_pcSocket.Connect(strAddress, nPort);
                // Here a nonzero KeepAliveTime only switches SO_KEEPALIVE on, and neither it nor
                // KeepAliveInterval sets the probe timing. HP-Socket applies both values to the
                // keep-alive probes.
                if (KeepAliveTime > 0)
                {
                    m_pcSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                }
            }
            catch (SocketException ex)
            {
                fail(ex.ErrorCode, ex.Message);
                return false;
            }
            catch (Exception ex)
            {
                fail(-1, ex.Message);
                return false;
            }
            if (OnConnect != null)
            {
                OnConnect(this);
            }
            attach(m_pcSocket);
            return true;
        }

        internal void attach(Socket pcSocket)
        {
            m_pcSocket = pcSocket;
            State = ServiceState.Started;
            Thread pcReader = new Thread(readLoop);
            pcReader.IsBackground = true;
            pcReader.Start(pcSocket);
        }

        private void fail(int nCode, string strMsg)
        {
            ErrorCode = nCode;
            ErrorMessage = strMsg;
            closeSocket();
            State = ServiceState.Stopped;
        }

        private void closeSocket()
        {
            if (m_pcSocket != null)
            {
                try { m_pcSocket.Close(); } catch (Exception) { }
                m_pcSocket = null;
            }
        }

        public bool Send(byte[] bytes, int size)
        {
            Socket pcSocket = m_pcSocket;
            if (State != ServiceState.Started || pcSocket == null)
            {
                ErrorMessage = "not connected";
                return false;
            }
            byte[] achFrame = frame(bytes, size);
            if (achFrame == null)
            {
                ErrorMessage = "pack too large";
                return false;
            }
            try
            {
                lock (m_pcSendLock)
                {
                    pcSocket.Send(achFrame);
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                return false;
            }
            if (OnSend != null)
            {
                OnSend(this, bytes);
            }
            return true;
        }

        public bool Stop()
        {
            if (!IsStarted)
            {
                return false;
            }
            State = ServiceState.Stopping;
            closeSocket();
            State = ServiceState.Stopped;
            return true;
        }

        protected virtual byte[] frame(byte[] bytes, int size)
        {
            byte[] achFrame = new byte[size];
            Array.Copy(bytes, achFrame, size);
            return achFrame;
        }

        // Returns null when the connection is closed; otherwise one received message.
        protected virtual byte[] readMessage(Stream pcStream)
        {
            byte[] achBuf = new byte[4096];
            int nRead = pcStream.Read(achBuf, 0, achBuf.Length);
            if (nRead <= 0)
            {
                return null;
            }
            Array.Resize(ref achBuf, nRead);
            return achBuf;
        }

        protected static bool readFully(Stream pcStream, byte[] achBuf)
        {
            int nDone = 0;
            while (nDone < achBuf.Length)
            {
                int nRead = pcStream.Read(achBuf, nDone, achBuf.Length - nDone);
                if (nRead <= 0)
                {
                    return false;
                }
                nDone += nRead;
            }
            return true;
        }

        private void readLoop(object objSocket)
        {
            Socket pcSocket = (Socket)objSocket;
            SocketOperation enOperation = SocketOperation.Close;
            int nError = 0;
            try
            {
                using (NetworkStream pcStream = new NetworkStream(pcSocket, false))
                {
                    byte[] achMsg;
                    while ((achMsg = readMessage(pcStream)) != null)
                    {
                        if (OnReceive != null && OnReceive(this, achMsg) == HandleResult.Error)
                        {
                            break;
                        }
                    }
                }
            }
            catch (InvalidDataException)
            {
                enOperation = SocketOperation.Receive;
                nError = -1;
            }
            catch (Exception)
            {
                enOperation = SocketOperation.Receive;
            }
            if (pcSocket == m_pcSocket)
            {
                closeSocket();
                State = ServiceState.Stopped;
                if (OnClose != null)
                {
                    OnClose(this, enOperation, nError);
                }
            }
        }
    }

    public class TcpPackClient : TcpClient
    {
        public uint MaxPackSize { get; set; } = 0x3FFFFF;
        public ushort PackHeaderFlag { get; set; }

        protected override byte[] frame(byte[] bytes, int size)
        {
            if ((uint)size > MaxPackSize)
            {
                return null;
            }
            byte[] achFrame = new byte[size + 4];
            BitConverter.GetBytes(((uint)PackHeaderFlag << 22) | (uint)size).CopyTo(achFrame, 0);
            Array.Copy(bytes, 0, achFrame, 4, size);
            return achFrame;
        }

        protected override byte[] readMessage(Stream pcStream)
        {
            byte[] achHeader = new byte[4];
            if (!readFully(pcStream, achHeader))
            {
                return null;
            }
            uint nHeader = BitConverter.ToUInt32(achHeader, 0);
            uint nLength = nHeader & 0x3FFFFF;
            if ((nHeader >> 22) != (PackHeaderFlag & 0x3FF) || nLength > MaxPackSize)
            {
                throw new InvalidDataException("bad pack header");
            }
            byte[] achBody = new byte[nLength];
            return readFully(pcStream, achBody) ? achBody : null;
        }
    }

    public class TcpPackServer
    {
        /// <summary>Raised once per whole message; sender is the connection to answer on.</summary>
        public event TcpClientEvent.OnReceiveEventHandler OnReceive;
        public uint MaxPackSize { get; set; } = 0x3FFFFF;
        public ushort PackHeaderFlag { get; set; }
        public ushort Port { get { return (ushort)((IPEndPoint)m_pcListener.LocalEndpoint).Port; } }

        private TcpListener m_pcListener;

        /// <summary>Port 0 takes a free port; Port then tells which.</summary>
        public bool Start(string strAddress, ushort nPort)
        {
            m_pcListener = new TcpListener(IPAddress.Parse(strAddress), nPort);
            m_pcListener.Start();
            Thread pcAccepter = new Thread(acceptLoop);
            pcAccepter.IsBackground = true;
            pcAccepter.Start(m_pcListener);
            return true;
        }

        public bool Stop()
        {
            m_pcListener.Stop();
            return true;
        }

        private void acceptLoop(object objListener)
        {
            TcpListener pcListener = (TcpListener)objListener;
            try
            {
                while (true)
                {
                    Socket pcSocket = pcListener.AcceptSocket();
                    TcpPackClient pcConnection = new TcpPackClient { MaxPackSize = MaxPackSize, PackHeaderFlag = PackHeaderFlag };
                    pcConnection.OnReceive += (sender, bytes) => OnReceive != null ? OnReceive(sender, bytes) : HandleResult.Ok;
                    pcConnection.attach(pcSocket);
                }
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }
    }
}
