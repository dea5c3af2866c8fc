using System;
using SlimDX;
using Xunit;

namespace Lorvetro.Tests
{
    public class CameraTests
    {
        [Fact]
        public void ViewAndProjectionPlaceAPointAsDirect3D()
        {
            Camera camera = new Camera();     // eye (0,1,-5), looking at (0,1,0)

            // The point's row [1 1 0 1] times View and Projection lands in the last row.
            Matrix clip = Matrix.Translation(1, 1, 0) * camera.View * camera.Projection;

            // Left-handed: the point is 5 units ahead and to the right.
            float yScale = (float)(1 / Math.Tan(1.05 / 2));
            Assert.Equal(5f, clip.M44, 4);
            Assert.Equal(yScale / 1.25f / 5f, clip.M41 / clip.M44, 4);
            Assert.Equal(0f, clip.M42 / clip.M44, 4);
            Assert.Equal(100f / 99.9f * (1f - 0.1f / 5f), clip.M43 / clip.M44, 4);
        }
    }
}
