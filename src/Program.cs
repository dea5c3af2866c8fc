/*
 * Entry point: builds the demo with its music and runs it only if connecting to the sync editor
 * succeeds.
 */
using System;
using System.Windows.Forms;
using SlimDX;
using SlimDX.Windows;
using SlimDX.DXGI;
using SlimDX.Direct3D11;
using SlimDX.D3DCompiler;

using Un4seen.Bass;

namespace Lorvetro
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Demo demo = new Demo("data/Vega.mp3");
            if (demo.setup())
                demo.run();
        }
    }

}
