/*
 * Draws bitmap text from a 16 by 16 glyph atlas and a 256-byte table of advance widths, both
 * loaded through ContentMgr by font name. The constructor compiles one display list per character
 * code, each a textured square m_Quad pixels wide that covers that glyph's atlas cell. Callers
 * bracket drawing with Begin and End, which set up the matrix, blending and texture. Measure uses
 * the same widths and spacing as Draw, so its sizes match the drawn text.
 */
using System;
using System.Drawing;
using System.IO;
using OpenTK.Graphics.OpenGL;
using SollaLin.Core;

namespace SollaLin.Graphics.Rendering
{
    public class TexFont : IDisposable
    {
        private readonly int m_Quad;
        private readonly float m_Span;
        private readonly Texture m_Texture;
        private readonly float[] m_Widths;
        private readonly DisplayList[] m_Chars = new DisplayList[256];
        public TexFont(string name, float span)
        {
            m_Texture = new Texture(name + ".png", TextureWrapMode.ClampToBorder);
            // Cell side in pixels: a 256-pixel-wide atlas gives 16-pixel cells.
            m_Quad = m_Texture.Width/16;
            m_Span = span;
            using (BinaryReader reader = new BinaryReader(ContentMgr.GetFile("fonts", name + ".widths")))
            {
                m_Widths = new float[256];
                // Each stored byte is a width in tenths of a pixel; for example, 85 becomes 8.5.
                for (int i = 0; i < 256; i++) m_Widths[i] = reader.ReadByte()/10.0f;
            }
            m_Widths[' '] = m_Widths['a'];
            for (int i = 0; i < 256; i++)
            {
                var chr = (char)i;
                DisplayList dlist = new DisplayList();
                dlist.BeginBuffering();
                GL.Begin(BeginMode.Quads);
                // The cell comes from the code's low and high nibbles: 'A' (65) is column 1, row
                // 4, so u is 0.0625 and v is 0.25.
                float x = 0.0625f*(chr & 0x0F), y = 0.0625f*(chr >> 4);
                GL.TexCoord2(x, y);
                GL.Vertex2(0, 0);
                GL.TexCoord2(x, y + 0.0625f);
                GL.Vertex2(0, m_Quad);
                GL.TexCoord2(x + 0.0625f, y + 0.0625f);
                GL.Vertex2(m_Quad, m_Quad);
                GL.TexCoord2(x + 0.0625f, y);
                GL.Vertex2(m_Quad, 0);
                GL.End();
                dlist.EndBuffering();
                m_Chars[i] = dlist;
            }
        }

        public void Dispose()
        {
            m_Texture.Dispose();
            foreach (DisplayList dlist in m_Chars) dlist.Dispose();
        }

        public void Begin()
        {
            GL.MatrixMode(MatrixMode.Modelview);
            GL.LoadIdentity();
            GL.Enable(EnableCap.Blend);
            m_Texture.Begin();
        }

        public void Draw(float x, float y, Color c, string txt)
        {
            if (string.IsNullOrEmpty(txt)) return;
            float ox = x, oy = y;
            GL.Color4(c);
            for (int index = 0; index < txt.Length; index++)
            {
                char chr = txt[index];
                switch (chr)
                {
                    case '\r': break;
                    case '\n':
                        ox = x;
                        oy += m_Quad;
                        break;
                    default:
                        float width = m_Widths[chr];
                        GL.LoadIdentity();
                        // Centres the glyph's width inside its cell and snaps to whole pixels.
                        // Identity is reloaded per glyph so translations do not pile up; for
                        // example, quad 16, width 8 and ox 100 give x 96.
                        GL.Translate((int)(ox - (m_Quad - width)/2), (int)oy, 0);
                        m_Chars[chr].RenderImmediate();
                        ox += width - m_Span;
                        break;
                }
            }
        }

        public void DrawCentered(float x, float y, Color c, string txt)
        {
            var size = Measure(txt);
            // Measure's height counts every line, so multi-line text is centred as a block.
            this.Draw(x - size.Width/2, y - size.Height/2, c, txt);
        }

        public void DrawShaded(float x, float y, Color c, string txt)
        {
            var size = Measure(txt);
            // Texturing is turned off so the half-transparent black quad has no texture, then
            // turned back on for the text.
            GL.Disable(EnableCap.Texture2D);
            GL.Color4(Color.FromArgb(128, 0, 0, 0));
            GL.Begin(BeginMode.Quads);
            float xx = x - 2, yy = y - 2;
            // The backdrop reaches 2 pixels above and left of the text, 6 past the measured width
            // and 2 below its height.
            float x2 = xx + size.Width + 8, y2 = yy + size.Height + 4;
            GL.Vertex2(xx, yy);
            GL.Vertex2(xx, y2);
            GL.Vertex2(x2, y2);
            GL.Vertex2(x2, yy);
            GL.End();
            GL.Enable(EnableCap.Texture2D);
            this.Draw(x, y, c, txt);
        }

        public SizeF Measure(string txt)
        {
            float w = 0;
            float w0 = 0;
            float h = 0;

            // The added newline closes the last line so it is counted; an empty string measures
            // one line high and zero wide.
            txt += "\n";
            foreach (char c in txt)
            {
                switch (c)
                {
                    case '\r': break;
                    case '\n':
                        h += m_Quad;
                        w = Math.Max(w0, w);
                        w0 = 0;
                        break;
                    default:
                        w0 += m_Widths[c] - m_Span;
                        break;
                }
            }
            return new SizeF(w, h);
        }

        public void End()
        {
            m_Texture.End();
            GL.Disable(EnableCap.Blend);
        }
    }
}
