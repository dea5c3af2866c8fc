// Stand-in for SlimDX's DXGI, Direct3D 11 and D3DCompiler. A renderer is not rebuilt: these are the
// types and members that Lorvetro calls, holding what they are given and drawing nothing. The
// files that Lorvetro names are read, so a missing one throws as it would on Windows.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using SlimDX.D3DCompiler;
using SlimDX.Direct3D11;

namespace SlimDX.DXGI
{
    public enum Format { Unknown, R8G8B8A8_UNorm, D32_Float, R32G32B32A32_Float, R32G32_Float, R32_UInt }
    public enum SwapEffect { Discard, Sequential }
    public enum Usage { RenderTargetOutput }
    [Flags] public enum SwapChainFlags { None = 0 }
    [Flags] public enum PresentFlags { None = 0 }
    [Flags] public enum WindowAssociationFlags { None = 0, IgnoreAll = 7 }

    public struct SampleDescription
    {
        public int Count, Quality;

        public SampleDescription(int count, int quality) { Count = count; Quality = quality; }
    }

    public struct ModeDescription
    {
        public int Width, Height;
        public Rational RefreshRate;
        public Format Format;

        public ModeDescription(int width, int height, Rational refreshRate, Format format)
        {
            Width = width; Height = height; RefreshRate = refreshRate; Format = format;
        }
    }

    public struct SwapChainDescription
    {
        public int BufferCount;
        public ModeDescription ModeDescription;
        public bool IsWindowed;
        public IntPtr OutputHandle;
        public SampleDescription SampleDescription;
        public SwapEffect SwapEffect;
        public Usage Usage;
        public SwapChainFlags Flags;
    }

    public class Output : ComObject { }

    public class Factory : ComObject
    {
        /// <summary>
        /// Does nothing here, while DXGI uses these flags to choose which of the window's keys,
        /// such as Alt+Enter, it handles itself.
        /// </summary>
        public void SetWindowAssociation(IntPtr handle, WindowAssociationFlags flags) { }
    }

    public class SwapChain : ComObject
    {
        internal readonly Texture2D BackBuffer;
        public bool IsFullScreen;

        internal SwapChain(SwapChainDescription description)
        {
            BackBuffer = new Texture2D(null, new Texture2DDescription
            {
                Width = description.ModeDescription.Width,
                Height = description.ModeDescription.Height,
                Format = description.ModeDescription.Format,
            });
        }

        /// <summary>
        /// Makes a new object on each call, while SlimDX returns the factory that created the swap
        /// chain.
        /// </summary>
        public T GetParent<T>() where T : ComObject, new() { return new T(); }

        /// <summary>
        /// Only records the flag and changes no display mode, unlike DXGI, which switches the
        /// output into or out of full screen.
        /// </summary>
        public void SetFullScreenState(bool isFullScreen, Output target) { IsFullScreen = isFullScreen; }

        /// <summary>
        /// Shows nothing, while DXGI shows the back buffer in the window at this call.
        /// </summary>
        public void Present(int syncInterval, PresentFlags flags) { }
    }
}

namespace SlimDX.Direct3D11
{
    using SlimDX.DXGI;

    public enum DriverType { Hardware }
    [Flags] public enum DeviceCreationFlags { None = 0, Debug = 2 }
    [Flags] public enum BindFlags { None = 0, VertexBuffer = 1, IndexBuffer = 2, ConstantBuffer = 4, ShaderResource = 8, RenderTarget = 32, DepthStencil = 64 }
    [Flags] public enum CpuAccessFlags { None = 0 }
    [Flags] public enum ResourceOptionFlags { None = 0 }
    public enum ResourceUsage { Default, Immutable }
    [Flags] public enum FilterFlags { None = 0, Box = 4 }
    [Flags] public enum DepthStencilClearFlags { Depth = 1, Stencil = 2 }
    public enum PrimitiveTopology { Undefined, TriangleList }

    public class Device : ComObject
    {
        public readonly DeviceContext ImmediateContext = new DeviceContext();

        public static void CreateWithSwapChain(DriverType driverType, DeviceCreationFlags flags,
            SwapChainDescription swapChainDescription, out Device device, out SwapChain swapChain)
        {
            // Ignores the driver type and flags and needs no graphics hardware, unlike Direct3D,
            // which fails when it cannot create the device.
            device = new Device();
            swapChain = new SwapChain(swapChainDescription);
        }
    }

