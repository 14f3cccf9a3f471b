/*
 * Locks a bitmap's pixels as 32-bit ARGB so they can be read and written directly through
 * pointers, and keeps them locked until Dispose unlocks them. Set and Get both compute a pixel
 * address from Scan0 plus x*4 plus y*Stride, so coordinates must lie within Width and Height.
 */
using System;
using System.Drawing.Imaging;
using System.Drawing;

namespace SollaLin.Graphics
{
    public class FastMap:IDisposable
    {
        private BitmapData m_Data;

        public Bitmap Bitmap { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }

        public FastMap(Bitmap bmp)
        {
            Bitmap = bmp;
            Width = bmp.Width;
            Height = bmp.Height;
            m_Data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
        }

        public void Dispose()
        {
            // A second Dispose returns here, because the first call has set Bitmap to null.
            if (Bitmap == null) return;
            Bitmap.UnlockBits(m_Data);
            m_Data = null;
            Bitmap = null;
        }

        public void Set(int x, int y, Color c)
        {            
            unsafe //High Performance :>
            {
                // Bytes are laid out B, G, R, A in memory; with Stride 40, pixel (2,1) starts at
                // byte 8+40=48.
                byte* p = (byte*)m_Data.Scan0 + x * 4 + y * m_Data.Stride;
                *p++ = c.B;
                *p++ = c.G;
                *p++ = c.R;
                *p++ = c.A;                
            }
        }

        public Color Get(int x, int y)
        {
            unsafe //High Performance :>
            {
                byte* p = (byte*)m_Data.Scan0 + x * 4 + y * m_Data.Stride;                
                // Reads the same layout back, taking byte 3 as alpha and byte 0 as blue.
                return Color.FromArgb(*(p + 3),*(p+2),*(p+1),*p);                
            }
        }
    }
}
