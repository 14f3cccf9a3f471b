/*
 * Uploads 32-bit BGRA pixels into a new mipmapped GL 2D texture and binds it to its unit between
 * Begin and End. Every constructor ends in LoadTexture, whether it starts from a raw pointer, a
 * bitmap or a file under "textures" read through DataMgr. All calls need a current GL context.
 */
using System;
using SollaLin.Core;
using OpenTK.Graphics;

namespace SollaLin.Graphics
{
    /// <summary>
    /// Holds one Texture loaded on the video card.
    /// </summary>
    public class Texture : IDisposable
    {
        TextureUnit m_Unit;

        public TextureUnit Unit
        {
            get { return m_Unit; }
            set { m_Unit = value; }
        }
        
        /// <summary>
        /// scan0 must point to w*h pixels of four bytes each, in B,G,R,A byte order. The wrap mode
        /// defaults to Repeat.
        /// </summary>
        public Texture(int w, int h, IntPtr scan0)
        {
            LoadTexture(w, h, scan0, TextureWrapMode.Repeat);
        }

        public Texture(System.Drawing.Bitmap bmp, TextureWrapMode mode)
        {
            // Format32bppArgb is stored in memory as B,G,R,A bytes on little-endian machines,
            // which matches the Bgra upload in LoadTexture.
            System.Drawing.Imaging.BitmapData bddat = bmp.LockBits(new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            this.LoadTexture(bddat.Width, bddat.Height, bddat.Scan0, mode);
            bmp.UnlockBits(bddat);
            // The bitmap passed in is disposed here, so callers must not use it afterwards.
            bmp.Dispose();
        }

        public Texture(string file, TextureWrapMode mode)
            : this(new System.Drawing.Bitmap(DataMgr.GetFile("textures" + System.IO.Path.DirectorySeparatorChar + file)), mode)
        { }

        public Texture(string file, TextureUnit unit, TextureWrapMode mode)
            : this(file, mode)
        {
            // The unit is set after the chained constructor because LoadTexture resets Unit to
            // Texture0.
            Unit = unit;
        }

        int m_Handle;

        public int Handle
        {
            get { return m_Handle; }
            private set { m_Handle = value; }
        }

        public void Dispose()
        {
            GL.DeleteTexture(Handle);
        }

        private void LoadTexture(int w, int h, IntPtr scan0, TextureWrapMode mode)
        {
            this.Handle = GL.GenTexture();

            Unit = TextureUnit.Texture0;
            GL.BindTexture(TextureTarget.Texture2D, this.Handle);
            GL.TexEnv(TextureEnvTarget.TextureEnv, TextureEnvParameter.TextureEnvMode, (int)TextureEnvMode.Modulate);
            // LinearMipmapLinear samples mip levels, which GenerateMipmap below creates; without
            // them the texture would be incomplete.
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.LinearMipmapLinear);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)mode);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)mode);
            GL.TexImage2D(TextureTarget.Texture2D, 0, OpenTK.Graphics.PixelInternalFormat.Rgba, w, h, 0, OpenTK.Graphics.PixelFormat.Bgra, OpenTK.Graphics.PixelType.UnsignedByte, scan0);
            GL.GenerateMipmap(GenerateMipmapTarget.Texture2D);
            // Unbinding keeps later texture calls from changing this texture.
            GL.BindTexture(TextureTarget.Texture2D, 0);
            GraphicsMgr.CheckError();
        }

        public void Begin()
        {
            // Begin and End must be paired: End pops the attribute state that is pushed here.
            GL.PushAttrib(AttribMask.TextureBit);
            GL.ActiveTexture(Unit);
            GL.BindTexture(TextureTarget.Texture2D, Handle);
        }

        public void End()
        {
            GL.PopAttrib();
        }
    }
}
