/*
 * Owns the Direct3D 11 window and draws the demo each frame from the music clock. The constructor
 * creates a 1280 by 720 form, a debug device with a two-buffer swap chain, a depth texture and an
 * offscreen colour target of the same size. It then compiles every .fx file under shaders/ into
 * the effect table, loads meshes and textures and switches to fullscreen. In render's message
 * loop, each frame updates the sync device, draws the scene offscreen and then to the back buffer,
 * overlays the offscreen copy with the Glow technique and presents. Escape leaves fullscreen and
 * ends the loop.
 */
using System;
using System.Collections.Generic;

using SlimDX;
using SlimDX.Windows;
using SlimDX.DXGI;
using SlimDX.Direct3D11;
using SlimDX.D3DCompiler;

using System.Diagnostics;

using System.IO;
using System.Windows.Forms;

namespace Lorvetro
{
    class Engine
    {
        delegate void breaker();

        SlimDX.Direct3D11.Device device;
        SwapChain                swapChain;
        RenderForm               form;
        Factory                  factory;
        Texture2D                backBuffer;
        RenderTargetView         renderView;
        Dictionary<String,Effect>effect;
        
        Audio audio;
        
        Texture depth;      // Only necessary for the first pass
        Texture rttTest;

        Device sync;        // The sync tracker

        Mesh    sjakk;
        Texture sjakkTex;

        Texture partTex;

        Mesh rttMesh;

        Mesh particles;
        Mesh particles2;

        Scrollzor scrollzor;

        public Engine(Audio a, Device s)
        {
            // Init window
            audio = a;
            sync = s;
            form = new RenderForm("DemoMaker");
            form.Width = 1280;
            form.Height = 720;

            // Init device and swapchain
            SlimDX.DXGI.SwapChainDescription ds;
            ds = new SlimDX.DXGI.SwapChainDescription();

            ds.BufferCount = 2;
            ds.ModeDescription = new SlimDX.DXGI.ModeDescription( form.ClientSize.Width, form.ClientSize.Height,
                                 new Rational(60, 1), SlimDX.DXGI.Format.R8G8B8A8_UNorm); // 8 bits per floating through RGBA
            ds.IsWindowed = true;
            ds.OutputHandle = form.Handle;
            ds.SampleDescription = new SlimDX.DXGI.SampleDescription(1, 0);
            ds.SwapEffect = SlimDX.DXGI.SwapEffect.Sequential;
            ds.Usage = SlimDX.DXGI.Usage.RenderTargetOutput;
            ds.Flags = 0;

            SlimDX.Direct3D11.Device.CreateWithSwapChain(DriverType.Hardware, DeviceCreationFlags.Debug, 
                ds, out device, out swapChain);

            // make the window associated with the DXGI factory
            factory = swapChain.GetParent<Factory>();
            // IgnoreAll stops DXGI from acting on window messages such as Alt+Enter by itself, so
            // fullscreen changes happen only through SetFullScreenState calls here.
            factory.SetWindowAssociation(form.Handle, WindowAssociationFlags.IgnoreAll);

            // Init backbuffer and target view
            backBuffer = SlimDX.Direct3D11.Resource.FromSwapChain<Texture2D>(swapChain, 0);
            renderView = new RenderTargetView(device, backBuffer);

            // Retrieve a depth/stencil texture
            depth = new Texture( device, SlimDX.DXGI.Format.D32_Float, form.ClientSize.Width, 
                form.ClientSize.Height, BindFlags.DepthStencil);
            
            // Same as backbuffer, but for render-to-texture.
            rttTest = new Texture( device, SlimDX.DXGI.Format.R8G8B8A8_UNorm, form.ClientSize.Width,
                form.ClientSize.Height, BindFlags.ShaderResource | BindFlags.RenderTarget);

            // Init Effects
            effect = new Dictionary<string, Effect>();
            // This must run before any draw, because drawScene and render look effects up by name;
            // a shaders/TexTri.fx file must exist with the Render, Particles, Scroller and Glow
            // techniques.
            compileShaders();

            // Bind render targets
            device.ImmediateContext.OutputMerger.SetTargets(depth.dsView, renderView);

            // Set viewport
            device.ImmediateContext.Rasterizer.SetViewports(
                new Viewport( 0, 0, form.ClientSize.Width, form.ClientSize.Height, 0.0f, 1.0f) );

            // Need a mesh for rtt.
            sjakk = new Mesh("data/sjakk12-1.rmsh");
            sjakkTex = new Texture(device, "data/sjakk12.png");

            partTex = new Texture(device, "data/particle.png");

            rttMesh = new Mesh(100, 100);

            particles = new Mesh(100, 40f);
            particles2 = new Mesh(150,20f);

            // go fullscreen
            swapChain.SetFullScreenState(true, null);
            
            scrollzor = new Scrollzor();

            form.KeyUp += new KeyEventHandler(KeyMofo);
        }

