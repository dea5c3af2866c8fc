/*
 * Holds one triangle mesh as CPU arrays of positions, texture coordinates and indices. The arrays
 * are filled in one of three ways: loaded from binary files, built as a single screen quad, or
 * built as a batch of particle quads. They can be moved, scaled and axis-swapped in place, and
 * their bounds can be read. On the first draw they are copied once into Direct3D 11 buffers with a
 * matching input layout. Both draw entry points pack a constant buffer and go through the same
 * private draw path, which binds everything, issues one indexed draw and unbinds the buffers
 * again; edits to the CPU arrays after that first draw no longer reach the GPU.
 */
using System;
using System.Text;
using SlimDX;
using SlimDX.Windows;
using SlimDX.Direct3D11;
using System.Runtime.InteropServices;
using System.IO;

namespace Lorvetro
{
    class Mesh
    {
        /// <summary>
        /// numFace counts triangles; the index count is numFace * 3, which is the value used for
        /// the index buffer size and for DrawIndexed.
        /// </summary>
        private int numPnts, numFace;
        /// <summary>
        /// Set once initGpuBuffers has run, even if it created nothing, and never cleared, so the
        /// GPU buffers are built only on the first draw.
        /// </summary>
        private bool gpuBuffersInitialized;

        private Vector4[] cpu_pnts; 
        private Vector2[] cpu_uv;
        private uint[] cpu_inds;

        private SlimDX.Direct3D11.VertexBufferBinding[] bindings;
        /// <summary>
        /// Three empty bindings written over the vertex slots after each draw, clearing slots 0 to
        /// 2.
        /// </summary>
        private readonly SlimDX.Direct3D11.VertexBufferBinding[] nullBinding = new SlimDX.Direct3D11.VertexBufferBinding[3];
        private InputElement[] elements;
        private InputLayout layout;

        /// <summary>
        /// GPU copies of cpu_pnts, cpu_inds and cpu_uv, created lazily in initGpuBuffers and
        /// released in the finalizer.
        /// </summary>
        private SlimDX.Direct3D11.Buffer pnts, inds, uv;

        /// <summary>
        /// Every field starts empty; Load then always fills the points, and fills faces and UVs
        /// only when their files exist.
        /// </summary>
        public Mesh(string baseName)
        {
            gpuBuffersInitialized = false;
            cpu_pnts = null;
            cpu_uv = null;
            cpu_inds = null;

            numPnts = 0;
            numFace = 0;
            pnts = null;
            inds = null;
            uv = null;

            layout = null;
            bindings = null;

            Load(baseName);
        }

        /// <summary>
        /// Builds one quad spanning -1 to 1 in X and Y at Z = 0, as two triangles with indices
        /// (1,0,2) and (1,2,3).
        /// </summary>
        public Mesh(int width, int height)
        {
            gpuBuffersInitialized = false;

            numPnts = 4;
            numFace = 2;

            cpu_pnts = new Vector4[4];
            cpu_uv = new Vector2[4];
            cpu_inds = new uint[6];

            cpu_inds[0] = 1; cpu_inds[1] = 0; cpu_inds[2] = 2; cpu_inds[3] = 1; cpu_inds[4] = 2; cpu_inds[5] = 3;
                
            float a = 1.0f;
            cpu_pnts[0] = new Vector4(-a, -1f, 0.0f, 1.0f);
            cpu_pnts[1] = new Vector4(a, -1f, 0.0f, 1.0f);
            cpu_pnts[2] = new Vector4(-a, 1f, 0.0f, 1.0f);
            cpu_pnts[3] = new Vector4(a, 1f, 0.0f, 1.0f);

            for (int i=0; i < 4; i++)
            {
                // Maps X and Y from [-1,1] to [0,1] with V flipped: corner (-1,-1) gets UV (0,1)
                // and corner (1,1) gets UV (1,0).
                cpu_uv[i] = new Vector2((cpu_pnts[i].X+1)*0.5f, 1.0f - (cpu_pnts[i].Y+1)*0.5f);
            }

            layout = null;
            bindings = null;
        }

