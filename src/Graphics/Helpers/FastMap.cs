/*
 * Gives direct pixel access to a Bitmap. The constructor locks the whole bitmap as 32-bit ARGB for
 * reading and writing, and Set and Get then address its bytes through the locked memory until
 * Dispose unlocks it. Each pixel is stored in memory as B, G, R, A.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace SollaLin.Graphics.Helpers
{
    public class FastMap : IDisposable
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
            m_Data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadWrite,
                                  PixelFormat.Format32bppArgb);
        }

        public void Dispose()
        {
            // A second Dispose returns here, because Bitmap is null after the first unlock.
            if (Bitmap == null) return;
            Bitmap.UnlockBits(m_Data);
            m_Data = null;
            Bitmap = null;
        }

        public void Set(int x, int y, Color c)
        {
            unsafe
            {
                // Rows are Stride bytes apart and pixels 4 bytes apart; for example x 3, y 2 with
                // Stride 400 gives offset 812.
                byte* ptr = (byte*)m_Data.Scan0 + (x*4) + (y*m_Data.Stride);
                *ptr = c.B;
                *(ptr+1) = c.G;
                *(ptr+2) = c.R;
                *(ptr+3) = c.A;
            }
        }

        public Color Get(int x, int y)
        {
            unsafe
            {
                byte* ptr = (byte*)m_Data.Scan0 + x*4 + y*m_Data.Stride;
                return Color.FromArgb(*(ptr+3), *(ptr+2), *(ptr+1), *ptr);
            }
        }
    }
}
