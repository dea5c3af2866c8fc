/*
 * Drives Device against the test Editor over loopback. Each test connects, writes editor commands
 * as raw bytes, lets one update consume them, and then checks tracks, a saved file or the audio
 * state. Connected listens on port 0 so the system picks a free port, while one test listens on
 * the fixed port 1338 that Device reaches from update by itself.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace Lorvetro.Tests
{
    [Collection("Editor port 1338")]
    public class DeviceTests
    {
        /// <summary>
        /// e.Stream blocks until the greeting exchange is done, so the device is connected and
        /// greeted when this returns.
        /// </summary>
        static Device Connected(string sbase, Audio audio, out NetworkStream editor)
        {
            Device device = new Device(sbase, audio);
            Editor e = new Editor(0);
            Assert.True(device.server_connect("localhost", e.Port));
            editor = e.Stream;
            return device;
        }

        /// <summary>
        /// Sends the commands in one write and lets the device take them in one update.
        /// </summary>
        static void Send(Device device, Stream editor, params byte[][] commands)
        {
            byte[] all = commands.SelectMany(c => c).ToArray();
            editor.Write(all, 0, all.Length);
            // Without the pause, update could run before every byte has arrived and handle only
            // some of the commands.
            Thread.Sleep(200);
            device.update(0);
        }

        static byte[] SetKey(int track, int row, float value, Key.KeyType type)
        {
            // The float's bits travel as an int so that Command writes them big-endian like the
            // other arguments. The type byte follows, giving 1 + 3×4 + 1 = 14 bytes per key.
            int valueBits = BitConverter.ToInt32(BitConverter.GetBytes(value), 0);
            return Editor.Command(0, track, row, valueBits).Concat(new[] { (byte)type }).ToArray();
        }

        [Fact]
        public void WrongGreetingIsRefused()
        {
            // The editor answers with the wrong greeting, so server_connect must return false.
            Editor e = new Editor(0, "hello, world");
            Assert.False(new Device("data/sync", new Audio("data/Vega.mp3")).server_connect("localhost", e.Port));
        }

        [Fact]
        public void TrackIsRequestedEditedAndSaved()
        {
            string sbase = Path.Combine(Path.GetTempPath(), "lorvetro_sync");
            NetworkStream editor;
            Device device = Connected(sbase, new Audio("data/Vega.mp3"), out editor);

            Track cam = device.sync_get_track("cam");
            // Command 2 with track index 0 and name length 3, then the name: 1 + 4 + 4 + 3 = 12
            // bytes.
            Assert.Equal(Editor.Command(2, 0, 3).Concat(Encoding.UTF8.GetBytes("cam")), Editor.Read(editor, 12));
            Assert.Same(cam, device.sync_get_track("cam"));

            Send(device, editor,
                SetKey(0, 10, 2.5f, Key.KeyType.KEY_LINEAR),
                SetKey(0, 10, 4f, Key.KeyType.KEY_STEP),        // replaces the key on row 10
                SetKey(7, 5, 1f, Key.KeyType.KEY_STEP),         // no track 7: dropped
                SetKey(0, 20, 1f, Key.KeyType.KEY_STEP),
                SetKey(0, 30, 9f, Key.KeyType.KEY_RAMP),
                Editor.Command(1, 0, 20),                       // DELETE_KEY
                Editor.Command(5));                             // SAVE_TRACKS

            // Row 10 now holds 4 with a step key, row 20 was deleted and the track-7 key went
            // nowhere, which leaves rows 10 and 30.
            Assert.Equal(new[] { 10, 30 }, cam.keys.Select(k => k.Row));
            // Row 15 lies between the step key at row 10 and the key at row 30, so the value holds
            // at 4.
            Assert.Equal(4f, cam.sync_get_val(15));

            Track saved = new Track("cam");
            // load_data returns 0 here, and the keys read back must match the live track in row,
            // value and type.
            Assert.Equal(0, saved.load_data(Device.sync_track_path(sbase, "cam")));
            Assert.Equal(cam.keys.Select(k => Tuple.Create(k.Row, k.Value, k.Type)),
                saved.keys.Select(k => Tuple.Create(k.Row, k.Value, k.Type)));
        }

        [Fact]
        public void TrackWaitsForTheEditorAndTheDemoOutlivesIt()
        {
            Device device = new Device("data/sync", new Audio("data/Vega.mp3"));
            Track cam = device.sync_get_track("cam");      // never connected: an empty track
            device.update(0);                               // nothing on port 1338

            Editor e = new Editor(1338);
            device.update(0);                               // connects and asks for the track
            NetworkStream editor = e.Stream;
            Assert.Equal(Editor.Command(2, 0, 3).Concat(Encoding.UTF8.GetBytes("cam")), Editor.Read(editor, 12));
            Send(device, editor, SetKey(0, 10, 2.5f, Key.KeyType.KEY_STEP), new byte[] { 4, 0 });   // PAUSE 0 plays
            Assert.Same(cam, device.sync_get_track("cam"));
            Assert.Equal(2.5f, cam.sync_get_val(10));

            editor.Close();                                 // the editor leaves while the music plays
            // The updates after the editor has closed must not throw; the test passes if this loop
            // finishes.
            for (int i = 0; i < 5; i++)
            {
                Thread.Sleep(100);
                device.update(0);
            }
        }

        [Fact]
        public void EditorSeeksPausesAndResumesTheMusic()
        {
            Audio audio = new Audio("data/Vega.mp3");
            NetworkStream editor;
            Device device = Connected("data/sync", audio, out editor);

            Send(device, editor, new byte[] { 4, 0 });                      // PAUSE 0
            Assert.True(audio.IsPlaying);

            Send(device, editor, new byte[] { 4, 1 }, Editor.Command(3, 104));   // PAUSE 1, SET_ROW 104
            Assert.False(audio.IsPlaying);
            // Row 104 lands at 6.0 s, about 17.33 rows per second.
            Assert.Equal(6.0, audio.bass_get_time(), 3);
        }
    }
}