        /// <summary>
        /// Builds numParticles quads of four vertices and two triangles each; for example, 100
        /// particles give 400 vertices and 200 triangles.
        /// </summary>
        public Mesh(int numParticles, float radius)
        {
            gpuBuffersInitialized = false;

            numPnts = numParticles * 4;
            numFace = 2*numParticles;

            cpu_pnts = new Vector4[numPnts];
            cpu_uv = new Vector2[numPnts];
            cpu_inds = new uint[6*numFace];

            for (uint i=0; i < numParticles; i++)
            {
                // Same two-triangle pattern as the single quad, offset by 4 per particle: particle
                // 2 gets indices 9,8,10 and 9,10,11.
                cpu_inds[i * 6] = 1 + i * 4; cpu_inds[i * 6 + 1] = 0 + i * 4; cpu_inds[i * 6 + 2] = 2 + i * 4; cpu_inds[i * 6 + 3] = 1 + i * 4; cpu_inds[i * 6 + 4] = 2 + i * 4; cpu_inds[i * 6 + 5] = 3 + i * 4;
            }

            float a = 1.0f;
            for (int i=0; i < numParticles; i++)
            {
                cpu_pnts[i * 4] = new Vector4(-a, -1f, 0.0f, 1.0f);
                cpu_pnts[i * 4 + 1] = new Vector4(a, -1f, 0.0f, 1.0f);
                cpu_pnts[i * 4 + 2] = new Vector4(-a, 1f, 0.0f, 1.0f);
                cpu_pnts[i * 4 + 3] = new Vector4(a, 1f, 0.0f, 1.0f);
            }
            // UVs are taken from the corner offsets before the loop below overwrites the
            // positions, so each vertex keeps its corner UV while all four vertices of a particle
            // share one point.
            for (int i = 0; i < numPnts; i++)
            {
                cpu_uv[i] = new Vector2((cpu_pnts[i].X + 1) * 0.5f, 1.0f - (cpu_pnts[i].Y + 1) * 0.5f);
            }

            var rng = new Random();
            Vector4 particlePos = new Vector4(0f, 0f, 0f, 1.0f);
            for (int i = 0; i < numParticles; i++)
            {
                // Each coordinate is (random in [0,1) - 0.5) * radius, so particles fill a cube of
                // side radius centred on the origin; W stays 1.
                particlePos = new Vector4(((float)rng.NextDouble() - 0.5f) * radius, ((float)rng.NextDouble() - 0.5f) * radius, ((float)rng.NextDouble() - 0.5f) * radius, 1.0f);
                cpu_pnts[i * 4 + 0] = particlePos;
                cpu_pnts[i * 4 + 1] = particlePos;
                cpu_pnts[i * 4 + 2] = particlePos;
                cpu_pnts[i * 4 + 3] = particlePos;
            }

            layout = null;
            bindings = null;
        }

        ~Mesh()
        {
            cpu_pnts = null;
            cpu_uv = null;
            cpu_inds = null;

            numPnts = 0;
            numFace = 0;
            if (pnts != null)
                pnts.Dispose();
            if (inds != null)
                inds.Dispose();
            if (uv != null)
                uv.Dispose();
            if (layout != null)
                layout.Dispose();
        }

        /// <summary>
        /// Scans every point for the per-axis minimum and maximum and returns W = 1 for both; with
        /// no points, min stays at 1e8 and max at -1e8 on each axis.
        /// </summary>
        public void getBounds(out Vector4 min, out Vector4 max)
        {
            float big_number = 100000000f;
            float minx = big_number, miny = big_number, minz = big_number;
            float maxx = -big_number, maxy = -big_number, maxz = -big_number;

            for (int i = 0; i < numPnts; i++)
            {
                float x = cpu_pnts[i].X;
                float y = cpu_pnts[i].Y;
                float z = cpu_pnts[i].Z;

                if (minx > x)
                    minx = x;
                if (miny > y)
                    miny = y;
                if (minz > z)
                    minz = z;
                if (maxx < x)
                    maxx = x;
                if (maxy < y)
                    maxy = y;
                if (maxz < z)
                    maxz = z;
            }

            min.X = minx;
            min.Y = miny;
            min.Z = minz;
            min.W = 1f;
            max.X = maxx;
            max.Y = maxy;
            max.Z = maxz;
            max.W = 1f;
        }