    public class DeviceContext : ComObject
    {
        public readonly OutputMergerWrapper OutputMerger = new OutputMergerWrapper();
        public readonly RasterizerWrapper Rasterizer = new RasterizerWrapper();
        public readonly InputAssemblerWrapper InputAssembler = new InputAssemblerWrapper();
        public readonly VertexShaderWrapper VertexShader = new VertexShaderWrapper();

        /// <summary>
        /// This call and the clear and draw calls below change nothing, while Direct3D clears the
        /// views and draws.
        /// </summary>
        public void ClearDepthStencilView(DepthStencilView view, DepthStencilClearFlags flags, float depth, byte stencil) { }

        public void ClearRenderTargetView(RenderTargetView view, Color4 color) { }

        public void DrawIndexed(int indexCount, int startIndexLocation, int baseVertexLocation) { }
    }

    public class OutputMergerWrapper
    {
        public DepthStencilView DepthStencilView;
        public RenderTargetView RenderTargetView;

        public void SetTargets(RenderTargetView renderTargetView) { SetTargets(null, renderTargetView); }

        public void SetTargets(DepthStencilView depthStencilView, RenderTargetView renderTargetView)
        {
            DepthStencilView = depthStencilView;
            RenderTargetView = renderTargetView;
        }
    }

    public class RasterizerWrapper
    {
        public Viewport[] Viewports;

        public void SetViewports(params Viewport[] viewports) { Viewports = viewports; }
    }

    public class InputAssemblerWrapper
    {
        public InputLayout InputLayout { get; set; }
        public PrimitiveTopology PrimitiveTopology { get; set; }
        public Buffer IndexBuffer;
        public VertexBufferBinding[] VertexBuffers;

        public void SetIndexBuffer(Buffer indexBuffer, Format format, int offset) { IndexBuffer = indexBuffer; }

        public void SetVertexBuffers(int firstSlot, params VertexBufferBinding[] bindings) { VertexBuffers = bindings; }
    }

    public class VertexShaderWrapper
    {
        public Buffer ConstantBuffer;

        /// <summary>
        /// Keeps a single buffer whatever the slot, while Direct3D binds each slot separately.
        /// </summary>
        public void SetConstantBuffer(Buffer constantBuffer, int slot) { ConstantBuffer = constantBuffer; }
    }

    public struct Viewport
    {
        public float X, Y, Width, Height, MinZ, MaxZ;

        public Viewport(float x, float y, float width, float height, float minZ, float maxZ)
        {
            X = x; Y = y; Width = width; Height = height; MinZ = minZ; MaxZ = maxZ;
        }
    }

    public abstract class Resource : ComObject
    {
        /// <summary>
        /// Returns the one back buffer for any index.
        /// </summary>
        public static T FromSwapChain<T>(SwapChain swapChain, int index) where T : Resource
        {
            return (T)(Resource)swapChain.BackBuffer;
        }
    }

    public struct Texture2DDescription
    {
        public int ArraySize, Width, Height, MipLevels;
        public CpuAccessFlags CpuAccessFlags;
        public BindFlags BindFlags;
        public ResourceOptionFlags OptionFlags;
        public ResourceUsage Usage;
        public Format Format;
        public SampleDescription SampleDescription;
    }

    public struct ImageLoadInformation
    {
        public Format Format;
        public BindFlags BindFlags;
        public ResourceUsage Usage;
        public int MipLevels;
        public FilterFlags MipFilterFlags;

        public static ImageLoadInformation FromDefaults() { return new ImageLoadInformation(); }
    }

    public class Texture2D : Resource
    {
        public readonly Texture2DDescription Description;
        internal byte[] FileData;

        public Texture2D(Device device, Texture2DDescription description) { Description = description; }

        /// <summary>
        /// Keeps the file's bytes undecoded, so width, height and mip levels stay zero, unlike
        /// SlimDX, which decodes the image and fills them in.
        /// </summary>
        public static Texture2D FromFile(Device device, string fileName, ImageLoadInformation loadInfo)
        {
            return new Texture2D(device, new Texture2DDescription { Format = loadInfo.Format, BindFlags = loadInfo.BindFlags })
            {
                FileData = File.ReadAllBytes(fileName)
            };
        }
    }

    public class Buffer : Resource
    {
        public readonly BufferDescription Description;
        internal readonly byte[] Data;

        public Buffer(Device device, DataStream data, BufferDescription description)
        {
            Description = description;
            Data = data.Data;
        }
    }

