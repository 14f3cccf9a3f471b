using System.Collections.Generic;

using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;

using SollaLin.Core;
using SollaLin.Graphics;

namespace SollaLin.Graphics.Rendering
{
/// <summary>
/// Off-screen render target with one texture per attachment, all sized to the FBO.
/// </summary>
public class FBO
{
	public FBO( int w, int h, params FramebufferAttachment[] att )
	{
		Width = w;
		Height = h;
		
		int handle;
		
		GL.GenFramebuffers( 1, out handle );
		GL.BindFramebuffer( FramebufferTarget.Framebuffer, Handle = handle );
		
		List<Texture> texs = new List<Texture>();
		foreach( FramebufferAttachment a in att ) {
			// Every attachment other than depth gets an RGBA colour texture.
			PixelInternalFormat pif = PixelInternalFormat.Rgba;
			PixelFormat pf = PixelFormat.Bgra;
			switch( a ) {
				case FramebufferAttachment.DepthAttachment:
					pif = PixelInternalFormat.DepthComponent24;
					pf = PixelFormat.DepthComponent;
					break;
			}
			
			Texture tex = new Texture( w, h, TextureWrapMode.ClampToEdge, pif, pf );
			// Texture units follow attachment order, so the first attachment uses Texture0, the
			// second Texture1.
			tex.Unit = TextureUnit.Texture0 + texs.Count;
			
			GL.FramebufferTexture2D( FramebufferTarget.Framebuffer, a, TextureTarget.Texture2D, tex.Handle, 0 );
			texs.Add( tex );
		}
		
		Textures = texs.ToArray();
		
		// The status is read while this framebuffer is still bound.
		Log.Debug( "FBO Status: " + GL.CheckFramebufferStatus( FramebufferTarget.Framebuffer ) );
		
		// Unbinds so later drawing goes to the default framebuffer again.
		GL.BindFramebuffer( FramebufferTarget.Framebuffer, 0 );
		GraphicsMgr.CheckError();
	}
	
	/// <summary>
	/// The width of the fbo
	/// </summary>
	public int Width { get; private set; }
	
	/// <summary>
	/// The height of the fbo
	/// </summary>
	public int Height { get; private set; }
	
	/// <summary>
	/// The textures used by the fbo
	/// </summary>
	public Texture[] Textures { get; private set; }
	
	/// <summary>
	/// The handle of the object
	/// </summary>
	public int Handle { get; private set; }
	
	/// <summary>
	/// Begins rendering to the FBO
	/// </summary>
	public void Begin()
	{
		// Saves the caller's viewport so End can restore it; Begin and End must be paired.
		GL.PushAttrib( AttribMask.ViewportBit );
		GL.Viewport( 0, 0, Width, Height );
		
		GL.BindFramebuffer( FramebufferTarget.Framebuffer, Handle );
	}
	
	public void ChangeTarget( params DrawBuffersEnum[] targets )
	{
		GL.DrawBuffers( targets.Length, targets );
	}
	
	/// <summary>
	/// Ends rendering to the FBO
	/// </summary>
	public void End()
	{
		// Unbinds before popping so the restored viewport applies to the default framebuffer.
		GL.BindFramebuffer( FramebufferTarget.Framebuffer, 0 );
		GL.PopAttrib();
	}
}

}