        public void translate(float x, float y, float z)
        {
            for (int i = 0; i < numPnts; i++)
            {
                // W of the offset is 0, so each point keeps its W (1 from every constructor and
                // from Load).
                cpu_pnts[i] += new Vector4(x, y, z, 0f);
            }
        }

        public void scale(float scale)
        {
            // The per-axis scale leaves W as it is, or the perspective divide would undo the scale.
            this.scale(scale, scale, scale);
        }

        /// <summary>
        /// Scales X, Y and Z independently; a negative factor mirrors that axis, which LoadLetter
        /// relies on.
        /// </summary>
        public void scale(float sx, float sy, float sz)
        {
            for (int i = 0; i < numPnts; i++)
            {
                cpu_pnts[i].X *= sx;
                cpu_pnts[i].Y *= sy;
                cpu_pnts[i].Z *= sz;
            }
        }

        /// <summary>
        /// Swaps X and Z of each point: (1, 0, 2) becomes (2, 0, 1).
        /// </summary>
        public void rotate90Y()
        {
            for (int i = 0; i < numPnts; i++)
            {
                float tmp = cpu_pnts[i].X;
                cpu_pnts[i].X = cpu_pnts[i].Z;
                cpu_pnts[i].Z = tmp;
            }
        }

        /// <summary>
        /// Creates each GPU buffer only if its CPU array exists and no buffer exists yet, counting
        /// the vertex streams to size the input layout.
        /// </summary>
        private void initGpuBuffers(SlimDX.Direct3D11.Device device, SlimDX.Direct3D11.EffectTechnique technique)
        {

            int numVariables = 0;
            if (cpu_inds != null && inds == null)
            {
                // Create Indices
                using (var indStream = new SlimDX.DataStream(cpu_inds, true, false))
                {
                    inds = new SlimDX.Direct3D11.Buffer(device, indStream,
                        new SlimDX.Direct3D11.BufferDescription(numFace * 3 * sizeof(uint),
                        SlimDX.Direct3D11.ResourceUsage.Default, SlimDX.Direct3D11.BindFlags.IndexBuffer, 
                        SlimDX.Direct3D11.CpuAccessFlags.None,
                        SlimDX.Direct3D11.ResourceOptionFlags.None,
                        sizeof(uint)));
                }
            }

            if (cpu_pnts != null && pnts == null)
            {
                // Create Vertex Data
                using (var pntsStream = new SlimDX.DataStream(cpu_pnts, true, false))
                {
                    pnts = new SlimDX.Direct3D11.Buffer(device, pntsStream,
                        new SlimDX.Direct3D11.BufferDescription(numPnts * 4 * sizeof(float),
                        SlimDX.Direct3D11.ResourceUsage.Default, BindFlags.VertexBuffer,
                        SlimDX.Direct3D11.CpuAccessFlags.None,
                        SlimDX.Direct3D11.ResourceOptionFlags.None,
                        4 * sizeof(float)));
                }
                // Only vertex streams count toward numVariables; the index buffer is not an input
                // element.
                numVariables++;
            }

            if (cpu_uv != null && uv == null)
            {
                using (var uvStream = new SlimDX.DataStream(cpu_uv, true, false))
                {
                    uv = new SlimDX.Direct3D11.Buffer(device, uvStream,
                        new SlimDX.Direct3D11.BufferDescription(numPnts * 2 * sizeof(float),
                        SlimDX.Direct3D11.ResourceUsage.Default, BindFlags.VertexBuffer,
                        SlimDX.Direct3D11.CpuAccessFlags.None,
                        SlimDX.Direct3D11.ResourceOptionFlags.None,
                        2 * sizeof(float)));
                }
                numVariables++;
            }

            if (numVariables > 0)
            {
                elements = new InputElement[numVariables];
                bindings = new VertexBufferBinding[numVariables];

                // var_offset is both the array index and the input slot, so positions take slot 0
                // and UVs slot 1 when both exist, or UVs take slot 0 when they are alone.
                int var_offset = 0;
                if (pnts != null)
                {
                    elements[var_offset] = new InputElement("POSITION", 0, SlimDX.DXGI.Format.R32G32B32A32_Float, 0, var_offset);
                    bindings[var_offset] = new VertexBufferBinding(pnts, 4 * sizeof(float), 0);
                    var_offset++;
                }
                if (uv != null)
                {
                    elements[var_offset] = new InputElement("TEXCOORD", 0, SlimDX.DXGI.Format.R32G32_Float, 0, var_offset);
                    bindings[var_offset] = new VertexBufferBinding(uv, 2 * sizeof(float), 0);
                    var_offset++;
                }

                // The layout is matched against the input signature of pass 0 of the technique
                // given on the first draw, so later draws need a technique with a compatible
                // vertex input.
                layout = new InputLayout(device, technique.GetPassByIndex(0).Description.Signature, elements);
            }
            gpuBuffersInitialized = true;
        }

