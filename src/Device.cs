using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Net;

// The device connects to a SyncTracker instance on network

namespace Lorvetro
{
    partial class Device
    {
        /// <summary>
        /// Command bytes of the editor protocol; values must match the server.
        /// </summary>
        private const byte SET_KEY = 0;
        private const byte DELETE_KEY = 1;
        private const byte GET_TRACK = 2;
        private const byte SET_ROW = 3;
        private const byte PAUSE = 4;
        private const byte SAVE_TRACKS = 5;
    
        private static readonly string CLIENT_GREET = "hello, synctracker!";
        private static readonly string SERVER_GREET = "hello, demo!";

        // Placeholders for the sync tracks from disk.
        string sbase;
        Sync data;

        TcpClient sock;
        Lorvetro.Audio audio;
        int row;

        public Device(string sbase, Audio audio)
        {
            this.sbase = sbase;
            this.data = new Sync();

            this.sock = null;
            this.audio = audio;
            row = 0;
        }

        public static string sync_track_path(string sbase, string name)
        {
            StringBuilder sbp = new StringBuilder(); 
            sbp.Append(sbase);
            sbp.Append("_");
            sbp.Append(name);
            sbp.Append(".track");

            return sbp.ToString();
        }



        public bool server_connect(string host, UInt16 nport)
        {
            try {
                sock = new TcpClient(host, nport);
            } catch {
                Console.WriteLine("Ouch: Network connection failed!");
                return false;
            }

            NetworkStream pStream = this.sock.GetStream();
            // Only as many bytes as the expected reply are read, so a longer reply leaves its tail
            // in the stream.
            byte[] greetBuffer = new byte[SERVER_GREET.Length];

            byte[] sendbytes = str2bytes(CLIENT_GREET, CLIENT_GREET.Length);
            pStream.Write(sendbytes, 0, CLIENT_GREET.Length);

            pStream.Read  (greetBuffer, 0, SERVER_GREET.Length);
            string serverGreet = new string(bytes2char(greetBuffer));

            if (serverGreet == SERVER_GREET)
            {
                return true;
            }
            else {
                // A wrong greeting closes the socket, so later Connected checks report false.
                this.sock.Client.Close();
                return false;
            }
        }



        /// <summary>
        /// Returns the cached track if known; otherwise creates an empty one and asks the editor
        /// for its keys, which arrive later through update.
        /// </summary>
        public Track sync_get_track(string name)
        {
            int idx = data.FindTrack(name);

            if (idx >= 0)
            {   // Found it on "disk"
                return data.Tracks[idx];
            }

            idx = data.CreateTrack(name); // doesnt exist "on disk",
            Track t = data.Tracks[idx];   // create it and request data
      
            // The track index sent here is what the server later quotes in SET_KEY and DELETE_KEY,
            // so it must match data.Tracks.
            request_track_data(name, idx);
    
            return t;
        }


        private void request_track_data(string name, int idx)
        {
            // Without the editor the track stays empty; the reconnect in update asks for it again.
            if (sock == null || !sock.Connected)
                return;

            byte   cmd = GET_TRACK;

            // Index and name length go out as big-endian int32, followed by the name bytes.
            byte[] idxBytes =  int2bytes( idx);             // "n = ntoh
            byte[] nameBytes = str2bytes( name, Encoding.UTF8.GetByteCount(name));
            byte[] len =       int2bytes( nameBytes.Length);     //  int nameLen"
            
            NetworkStream pStream = this.sock.GetStream();

            pStream.WriteByte(cmd);
            pStream.Write(idxBytes,  0, 4);
            pStream.Write(len,       0, 4);
            pStream.Write(nameBytes, 0, nameBytes.Length);
        }

        /* Description : A messy function because i didn't understand SlimDX hoodness.
         * Effect: when called, clears the keys of each loaded track on the client "Sync", and
         *          requests new data for it under its index in the list. */
        private void purge_and_rerequest()
        {
            string name;
            int idx;

            foreach (Track t in data.Tracks)
            {
                name = t.name;
                idx = data.FindTrack(name);

                t.keys.Clear();

                request_track_data(name, idx);
            }
        }

        /// <summary>
        /// Reconnects and, on success, asks again for every known track so keys match the editor.
        /// </summary>
        private void sync_connect(string host = "localhost", UInt16 port = 1338)
        {
            if( sock != null && sock.Connected ) sock.Close();
            server_connect(host, port);

            if (sock == null || !sock.Connected)
                return;

            purge_and_rerequest();
        }

        public void update(int r)
        {
            // Each frame first restores the link, because every read below assumes an open socket;
            // while the editor is away, the frame goes on without it.
            if (sock == null || !sock.Connected)
                sync_connect();
            if (sock == null || !sock.Connected)
                return;

            NetworkStream pStream = sock.GetStream();

            // -1 means the editor set no row this frame, so the row comes from playback.
            int sendrow = -1;

            // Drains all pending commands without blocking so the render loop keeps its pace.
            while (pStream.DataAvailable)
            {
                byte cmd = (byte)pStream.ReadByte();

                switch (cmd)
                {
                case SET_KEY:
                    handle_set_key_cmd();
                    break;
                case DELETE_KEY:
                    handle_del_key_cmd();
                    break;
                case SET_ROW:
                    {   //ntoh
                        byte [] b = new byte[4];
                        this.sock.GetStream().Read(b, 0, 4);
                        // Seeking to an editor-chosen row also suppresses echoing that row back,
                        // since row is not yet updated.
                        sendrow = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(b, 0));
                        set_row(sendrow);
                        break;
                    }
                case PAUSE:
                    {
                        byte isPlaying = (byte)this.sock.GetStream().ReadByte();
                        
                        if (isPlaying > 0)
                            Pause(true);
                        else 
                            Pause(false);

                        break;
                    }
                case SAVE_TRACKS:
                    save_tracks();
                    break;
                }
            }

