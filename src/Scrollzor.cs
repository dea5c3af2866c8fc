/*
 * Renders a fixed text string as a scrolling row of 3D letter meshes, with one mesh per distinct
 * character loaded once at construction. SetupFont loads and normalises every letter before Render
 * runs. Render then advances a shared view matrix per character and draws each letter with it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SlimDX;
using System.Drawing;
using SlimDX.Windows;
using SlimDX.Direct3D11;

namespace Lorvetro
{
    public class Scrollzor
    {
        private readonly string test = "balleruskviharmistaspacebargreetingstoteamkarbisandgloomthankstomentorforhisgreathelpaarghpleasemakeitstopsuzannevegaonthemic";
        private IDictionary<char, Mesh> Font = new Dictionary<char, Mesh>();

        public Scrollzor()
        {
            SetupFont();
        }

        public void Render(float time, ref SlimDX.Direct3D11.Device device, Texture tex, Matrix matProj, SlimDX.Direct3D11.Effect effect, SlimDX.Direct3D11.EffectTechnique technique)
        {
            // Set View matrix
            Matrix matView = Matrix.RotationY(-1.57f);
            matView *= Matrix.RotationX(2.57f);
            // The X offset grows by 0.35 per time unit from -1, which makes the text scroll.
            matView *= Matrix.Translation((time * 0.35f) - 1f, 0f, 1.0f);
            float scale = 4;
            matView *= Matrix.Scaling(-scale, scale, scale);

            string str = test;
            for (int i = 0; i < str.Length; i++)
            {
                char c = str[i];
                // The translation accumulates in matView, so character i sits 4*(i+1) units along
                // X: the first at 4, the third at 12.
                matView *= Matrix.Translation(4.0f, 0.0f, 0.0f);
                Matrix matModelViewProjMatrix = matView * matProj;
                Font[c].DrawMesh(ref device, effect, technique, tex, matModelViewProjMatrix);
            }
        }

        private void SetupFont()
        {
            var uniqueChars = test.ToArray().Distinct();
            foreach (var c in uniqueChars)
            {
                Bokstav(c);
            }

            // Compute centroid
            Vector4 min, max;
            Font['r'].getBounds(out min, out max);
            {
                // Because LoadLetter moved each letter's minimum to the origin, minus half of the
                // extents of 'r' centres 'r', and every letter gets the same shift before the
                // scale by 16.
                float x = -(max.X - min.X)/2.0f;
                float y = -(max.Y - min.Y)/2.0f;
                float z = -(max.Z - min.Z)/2.0f;
                foreach (Mesh m in Font.Values)
                {
                    m.translate(x, y, z);
                    m.scale(16.0f);
                }
            }
        }

        private void Bokstav(char c)
        {
            Font.Add(c, LoadLetter(c));
        }

        private Mesh LoadLetter(char l)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("data/font_");
            sb.Append(l);
            sb.Append("-1.rmsh");

            Mesh letter = new Mesh(sb.ToString());
            // These three steps map a point (x, y, z) to (-x, y, -z), then (-z, y, -x), then (-z,
            // y, x).
            letter.scale(-1.0f, 1.0f, -1.0f);
            letter.rotate90Y();
            letter.scale(1.0f, 1.0f, -1.0f);

            Vector4 min, max;
            letter.getBounds(out min, out max);
            letter.translate(-min.X, -min.Y, -min.Z);

            return letter;
        }
    }
}