        /// <summary>
        /// Explicit offsets put the matrix in bytes 0-63 and three Vector4 values at 64, 80 and 96,
        /// giving 112 bytes, a multiple of 16 as Direct3D 11 constant buffers require.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        struct ConstantBuffer
        {
            [FieldOffset(0)]
            public Matrix modelViewProjection;
            [FieldOffset(64)]
            public Vector4 billUp;
            [FieldOffset(80)]
            public Vector4 billRight;
            [FieldOffset(96)]
            public Vector4 timeAmpRtwRth;
        }

        /// <summary>
        /// Builds the GPU buffers on first use, binds texture, layout, index and vertex buffers,
        /// uploads the uniforms, draws every indexed triangle, then unbinds the index and vertex
        /// buffers.
        /// </summary>
        private void Draw(ref SlimDX.Direct3D11.Device device, SlimDX.Direct3D11.Effect effect, SlimDX.Direct3D11.EffectTechnique technique, Texture tex, ConstantBuffer uniforms)
        {
            if (!gpuBuffersInitialized)
            {
                initGpuBuffers(device, technique);
            }
            effect.GetVariableByName("tex").AsResource().SetResource(tex.TexView); // puts the texture in the shader

            device.ImmediateContext.InputAssembler.InputLayout = layout; 
            device.ImmediateContext.InputAssembler.PrimitiveTopology = SlimDX.Direct3D11.PrimitiveTopology.TriangleList;
            device.ImmediateContext.InputAssembler.SetIndexBuffer(inds, SlimDX.DXGI.Format.R32_UInt, 0);
            device.ImmediateContext.InputAssembler.SetVertexBuffers(0, bindings);

            SlimDX.Direct3D11.Buffer constantBuffer;
            // A new constant buffer is filled from the uniforms struct on every call and disposed
            // right after the draw.
            using (var constantStream = new SlimDX.DataStream(Marshal.SizeOf(typeof(ConstantBuffer)), true, true))
            {
                constantStream.Write<ConstantBuffer>(uniforms);
                // Rewinds the stream so the buffer is initialised from the start of the written
                // data.
                constantStream.Position = 0;
                constantBuffer = new SlimDX.Direct3D11.Buffer(device, constantStream, new SlimDX.Direct3D11.BufferDescription(Marshal.SizeOf(typeof(ConstantBuffer)),
                    SlimDX.Direct3D11.ResourceUsage.Default, SlimDX.Direct3D11.BindFlags.ConstantBuffer,
                    SlimDX.Direct3D11.CpuAccessFlags.None,
                    SlimDX.Direct3D11.ResourceOptionFlags.None,
                    Marshal.SizeOf(typeof(ConstantBuffer))));
            }

            // The constant buffer is bound to vertex shader slot 0 after Apply, so the pass's own
            // bindings cannot replace it before the draw.
            technique.GetPassByIndex(0).Apply(device.ImmediateContext);
            device.ImmediateContext.VertexShader.SetConstantBuffer(constantBuffer, 0);
            // Draws numFace * 3 indices; for example, the single quad draws 6.
            device.ImmediateContext.DrawIndexed(numFace * 3, 0, 0);
            constantBuffer.Dispose();

            // Leaves no mesh buffers attached to the input assembler for whatever is drawn next.
            device.ImmediateContext.InputAssembler.SetIndexBuffer(null, SlimDX.DXGI.Format.Unknown, 0);
            device.ImmediateContext.InputAssembler.SetVertexBuffers(0, nullBinding);
        }

