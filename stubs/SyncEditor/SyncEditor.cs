// Stand-in for the sync-tracker editor, the program that commands the demo: not rebuilt. It waits
// for the demo on a port (1338 unless given another), answers its greeting, prints one line for
// each message from the demo, and sends the commands typed on its standard input, byte for byte as
// Lorvetro's Device reads them.
using System;
using System.Buffers.Binary;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

static class SyncEditor
{
    const byte SET_KEY = 0, DELETE_KEY = 1, GET_TRACK = 2, SET_ROW = 3, PAUSE = 4, SAVE_TRACKS = 5;
    const string CLIENT_GREET = "hello, synctracker!", SERVER_GREET = "hello, demo!";
    const string USAGE = "commands: key TRACK ROW VALUE TYPE | del TRACK ROW | row N | pause 1 | pause 0 | save";

    static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 1338;
        TcpListener listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        // Serves one demo and then exits, where the tracker waits for the next one.
        Console.WriteLine("waiting for the demo on port " + port);
        using TcpClient client = listener.AcceptTcpClient();
        NetworkStream stream = client.GetStream();
        BinaryReader reader = new BinaryReader(stream);

        string greet = Encoding.UTF8.GetString(reader.ReadBytes(CLIENT_GREET.Length));
        if (greet != CLIENT_GREET)
        {
            Console.WriteLine("refused: " + greet);
            return;
        }
        stream.Write(Encoding.UTF8.GetBytes(SERVER_GREET));
        Console.WriteLine("demo connected; " + USAGE);
        new Thread(() => SendTyped(stream)) { IsBackground = true }.Start();

        try
        {
            while (true)
            {
                byte cmd = reader.ReadByte();
                if (cmd == SET_ROW)
                    Console.WriteLine("row " + ReadInt(reader));
                else if (cmd == GET_TRACK)
                {
                    // Only printed: the tracker itself answers a track request by sending that
                    // track's keys, which this never does.
                    int idx = ReadInt(reader);
                    Console.WriteLine("track " + idx + " " + Encoding.UTF8.GetString(reader.ReadBytes(ReadInt(reader))));
                }
                else
                {
                    Console.WriteLine("unknown command " + cmd);
                    return;
                }
            }
        }
        catch (IOException)
        {
            Console.WriteLine("the demo left");
        }
    }

    static int ReadInt(BinaryReader reader)
    {
        return BinaryPrimitives.ReadInt32BigEndian(reader.ReadBytes(4));
    }

    static void SendTyped(NetworkStream stream)
    {
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            MemoryStream message = new MemoryStream();
            try
            {
                switch (w[0])
                {
                    case "key":
                        message.WriteByte(SET_KEY);
                        WriteInt(message, int.Parse(w[1]));
                        WriteInt(message, int.Parse(w[2]));
                        WriteInt(message, BitConverter.SingleToInt32Bits(float.Parse(w[3], CultureInfo.InvariantCulture)));
                        message.WriteByte(byte.Parse(w[4]));
                        break;
                    case "del":
                        message.WriteByte(DELETE_KEY);
                        WriteInt(message, int.Parse(w[1]));
                        WriteInt(message, int.Parse(w[2]));
                        break;
                    case "row":
                        message.WriteByte(SET_ROW);
                        WriteInt(message, int.Parse(w[1]));
                        break;
                    case "pause":
                        message.WriteByte(PAUSE);
                        message.WriteByte(byte.Parse(w[1]));
                        break;
                    case "save":
                        message.WriteByte(SAVE_TRACKS);
                        break;
                    default:
                        throw new FormatException();
                }
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is OverflowException)
            {
                Console.WriteLine(USAGE);
                continue;
            }
            // One write a command, so that the demo finds each one whole.
            stream.Write(message.ToArray());
        }
    }

    static void WriteInt(Stream stream, int value)
    {
        byte[] b = new byte[4];
        BinaryPrimitives.WriteInt32BigEndian(b, value);
        stream.Write(b);
    }
}
