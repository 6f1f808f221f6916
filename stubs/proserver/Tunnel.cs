// Stand-in for the job server (not the server itself): the server side of the client API's
// websocket tunnel (WebSockTun). Each websocket session at /ws-proxy/backend is bridged to one TCP
// connection to the stand-in's own armi4net listener: binary frames one way, the bytes the other.
using System;
using System.Net.Sockets;
using System.Threading;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace JobServerStandIn
{
    internal class TunnelBridge : WebSocketBehavior
    {
        internal const string Path = "/ws-proxy/backend";

        private readonly string m_Host;
        private readonly int m_Port;
        private TcpClient m_Backend;

        internal TunnelBridge(string host, int port)
        {
            m_Host = host;
            m_Port = port;
        }

        protected override void OnOpen()
        {
            m_Backend = new TcpClient(m_Host, m_Port);
            m_Backend.NoDelay = true;
            NetworkStream stream = m_Backend.GetStream();
            new Thread(() =>
            {
                byte[] buffer = new byte[64 * 1024];
                try
                {
                    int read;
                    while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        byte[] bytes = new byte[read];
                        Array.Copy(buffer, bytes, read);
                        Send(bytes);
                    }
                }
                catch (Exception)
                {
                    // The websocket side closed the connection.
                }
                try
                {
                    Sessions.CloseSession(ID);
                }
                catch (InvalidOperationException)
                {
                    // The session has gone already.
                }
            }) { IsBackground = true }.Start();
        }

        protected override void OnMessage(MessageEventArgs e)
        {
            if (e.IsBinary)
            {
                m_Backend.GetStream().Write(e.RawData, 0, e.RawData.Length);
            }
        }

        protected override void OnClose(CloseEventArgs e)
        {
            m_Backend?.Close();
        }
    }
}
