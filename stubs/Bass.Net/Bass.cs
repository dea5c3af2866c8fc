// Stand-in for Bass.Net (not served): the members that Lorvetro's Audio calls. The sound device is
// not rebuilt, so nothing is heard, but a stream is real: NLayer decodes the MP3 to learn its sample
// rate, channels and length, and its position advances with real time while it plays.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using NLayer;

namespace Un4seen.Bass
{
    [Flags] public enum BASSInit { BASS_DEVICE_DEFAULT = 0 }
    [Flags] public enum BASSFlag { BASS_DEFAULT = 0, BASS_SAMPLE_FLOAT = 256 }
    public enum BASSMode { BASS_POS_BYTES = 0 }
    public enum BASSActive { BASS_ACTIVE_STOPPED = 0, BASS_ACTIVE_PLAYING = 1, BASS_ACTIVE_STALLED = 2, BASS_ACTIVE_PAUSED = 3 }
    public enum BASSError { BASS_OK = 0, BASS_ERROR_HANDLE = 5, BASS_ERROR_POSITION = 7, BASS_ERROR_FILEFORM = 41 }

    public static class Bass
    {
        class Stream
        {
            public int BytesPerSecond, FrameBytes;
            public long Length;
            public bool Paused;
            long start;                                 // position when the clock last started
            public readonly Stopwatch Clock = new Stopwatch();

            /// <summary>
            /// Whole sample frames played; reaching the length stops the stream there.
            /// </summary>
            public long Position
            {
                get
                {
                    long pos = start + (long)(Clock.Elapsed.TotalSeconds * BytesPerSecond) / FrameBytes * FrameBytes;
                    if (pos >= Length)
                    {
                        Clock.Reset();
                        start = pos = Length;
                    }
                    return pos;
                }
                set
                {
                    start = value;
                    if (Clock.IsRunning)
                        Clock.Restart();
                }
            }
        }

        static readonly Dictionary<int, Stream> streams = new Dictionary<int, Stream>();
        static int lastHandle;
        static BASSError error;

        /// <summary>
        /// Always succeeds and opens no output device, while BASS initializes the sound device and
        /// can fail there.
        /// </summary>
        public static bool BASS_Init(int device, int freq, BASSInit flags, IntPtr win)
        {
            error = BASSError.BASS_OK;
            return true;
        }

        /// <summary>
        /// Creates a stream from an MP3 in memory; gives 0 when it does not decode.
        /// </summary>
        public static int BASS_StreamCreateFile(IntPtr memory, long offset, long length, BASSFlag flags)
        {
            byte[] data = new byte[length];
            Marshal.Copy(new IntPtr(memory.ToInt64() + offset), data, 0, (int)length);
            // Here a stream is made without a prior BASS_Init, and only MPEG audio that NLayer
            // reads will decode; BASS fails until BASS_Init has succeeded and also reads other
            // formats.
            int sampleBytes = (flags & BASSFlag.BASS_SAMPLE_FLOAT) != 0 ? 4 : 2;
            Stream s = new Stream();
            try
            {
                using (MpegFile mp3 = new MpegFile(new MemoryStream(data)))
                {
                    s.FrameBytes = sampleBytes * mp3.Channels;
                    s.BytesPerSecond = s.FrameBytes * mp3.SampleRate;
                    s.Length = mp3.Length / sizeof(float) * sampleBytes;
                }
            }
            catch (InvalidDataException)
            {
                error = BASSError.BASS_ERROR_FILEFORM;
                return 0;
            }
            error = BASSError.BASS_OK;
            lock (streams)
            {
                streams[++lastHandle] = s;
                return lastHandle;
            }
        }

        static Stream Find(int handle)
        {
            Stream s;
            lock (streams)
                error = streams.TryGetValue(handle, out s) ? BASSError.BASS_OK : BASSError.BASS_ERROR_HANDLE;
            return s;
        }

        public static bool BASS_ChannelPlay(int handle, bool restart)
        {
            Stream s = Find(handle);
            if (s == null)
                return false;
            s.Position = restart ? 0 : s.Position;
            s.Clock.Restart();
            s.Paused = false;
            return true;
        }

        /// <summary>
        /// Succeeds for any known handle, even one that is stopped or already paused, while BASS
        /// fails when the channel is not playing.
        /// </summary>
        public static bool BASS_ChannelPause(int handle)
        {
            return Halt(handle, true);
        }

        public static bool BASS_ChannelStop(int handle)
        {
            return Halt(handle, false);
        }

        static bool Halt(int handle, bool paused)
        {
            Stream s = Find(handle);
            if (s == null)
                return false;
            long pos = s.Position;
            s.Clock.Reset();
            s.Position = pos;
            s.Paused = paused;
            return true;
        }

        public static BASSActive BASS_ChannelIsActive(int handle)
        {
            Stream s = Find(handle);
            if (s == null)
                return BASSActive.BASS_ACTIVE_STOPPED;
            if (s.Position < s.Length && s.Clock.IsRunning)
                return BASSActive.BASS_ACTIVE_PLAYING;
            return s.Paused ? BASSActive.BASS_ACTIVE_PAUSED : BASSActive.BASS_ACTIVE_STOPPED;
        }

        public static long BASS_ChannelGetPosition(int handle)
        {
            return BASS_ChannelGetPosition(handle, BASSMode.BASS_POS_BYTES);
        }

        public static long BASS_ChannelGetPosition(int handle, BASSMode mode)
        {
            Stream s = Find(handle);
            return s == null ? -1 : s.Position;
        }

        public static bool BASS_ChannelSetPosition(int handle, long pos)
        {
            return BASS_ChannelSetPosition(handle, pos, BASSMode.BASS_POS_BYTES);
        }

        public static bool BASS_ChannelSetPosition(int handle, long pos, BASSMode mode)
        {
            Stream s = Find(handle);
            if (s == null)
                return false;
            if (pos < 0 || pos >= s.Length)
            {
                error = BASSError.BASS_ERROR_POSITION;
                return false;
            }
            s.Position = pos / s.FrameBytes * s.FrameBytes;
            return true;
        }

        public static long BASS_ChannelSeconds2Bytes(int handle, double pos)
        {
            Stream s = Find(handle);
            return s == null ? -1 : (long)(pos * s.BytesPerSecond) / s.FrameBytes * s.FrameBytes;
        }

        public static double BASS_ChannelBytes2Seconds(int handle, long pos)
        {
            Stream s = Find(handle);
            return s == null ? -1 : (double)pos / s.BytesPerSecond;
        }

        public static bool BASS_StreamFree(int handle)
        {
            lock (streams)
                return streams.Remove(handle);
        }

        /// <summary>
        /// Frees the output device, and with it every stream.
        /// </summary>
        public static bool BASS_Free()
        {
            lock (streams)
                streams.Clear();
            return true;
        }

        public static BASSError BASS_ErrorGetCode()
        {
            return error;
        }
    }
}
