/*
 * Wraps one Direct3D 11 2D texture together with the views used to sample it, render into it or
 * use it for depth. An empty texture is made from a format, a size and bind flags, and its views
 * are created only when first asked for. An image file gives an immutable, mipmapped texture whose
 * shader view exists from the start. The finalizer releases whatever was created.
 */
using SlimDX;
using SlimDX.DXGI;
using SlimDX.Direct3D11;

namespace Lorvetro
{
    public class Texture
    {
        public int width;
        public int height;

        private Format format;
        private SlimDX.Direct3D11.Texture2D texture;
        private SlimDX.Direct3D11.Device device;

        private SlimDX.Direct3D11.ShaderResourceView     textureView;              
        private SlimDX.Direct3D11.RenderTargetView       renderTargetView;
        private SlimDX.Direct3D11.DepthStencilView       depthStencilView;

        /// <summary>
        /// Each view getter builds its view once and caches it. Asking for a view whose bind flag
        /// was not given at construction makes Direct3D refuse to create it.
        /// </summary>
        public ShaderResourceView TexView { get {
            if (textureView == null)
                textureView = new ShaderResourceView(device, this.texture);
            return textureView; } }

        public RenderTargetView RtView { get { 
            if (renderTargetView == null)
                renderTargetView = new RenderTargetView(device, this.texture);
            return renderTargetView; } }

        public DepthStencilView dsView { get {
            if (depthStencilView == null)
                depthStencilView = new DepthStencilView(device, this.texture);
            return depthStencilView; } }

        public Texture(SlimDX.Direct3D11.Device device, Format format, int width, int height, BindFlags bf)
        {
            this.format = format;
            this.width = width;
            this.height = height;

            Texture2DDescription t2d;
            t2d = new Texture2DDescription();

            t2d.ArraySize = 1;
            t2d.CpuAccessFlags = CpuAccessFlags.None;
            t2d.BindFlags = bf;
            t2d.OptionFlags = ResourceOptionFlags.None;
            t2d.Usage = ResourceUsage.Default;
            t2d.Format = this.format;
            t2d.Width = this.width;
            t2d.Height = this.height;
            // One sample and one mip level: no multisampling, and the texture is exactly width by
            // height.
            t2d.SampleDescription = new SampleDescription(1, 0);
            t2d.MipLevels = 1;      // Default when nothing is specified
                                    // MipLevels is a LoD definition
            this.texture = new Texture2D(device, t2d);

            this.textureView = null;
            this.renderTargetView = null;
            this.depthStencilView = null;

            this.device = device;
        }

        public Texture(SlimDX.Direct3D11.Device device, string texName)
        {
            ImageLoadInformation i = SlimDX.Direct3D11.ImageLoadInformation.FromDefaults();
            if (this.format != 0)
                i.Format = this.format;
            i.BindFlags = BindFlags.ShaderResource;
            i.Usage = ResourceUsage.Immutable;
            // MipLevels 0 asks for the full mip chain down to 1 by 1, built with a box filter; a
            // 256 by 256 image, for example, gets 9 levels.
            i.MipLevels = 0;
            i.MipFilterFlags = FilterFlags.Box;

            this.texture = Texture2D.FromFile(device, texName, i);
            this.textureView = new ShaderResourceView(device, this.texture);
            this.renderTargetView = null;
            this.depthStencilView = null;

            this.device = device;
        }

        /// <summary>
        /// As a finalizer this runs whenever the garbage collector reaches the object, not when the
        /// engine stops using the texture.
        /// </summary>
        ~Texture()
        {
            if (textureView != null)        textureView.Dispose();
            if (texture != null)            texture.Dispose();
            if (renderTargetView != null)   renderTargetView.Dispose();
            if (depthStencilView != null)   depthStencilView.Dispose();
        }
    }
}