        protected void KeyMofo(object sender, KeyEventArgs e)
        {
            // Fullscreen is left before Application.Exit, which ends the MessagePump loop in
            // render and lets run go on to stop the audio.
            if (e.KeyCode == Keys.Escape) {
                swapChain.SetFullScreenState(false, null);
                Application.Exit();
            }
        }

        /// <summary>
        /// As a finalizer this runs on the finalizer thread at no fixed time after the engine
        /// becomes unreachable. The views and back buffer are released before the device and swap
        /// chain.
        /// </summary>
        ~Engine()
        {
            // Destroy the shaders and then the effects.

            foreach (KeyValuePair<String, Effect> ef in effect)     ef.Value.Dispose(  );
                   
            renderView.Dispose();       // Layer 3 -- RTV
            backBuffer.Dispose();       // Layer 2 -- Texture2D

            device.Dispose();           // Layer 1 -- Device
            swapChain.SetFullScreenState(false, null);  // get out of fs
            swapChain.Dispose();        // Layer 0 -- ...Inhibitor
        }

        public void compileShaders()
        {
            DirectoryInfo d = new DirectoryInfo("shaders/");
            FileInfo[] fi = d.GetFiles("*.fx");

            foreach (FileInfo file in fi)
            {
                string shaderName = Path.GetFileNameWithoutExtension(file.Name);

                ShaderBytecode compiledShader = 
                    ShaderBytecode.CompileFromFile(file.FullName, "fx_5_0", 0, 0);

                Effect ef = new Effect(device, compiledShader);

                effect.Add(shaderName, ef);
            }
        }

