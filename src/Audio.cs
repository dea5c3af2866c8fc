/*
 * Plays one music file through BASS and converts between playback position and tracker rows. The
 * constructor reads the whole file into a pinned array, initialises the default output device and
 * creates a float stream over that memory. play, pause and the row and time methods all act on
 * that one stream handle. stop releases the stream, the pinned data and the device, so nothing
 * else may be called on the instance after it.
 */
using System;

using Un4seen.Bass;

using System.Runtime.InteropServices;
using System.IO;

namespace Lorvetro
{
    class Audio
    {
        const double bpm = 130;             // Beats Per Minute.
        const int    rpb = 8;               // Rows Per Beat
        /// <summary>
        /// At 130 beats a minute and 8 rows per beat this is about 17.33 rows a second.
        /// </summary>
        const double row_rate = (bpm / 60) * rpb;

        private GCHandle _hGCFile;
        private int      stream;               // The active song stream
        private int      fileLength;

        private static BASSError err;
        public BASSError Err { get { return err; } }


        public Audio(String fileName, int replayRate = 44100)
        {
            // Open file and read contents
            FileStream fs = File.OpenRead(fileName);
            this.fileLength = (int)fs.Length;
            byte[] data = new byte[fileLength];
            fs.Read(data, 0, fileLength);
            fs.Close();

            // Load contents in Bass
            this._hGCFile = GCHandle.Alloc(data, GCHandleType.Pinned);
            Bass.BASS_Init(-1, replayRate, BASSInit.BASS_DEVICE_DEFAULT, IntPtr.Zero);
            // The stream reads the file straight from the pinned array's address, so the pin must
            // outlive the stream; otherwise the garbage collector could move the data under it.
            this.stream = Bass.BASS_StreamCreateFile(this._hGCFile.AddrOfPinnedObject(), 0, this.fileLength, BASSFlag.BASS_SAMPLE_FLOAT);
        } // Constructor Audio end

        public bool play()
        {
            if ((this.stream != 0) && Bass.BASS_ChannelPlay(this.stream, false))
            {
                return true;
            }
            else {
                // Err is backed by a static field, so it reports the last failed play of any Audio
                // instance.
                err = Bass.BASS_ErrorGetCode();
                return false;
            }
        }

        public void stop()
        {
            // Stop the stream
            Bass.BASS_ChannelStop(this.stream);

            // The stream reads the pinned file data, so the stream is freed first, then the data
            // and the device.
            Bass.BASS_StreamFree(this.stream);
            this._hGCFile.Free();
            Bass.BASS_Free();
        }

        public void pause(bool b = true)
        {
            if (b) {
                Bass.BASS_ChannelPause(this.stream);
            } else {
                // Passing false resumes from the current position instead of restarting from the
                // beginning.
                Bass.BASS_ChannelPlay(this.stream, false);
            }
        }

        public void bass_set_row(int row)
        {
            // Rows become seconds first, then BASS turns the seconds into a byte offset for the
            // stream's format; row 52, for example, gives 52 / 17.33 = 3 seconds.
            long bpos = Bass.BASS_ChannelSeconds2Bytes(stream, row / row_rate);
            
            Bass.BASS_ChannelSetPosition(stream, bpos, BASSMode.BASS_POS_BYTES);
        }

        public double bass_get_row()
        {
            long bpos = Bass.BASS_ChannelGetPosition(stream, BASSMode.BASS_POS_BYTES);
            double sec = Bass.BASS_ChannelBytes2Seconds(stream, bpos);
            
            // The result is fractional, and callers floor or truncate it when they need a whole
            // row.
            return sec * row_rate;
        }

        public double bass_get_time()
        {
            long bpos = Bass.BASS_ChannelGetPosition(stream, BASSMode.BASS_POS_BYTES);
            double sec = Bass.BASS_ChannelBytes2Seconds(stream, bpos);

            return sec;
        }

        #region Properties
        public long Position
        {
            get
            {
                return Bass.BASS_ChannelGetPosition(this.stream);
            }
            set
            {
                Bass.BASS_ChannelSetPosition(this.stream, value);
            }
        }

        public bool IsPlaying
        {
            get
            {
                return Bass.BASS_ChannelIsActive(this.stream) == BASSActive.BASS_ACTIVE_PLAYING;
            }
        }
        #endregion // Properties
    }
}
