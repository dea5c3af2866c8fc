using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace Lorvetro.Tests
{
    /// <summary>
    /// The tests' editor: a loopback listener that checks the demo's greeting and answers it.
    /// </summary>
    sealed class Editor
    {
        readonly TcpListener listener;
        readonly Task<NetworkStream> accepted;

        public Editor(int port, string reply = "hello, demo!")
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            accepted = Task.Run(() =>
            {
                NetworkStream s = listener.AcceptTcpClient().GetStream();
                Assert.Equal("hello, synctracker!", Encoding.UTF8.GetString(Read(s, 19)));
                s.Write(Encoding.UTF8.GetBytes(reply), 0, reply.Length);
                return s;
            });
        }

        public ushort Port { get { return (ushort)((IPEndPoint)listener.LocalEndpoint).Port; } }

        /// <summary>
        /// The editor's side of the connection, once the greeting is answered.
        /// </summary>
        public NetworkStream Stream
        {
            get
            {
                NetworkStream s = accepted.Result;
                listener.Stop();
                return s;
            }
        }

        public static byte[] Read(Stream s, int count)
        {
            byte[] b = new byte[count];
            for (int n = 0; n < count; )
                n += s.Read(b, n, count - n);
            return b;
        }

        /// <summary>
        /// A command byte and its big-endian int32 arguments.
        /// </summary>
        public static byte[] Command(byte cmd, params int[] args)
        {
            MemoryStream m = new MemoryStream();
            m.WriteByte(cmd);
            foreach (int a in args)
                m.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(a)), 0, 4);
            return m.ToArray();
        }
    }
}
