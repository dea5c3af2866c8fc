/*
 * Writes a one-triangle mesh as three binary files that share a base name, then loads it. It
 * checks that the flips and quarter turn used for letters take each point (x,y,z) to (-z,y,x), and
 * that translating by the negated minimum moves the bounds to the origin.
 */
using System.IO;
using SlimDX;
using Xunit;

namespace Lorvetro.Tests
{
    public class MeshTests
    {
        [Fact]
        public void LoadedLetterIsTurnedAndMovedToTheOrigin()
        {
            string baseName = Path.Combine(Path.GetTempPath(), "lorvetro_mesh-1.rmsh");
            // Point file: an int count, then three floats per point: (1,2,3), (4,6,5) and (2,3,4).
            using (BinaryWriter w = new BinaryWriter(File.Create(baseName + ".pnts")))
            {
                w.Write(3);
                foreach (float f in new float[] { 1, 2, 3, 4, 6, 5, 2, 3, 4 })
                    w.Write(f);
            }
            // Face file: an int face count, then three uint vertex indices per face.
            using (BinaryWriter w = new BinaryWriter(File.Create(baseName + ".face")))
            {
                w.Write(1);
                w.Write(0u); w.Write(1u); w.Write(2u);
            }
            // UV file: a uint count, then two floats per coordinate.
            using (BinaryWriter w = new BinaryWriter(File.Create(baseName + ".uv")))
            {
                w.Write(3u);
                foreach (float f in new float[] { 0, 0, 1, 0, 0, 1 })
                    w.Write(f);
            }

            Mesh letter = new Mesh(baseName);
            Vector4 min, max;
            letter.getBounds(out min, out max);
            Assert.Equal(new Vector4(1, 2, 3, 1), min);
            Assert.Equal(new Vector4(4, 6, 5, 1), max);

            // As Scrollzor.LoadLetter: (x,y,z) becomes (-z,y,x), then the minimum goes to 0.
            letter.scale(-1.0f, 1.0f, -1.0f);
            letter.rotate90Y();
            letter.scale(1.0f, 1.0f, -1.0f);
            letter.getBounds(out min, out max);
            // Traced: (1,2,3)→(-3,2,1), (4,6,5)→(-5,6,4) and (2,3,4)→(-4,3,2), so min is (-5,2,1)
            // and max is (-3,6,4).
            Assert.Equal(new Vector4(-5, 2, 1, 1), min);
            Assert.Equal(new Vector4(-3, 6, 4, 1), max);

            letter.translate(-min.X, -min.Y, -min.Z);
            letter.getBounds(out min, out max);
            Assert.Equal(new Vector4(0, 0, 0, 1), min);
            Assert.Equal(new Vector4(2, 4, 3, 1), max);
        }
    }
}