            if (audio.IsPlaying)
            {
                if (sendrow == -1)
                    sendrow = (int)Math.Floor(audio.bass_get_row());

                if (sock.Connected)
                {
                    // A row goes to the editor only when it changes, so the editor is not flooded
                    // every frame.
                    if (row != sendrow)
                    {
                        byte cmd = SET_ROW;
                        int ntorow = IPAddress.HostToNetworkOrder(sendrow);

                        try {
                            pStream.WriteByte(cmd);
                            pStream.Write(BitConverter.GetBytes(ntorow), 0, 4);
                        } catch (System.IO.IOException) {
                            // The editor has left; the failed write marks sock as not connected,
                            // so the next update reconnects.
                            return;
                        }

                        row = sendrow;
                    }
                }
            }
        }
        
        private void handle_del_key_cmd()
        {
            int track, k_row;

            byte[] rc = new byte[4];
            NetworkStream pStream = this.sock.GetStream();

            pStream.Read(rc, 0, 4);
            track = IPAddress.NetworkToHostOrder( BitConverter.ToInt32(rc, 0));

            pStream.Read(rc, 0, 4);
            k_row = IPAddress.NetworkToHostOrder( BitConverter.ToInt32(rc, 0));

            // Out-of-range track indices are dropped after both ints are read, keeping the stream
            // aligned for the next command.
            if (track < 0 || track >= data.Tracks.Count())
                return;

            data.Tracks[track].sync_del_key(k_row);
        }

        private void handle_set_key_cmd()
        {
            int track, k_row;
            Key k;
            Key.KeyType k_type;
            float val;

            byte [] rc;
            NetworkStream pStream = this.sock.GetStream();
            // SET_KEY payload is 13 bytes: int32 track, int32 row, float32 value (all big-endian),
            // then one type byte.
            rc = new byte[13];

            pStream.Read(rc, 0, 13);
            {   // ntohl(track)
                track = IPAddress.NetworkToHostOrder( (BitConverter.ToInt32(rc, 0) ) );
            }

            k_row   =        BitConverter.ToInt32(rc, 4);
            k_row   = IPAddress.NetworkToHostOrder(k_row);

            // floats dont support network conversioning it appears. 
            // do it their way
            {
                // The float's bits are byte-swapped as an int, then reread as a float.
                uint nf = BitConverter.ToUInt32(rc,8);
                nf = (uint)IPAddress.NetworkToHostOrder((Int32)nf);
                byte[] bnf = BitConverter.GetBytes(nf);

                val   = BitConverter.ToSingle(bnf, 0);
            }

            // Reading only 1 byte, so it's ok to not to Network-to-host..
            k_type = (Key.KeyType)rc[12];

            k = new Key(k_row, val, k_type);

            // The record is already consumed, so skipping a bad index keeps the stream in step.
            if (track < 0 || track >= data.Tracks.Count())
                return;

            Track t = data.Tracks[track];
            t.sync_set_key(k);
        }


        public void Pause(Boolean flag)
        {
            this.audio.pause(flag);
        }

        public void set_row(int row)
        {
            this.audio.bass_set_row(row);
        }

        public bool bass_is_playing()
        {
            return audio.IsPlaying;
        }

        #region //===Helper functions====

        /* Description    : Converts an integer to bytes, notating from Host-to-Network
         *  Params        : Int32                                                                      */
        private byte[] int2bytes(int i)
        {
            byte[] bMyInt = 
                BitConverter.GetBytes( IPAddress.HostToNetworkOrder(i) );

            return bMyInt;
        }

        /* Description    : Converts received bytes from Host-to-Network to an integer.
         *  Params        : Array of bytes                                                             */
        private int bytes2int( byte[] b)
        {
            int i= IPAddress.NetworkToHostOrder(BitConverter.ToInt32(b, 0) );

            return i;
        }

        /* Description    : Converts a string to an array of bytes.
         *                  Note: String lengths need to be known beforehand.
         *  Params        : String s, Length of string                                                */
        private byte[] str2bytes(string s, int len)
        {
            // The output is zero-padded up to len; longer encodings throw because the copy
            // overruns.
            byte[] retval = new byte[len];
            System.Text.UTF8Encoding enc = new UTF8Encoding();
            enc.GetBytes(s).CopyTo(retval, 0);

            return retval;
        }

        /* Description    : Converts a string encoded as a byte array to char array
         *  Params        : Server greeting message as byte[] type.                                 */
        private char[] bytes2char(byte[] s)
        {
            System.Text.UTF8Encoding e = new UTF8Encoding();
            char[] c = e.GetChars(s);

            return c;
        }

        #endregion
        // End of helper functions
    }
}