        private void drawScene(float time, double row, RenderTargetView rtv, DepthStencilView dsv
            , int w, int h, double row2)
        {
            // The fixed 45 degree field of view uses the target's own w and h for the aspect
            // ratio.
            Matrix proj = Matrix.PerspectiveFovLH(0.785f, (float)w/(float)h, 1f, 1000f);
            
            Color4 clear = new Color4(1.0f, 0.0f, 0.0f, 0.0f);

            device.ImmediateContext.Rasterizer.SetViewports(new Viewport(0, 0, w,h, 0f, 1f));
            
            // With no depth view only the colour target is bound; otherwise depth is cleared to
            // 1.0, the far plane, before drawing.
            if (dsv == null) {
                device.ImmediateContext.OutputMerger.SetTargets(rtv);
            } else {
                device.ImmediateContext.OutputMerger.SetTargets(dsv, rtv);
                device.ImmediateContext.ClearDepthStencilView(dsv, DepthStencilClearFlags.Depth | DepthStencilClearFlags.Stencil, 1.0f, 0);
            }

            float d = 0.0f;
            // d lifts the chess mesh at the start and lets it sink linearly into place: 100 at
            // time 0, 50 at time 6 and 0 from time 12 on.
            if (time < 12.0f)
                d = 100.0f * ((12.0f - time) / 12.0f);
            

            device.ImmediateContext.ClearRenderTargetView(rtv, clear);

            // Previous transformation
            Matrix trans = Matrix.RotationZ((float)row / 13.0f);
            // With SlimDX's row-vector order the leftmost matrix acts first: the row-driven spin
            // about Z, then a tilt of about -90 degrees about X, then the move in front of the
            // viewer.
            trans *= Matrix.RotationX(-1.57f);
            trans *= Matrix.Translation(-7f, 1f + d, 20f);

            Matrix temp = trans * proj;
            sjakk.DrawMesh(ref device, effect["TexTri"], 
                effect["TexTri"].GetTechniqueByName("Render"), sjakkTex, temp);


            Matrix temp2;
            trans = Matrix.Identity;
            trans *= Matrix.RotationZ((float)row / 40.0f);
            trans *= Matrix.RotationX((float)row / 30.0f);
            trans *= Matrix.Translation(-4f, 0f, 20f);

            // The translation row is cleared and the rest is inverted; rows 0 and 1 of the inverse
            // are the right and up axes along which the particle quads are built to face the view.
            temp2 = trans;
            temp2.set_Rows( 3, new Vector4(0, 0, 0, 1));
            temp2.Invert();

            Vector4 up, right;
            up = temp2.get_Rows(1);
            right = temp2.get_Rows(0);

            temp = trans * proj;
            particles.DrawParticles(ref device, effect["TexTri"],
                effect["TexTri"].GetTechniqueByName("Particles"), partTex, temp, up, right, (float)row / 4f, 1f);

            trans = Matrix.Identity;
            trans *= Matrix.RotationZ((float)row / 50.0f);
            trans *= Matrix.RotationX((float)row / 26.0f);
            trans *= Matrix.Translation(-4f, 0f, 20f);

            temp2 = trans;
            temp2.set_Rows(3, new Vector4(0, 0 + d, 0, 1));
            temp2.Invert();

            up = temp2.get_Rows(1);
            right = temp2.get_Rows(0);

            temp = trans * proj;
            particles2.DrawParticles(ref device, effect["TexTri"],
                effect["TexTri"].GetTechniqueByName("Particles"), partTex, temp, up, right, (float)row / 5f, 2f);

            // The scroller starts at 24 seconds, and its argument grows by five units a second
            // from 0, for example 10 at time 26.
            if (time > 24) {
                scrollzor.Render((time - 24)*5, ref device, partTex, proj, effect["TexTri"],
                    effect["TexTri"].GetTechniqueByName("Scroller"));
            }
        }

        public void render(Audio a)
        {
            // The music starts on the first frame only, so that a pause from the editor holds.
            bool started = false;
            MessagePump.Run(form, delegate()
            {
                if (!started)
                {
                    a.play();
                    started = true;
                }
                // Sync commands from the editor are handled before the time is read, so a seek or
                // pause it sends takes effect in this frame's drawing.
                sync.update((int)a.bass_get_row());

                double t = audio.bass_get_time();
                // The offscreen pass turns with a row of three per second and the on-screen pass
                // with four per second. Both share one depth buffer, which each pass clears.
                drawScene((float)t, t*3, rttTest.RtView, depth.dsView, rttTest.width, rttTest.height, t*4);
                drawScene((float)t, t*4, renderView, depth.dsView, form.ClientSize.Width, form.ClientSize.Height, t*4);
                
                // Glow draws the offscreen colour texture over the back buffer that the second
                // pass left bound, with an identity transform.
                rttMesh.DrawMesh(ref device, effect["TexTri"], effect["TexTri"].GetTechniqueByName("Glow"), rttTest, Matrix.Identity);

                // A sync interval of 3 waits for the third vertical blank, holding the frame rate
                // to a third of the display's refresh rate.
                swapChain.Present(3, PresentFlags.None);

                // Past 100 seconds of music the form closes, which ends the loop and returns to
                // run.
                if (t > 100) // length of demo
                    form.Close();
            });
        }
    }
}
