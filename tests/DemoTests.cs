/*
 * Runs the whole demo against a loopback editor on port 1338. Setup fails while no editor listens
 * and succeeds once one does; a background task then plays the editor's part, pausing playback,
 * checking that row reports stop, and seeking past the end so that run returns.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Lorvetro.Tests
{
    /// <summary>
    /// Tests in one xunit collection never run in parallel, so this class and the device tests
    /// never both bind port 1338.
    /// </summary>
    [Collection("Editor port 1338")]
    public class DemoTests
    {
        [Fact]
        public void DemoStartsWithTheEditorOnlyAndPlaysUntilItSeeksPastTheEnd()
        {
            Exception failure = null;
            bool held = false;
            // An assertion failing on this thread would not reach xunit, so it is caught into
            // failure and checked after Join.
            Thread thread = new Thread(() =>
            {
                try
                {
                    Demo demo = new Demo("data/Vega.mp3");
                    Assert.False(demo.setup());

                    Editor editor = new Editor(1338);
                    Assert.True(demo.setup());
                    Task.Run(() =>
                    {
                        NetworkStream s = editor.Stream;
                        Assert.Equal(3, Editor.Read(s, 5)[0]);      // the demo plays and tells its row
                        s.Write(new byte[] { 4, 1 }, 0, 2);         // PAUSE 1 holds: no more rows
                        Thread.Sleep(300);
                        // Drains the row reports sent before the pause took effect; nothing new
                        // may arrive in the next 300 ms.
                        while (s.DataAvailable)
                            s.ReadByte();
                        Thread.Sleep(300);
                        held = !s.DataAvailable;
                        s.Write(Editor.Command(3, 1750), 0, 5);     // row 1750 is past 100 s
                    });
                    demo.run();
                }
                catch (Exception e)
                {
                    failure = e;
                }
            });
            thread.Start();
            Assert.True(thread.Join(TimeSpan.FromSeconds(60)));
            Assert.Null(failure);
            Assert.True(held);
        }
    }
}
