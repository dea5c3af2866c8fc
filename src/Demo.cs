/*
 * Wires the audio, the sync link and the renderer together; Audio is built first because the other
 * two both hold it.
 */
using System;

using Un4seen.Bass;

using System.Windows.Forms;
using SlimDX;
using SlimDX.Windows;
using SlimDX.DXGI;
using SlimDX.Direct3D11;
using SlimDX.D3DCompiler;



namespace Lorvetro
{
    class Demo
    {
        Audio    audio;
        Engine   engine;
        Device   device;

        string fileName; // For the audio file.
        readonly string HOST = "localhost";
        readonly ushort PORT = 1338;

        public Demo(string fileName)
        {
            this.fileName = fileName;
            this.audio = new Audio(fileName);
            this.device = new Device("data/sync", this.audio);
            this.engine = new Engine( this.audio, this.device );
        }

        public Boolean setup()
        {
            // User setuppering goes here
            Boolean success = device.server_connect(HOST, PORT);
            return success;
        }

        public void run()
        {
            // Playing and then pausing at once leaves the stream loaded and paused until render
            // resumes it on its first frame. stop runs only after the render loop returns.
            audio.play();
            audio.pause(true);
            engine.render(audio);
            audio.stop();
        }
    }
}
