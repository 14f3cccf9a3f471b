/*
 * Wraps an OpenGL 2D texture created from pixel memory, a bitmap, a byte array, a content file, or
 * empty storage. Every constructor except the private one goes through LoadTexture, which
 * generates the handle, sets filtering and wrapping, uploads the pixels, and builds mipmaps when
 * pixels were supplied. Begin binds the texture on its unit with texturing enabled, and End undoes
 * that. The shared Null instance has handle -1, so both calls are no-ops for it.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;

using GL = OpenTK.Graphics.OpenGL.GL;
using PixelFormat = OpenTK.Graphics.OpenGL.PixelFormat;

using SollaLin.Core;

namespace SollaLin.Graphics.Rendering
{
	public class Texture : IDisposable
	{
		public static readonly Texture Null = new Texture();

		public TextureUnit Unit { get; set; }
		public int Width { get; set; }
		public int Height { get; set; }
		public int Handle { get; private set; }

		private Texture() {
			Handle = -1;
		}

		public Texture( int w, int h, IntPtr scan0 ) {
			LoadTexture( w, h, scan0, TextureWrapMode.Repeat, PixelInternalFormat.Rgba, PixelFormat.Bgra );
		}
		public Texture( int w, int h, TextureWrapMode mode, PixelInternalFormat format, PixelFormat format2 ) {
			LoadTexture( w, h, IntPtr.Zero, mode, format, format2 );
		}
		public Texture( Bitmap bmp, TextureWrapMode mode ) {
			// Get data from the bitmap
			BitmapData dat = bmp.LockBits( new Rectangle( 0, 0, bmp.Width, bmp.Height ),
				ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb );
			// Only bitmap-based construction sets Width and Height; the pointer and byte-array
			// constructors leave them at zero.
			Width = dat.Width;
			Height = dat.Height;

			// Load texture from BitmapData
			LoadTexture( dat.Width, dat.Height, dat.Scan0, mode, PixelInternalFormat.Rgba, PixelFormat.Bgra );

			// Free Data
			bmp.UnlockBits( dat );
			// The bitmap is disposed here, so the caller must not use it afterwards.
			bmp.Dispose();
		}
		public Texture( byte[] data, int w, int h, TextureWrapMode mode ) {
			unsafe {
				// The array is pinned for the upload and must hold w * h * 4 bytes in BGRA order;
				// an empty array fails on data[0].
				fixed ( byte* scan0 = &data[0] ) {
					LoadTexture( w, h, new IntPtr( scan0 ), mode, PixelInternalFormat.Rgba, PixelFormat.Bgra );
				}
			}
		}

		public Texture( string file, TextureWrapMode mode )
			: this( new Bitmap( ContentMgr.GetFile( "textures", file ) ), mode ) {
		}
		public Texture( string file, TextureUnit unit, TextureWrapMode mode )
			: this( file, mode ) {
			// Unit is set after the chained constructor because LoadTexture resets it to Texture0.
			Unit = unit;
		}
		public void Dispose() {
			GL.DeleteTexture( Handle );
		}

		private void LoadTexture( int w, int h, IntPtr scan0, TextureWrapMode mode, PixelInternalFormat format, PixelFormat format2 ) {
			// Create the texture
			Handle = GL.GenTexture();
			Unit = TextureUnit.Texture0;

			// The new texture stays bound after LoadTexture returns.
			GL.BindTexture( TextureTarget.Texture2D, Handle );

			// Set texture parameters
			GL.TexEnv( TextureEnvTarget.TextureEnv, TextureEnvParameter.TextureEnvMode, (int)TextureEnvMode.Modulate );
			GL.TexParameter( TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (float)TextureMagFilter.Linear );
			GL.TexParameter( TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (float)TextureMinFilter.Linear );
			GL.TexParameter( TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)mode );
			GL.TexParameter( TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)mode );

			// Create the texture from the bitmap
			GL.TexImage2D( TextureTarget.Texture2D, 0, format, w, h, 0, format2, PixelType.UnsignedByte, scan0 );

			// With no pixel data there is nothing to mipmap, so the texture keeps plain linear
			// minification. A mipmap failure is logged and also leaves linear minification in
			// place.
			if ( scan0 != IntPtr.Zero ) {
				try {
					// Create Mipmaps
					GL.GenerateMipmap( GenerateMipmapTarget.Texture2D );
					GL.TexParameter( TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (float)TextureMinFilter.LinearMipmapLinear );
				} catch ( Exception ex ) {
					Log.Warning( "Could not create mipmaps: " + ex.Message );
				}
			}

			GraphicsMgr.CheckError();
		}

		public void Begin() {
			//Activate if the texture is enabled
			if ( Handle <= 0 )
				return;

			// The unit is made active first, so texturing is enabled on the unit that is bound.
			GL.ActiveTexture( Unit );
			GL.Enable( EnableCap.Texture2D );
			GL.BindTexture( TextureTarget.Texture2D, Handle );
		}
		public void End() {
			if ( Handle <= 0 )
				return;

			GL.ActiveTexture( Unit );
			GL.BindTexture( TextureTarget.Texture2D, 0 );
			GL.Disable( EnableCap.Texture2D );
		}
	}
}