        /// <summary>
        /// Fills the uniforms for a plain mesh: the billboard vectors are zero and the last vector
        /// holds 0, 0, 1280 and 720.
        /// </summary>
        public void DrawMesh(ref SlimDX.Direct3D11.Device device, SlimDX.Direct3D11.Effect effect, SlimDX.Direct3D11.EffectTechnique technique, Texture tex, Matrix modelViewProjection)
        {
            ConstantBuffer uniforms;
            uniforms.modelViewProjection = modelViewProjection;
            uniforms.billUp = uniforms.billRight = new Vector4(0.0f);
            uniforms.timeAmpRtwRth = new Vector4(0.0f, 0.0f, 1280.0f, 720.0f);

            Draw(ref device, effect, technique, tex, uniforms);
        }

        /// <summary>
        /// Same path as DrawMesh but passes the caller's billboard vectors, time and amp, with the
        /// same fixed 1280 and 720 as the last two components.
        /// </summary>
        public void DrawParticles(ref SlimDX.Direct3D11.Device device, SlimDX.Direct3D11.Effect effect, 
            SlimDX.Direct3D11.EffectTechnique technique, 
            Texture tex, 
            Matrix modelViewProjection, 
            Vector4 billUp, 
            Vector4 billRight, 
            float time, 
            float amp)
        {
            ConstantBuffer uniforms;
            uniforms.modelViewProjection = modelViewProjection;
            uniforms.billUp = billUp;
            uniforms.billRight = billRight;
            uniforms.timeAmpRtwRth = new Vector4(time, amp, 1280f, 720f);

            Draw(ref device, effect, technique, tex, uniforms);
        }

        /// <summary>
        /// Reads baseName.pnts, which is required, then baseName.face and baseName.uv, which are
        /// each optional; a missing .pnts file makes the FileStream constructor throw.
        /// </summary>
        public void Load(string baseName)
        {
            string pnts_fname, face_fname, uv_fname;
            pnts_fname = baseName + ".pnts";
            face_fname = baseName + ".face";
            uv_fname = baseName + ".uv";

            FileStream fs_pnts = new FileStream(pnts_fname, FileMode.Open, FileAccess.Read);
            BinaryReader br_pnts = new BinaryReader(fs_pnts, System.Text.Encoding.Unicode);

            // The .pnts layout is an Int32 count followed by three single-precision floats per
            // point; W is set to 1 rather than read.
            numPnts = br_pnts.ReadInt32();
            cpu_pnts = new Vector4[numPnts];
            for (int i = 0; i < numPnts; i++)
            {
                cpu_pnts[i].X = br_pnts.ReadSingle();
                cpu_pnts[i].Y = br_pnts.ReadSingle();
                cpu_pnts[i].Z = br_pnts.ReadSingle();
                cpu_pnts[i].W = 1.0f;
            }
            br_pnts.Close();

            // Load faces
            if (File.Exists(face_fname))
            {
                FileStream fs_face = new FileStream(face_fname, FileMode.Open, FileAccess.Read);
                BinaryReader br_face = new BinaryReader(fs_face, System.Text.Encoding.Unicode);
                // The .face layout is an Int32 triangle count followed by three UInt32 vertex
                // indices per triangle; without this file cpu_inds stays as before and no index
                // buffer is created if it is null.
                numFace = br_face.ReadInt32();
                cpu_inds = new uint[3 * numFace];
                for (int i = 0; i < numFace; i++)
                {
                    cpu_inds[i * 3] = br_face.ReadUInt32();
                    cpu_inds[i * 3 + 1] = br_face.ReadUInt32();
                    cpu_inds[i * 3 + 2] = br_face.ReadUInt32();
                }
                br_face.Close();
            }

            // Load uv
            if (File.Exists(uv_fname))
            {
                FileStream fs_uv = new FileStream(uv_fname, FileMode.Open, FileAccess.Read);
                BinaryReader br_uv = new BinaryReader(fs_uv, System.Text.Encoding.Unicode);
                // This count does not size the array; one X,Y float pair is read for each of the
                // numPnts points.
                UInt32 numUV = br_uv.ReadUInt32();
                cpu_uv = new Vector2[numPnts];
                for (int i = 0; i < numPnts; i++)
                {
                    cpu_uv[i].X = br_uv.ReadSingle();
                    cpu_uv[i].Y = br_uv.ReadSingle();
                }
                br_uv.Close();
            }
        }
    }
}