    public struct BufferDescription
    {
        public int SizeInBytes, StructureByteStride;
        public ResourceUsage Usage;
        public BindFlags BindFlags;
        public CpuAccessFlags CpuAccessFlags;
        public ResourceOptionFlags OptionFlags;

        public BufferDescription(int sizeInBytes, ResourceUsage usage, BindFlags bindFlags, CpuAccessFlags cpuAccessFlags,
            ResourceOptionFlags optionFlags, int structureByteStride)
        {
            SizeInBytes = sizeInBytes; Usage = usage; BindFlags = bindFlags; CpuAccessFlags = cpuAccessFlags;
            OptionFlags = optionFlags; StructureByteStride = structureByteStride;
        }
    }

    public class ResourceView : ComObject
    {
        public readonly Resource Resource;

        protected ResourceView(Resource resource) { Resource = resource; }
    }

    public class ShaderResourceView : ResourceView
    {
        public ShaderResourceView(Device device, Resource resource) : base(resource) { }
    }

    public class RenderTargetView : ResourceView
    {
        public RenderTargetView(Device device, Resource resource) : base(resource) { }
    }

    public class DepthStencilView : ResourceView
    {
        public DepthStencilView(Device device, Resource resource) : base(resource) { }
    }

    public struct VertexBufferBinding
    {
        public Buffer Buffer;
        public int Stride, Offset;

        public VertexBufferBinding(Buffer buffer, int stride, int offset) { Buffer = buffer; Stride = stride; Offset = offset; }
    }

    public struct InputElement
    {
        public string SemanticName;
        public int SemanticIndex, AlignedByteOffset, Slot;
        public Format Format;

        public InputElement(string name, int index, Format format, int offset, int slot)
        {
            SemanticName = name; SemanticIndex = index; Format = format; AlignedByteOffset = offset; Slot = slot;
        }
    }

    public class InputLayout : ComObject
    {
        public readonly InputElement[] Elements;

        /// <summary>
        /// Does not check the elements against the shader signature, unlike Direct3D, which throws
        /// when they do not match.
        /// </summary>
        public InputLayout(Device device, ShaderSignature shaderSignature, InputElement[] elements) { Elements = elements; }
    }

    /// <summary>
    /// Knows the techniques that its source declares; a name it does not hold throws.
    /// </summary>
    public class Effect : ComObject
    {
        readonly Dictionary<string, EffectTechnique> techniques = new Dictionary<string, EffectTechnique>();

        public Effect(Device device, ShaderBytecode data)
        {
            foreach (Match m in Regex.Matches(data.Source, @"\btechnique11\s+(\w+)"))
                techniques[m.Groups[1].Value] = new EffectTechnique();
        }

        public EffectTechnique GetTechniqueByName(string name)
        {
            EffectTechnique technique;
            if (!techniques.TryGetValue(name, out technique))
                throw new ArgumentException("The effect has no technique " + name);
            return technique;
        }

        public EffectVariable GetVariableByName(string name) { return new EffectResourceVariable(); }
    }

    public class EffectVariable
    {
        public EffectResourceVariable AsResource() { return (EffectResourceVariable)this; }
    }

    public class EffectResourceVariable : EffectVariable
    {
        public ShaderResourceView Resource;

        public void SetResource(ShaderResourceView view) { Resource = view; }
    }

    public class EffectTechnique
    {
        readonly EffectPass pass = new EffectPass();

        /// <summary>
        /// Returns the same pass for every index.
        /// </summary>
        public EffectPass GetPassByIndex(int index) { return pass; }
    }

    public class EffectPass
    {
        public readonly EffectPassDescription Description = new EffectPassDescription();

        public void Apply(DeviceContext context) { }
    }

    public class EffectPassDescription
    {
        public readonly ShaderSignature Signature = new ShaderSignature();
    }
}

namespace SlimDX.D3DCompiler
{
    public enum ShaderFlags { None = 0 }
    public enum EffectFlags { None = 0 }

    public class ShaderSignature : ComObject { }

    /// <summary>
    /// Holds the effect's source as read from its file.
    /// </summary>
    public class ShaderBytecode : ComObject
    {
        internal readonly string Source;

        ShaderBytecode(string source) { Source = source; }

        public static ShaderBytecode CompileFromFile(string fileName, string profile, ShaderFlags shaderFlags, EffectFlags effectFlags)
        {
            // Reads the file but does not compile it, so HLSL errors go unreported and the profile
            // is ignored, unlike SlimDX, which throws when compilation fails.
            return new ShaderBytecode(File.ReadAllText(fileName));
        }
    }
}
