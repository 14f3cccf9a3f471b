/*
 * Stores a mesh in two GL buffers: an array buffer holding vertices followed by optional texture
 * coordinates, colors and normals, and an element buffer of ushort indices. The constructor needs
 * a current context, fills both buffers and checks the index buffer size that GL reports. Drawing
 * is Begin, which binds both buffers and points the fixed-function client arrays at each section's
 * offset, then Render, then End; RenderImmediate does all three. The Upload methods rewrite
 * sections in place, and Dispose deletes both buffers.
 */
using System;
using System.Drawing;
using OpenTK;
using OpenTK.Graphics.OpenGL;

using SollaLin.Graphics;

namespace SollaLin.Graphics.Rendering
{
  public class VBO : IRenderable, IDisposable
  {
    public VBO(BeginMode vertexType,
               ushort[] indices,
               Vector3[] vertices,
               Vector2[] texcoords,
               Color[] colors,
               Vector3[] normals,
               bool dynamic)
    {
      // GL calls without a current context do nothing instead of failing, so a caller off the
      // GL thread is told here (ModelMgr hands such a load to the GL thread).
      if (OpenTK.Graphics.GraphicsContext.CurrentContext == null)
        throw new OpenTK.Graphics.GraphicsContextMissingException();

      m_Bound = false;
      m_VertexType = vertexType;

      m_Elements = indices.Length;

      BufferUsageHint usage = BufferUsageHint.StaticDraw;
      if (dynamic)
        usage = BufferUsageHint.DynamicDraw;

      // Four bytes per color in R, G, B, A order, matching ColorPointer with unsigned bytes; null
      // colors give an empty array and no color section.
      var colorData = new byte[colors == null ? 0 : colors.Length * 4];
      if (colors != null)
      {
        for (var i = 0; i < colors.Length; i++)
        {
          var col = colors[i];
          colorData[i * 4] = col.R;
          colorData[i * 4 + 1] = col.G;
          colorData[i * 4 + 2] = col.B;
          colorData[i * 4 + 3] = col.A;
        }
      }

      // Data
      GL.GenBuffers(1, out m_DataHandle);
      GL.BindBuffer(BufferTarget.ArrayBuffer, m_DataHandle);

      // Sections follow each other: with 100 vertices, 100 texcoords, no colors and 100 normals,
      // vertices take bytes 0..1199, texcoords start at 1200, color and normal offsets both fall
      // at 2000, and the total is 3200.
      int bufferSize = Vector3.SizeInBytes*vertices.Length;

      m_VerticesSize = (IntPtr) bufferSize;
      m_TextureOffset = bufferSize;

      if (texcoords != null && texcoords.Length > 0)
      {
        m_UseTexcoords = true;
        bufferSize += Vector2.SizeInBytes*texcoords.Length;
      }

      m_ColorOffset = bufferSize;

      if (colorData.Length > 0)
      {
        m_UseColors = true;
        bufferSize += colorData.Length;
      }

      m_NormalOffset = bufferSize;

      if (normals != null && normals.Length > 0)
      {
        m_UseNormals = true;
        bufferSize += Vector3.SizeInBytes*normals.Length;
      }

      // The whole buffer is sized first with no data, then each section is filled at its offset.
      GL.BufferData(BufferTarget.ArrayBuffer, (IntPtr) bufferSize, IntPtr.Zero, usage);

      GL.BufferSubData(BufferTarget.ArrayBuffer,
                       IntPtr.Zero,
                       m_VerticesSize,
                       vertices);

      if (m_UseTexcoords)
        GL.BufferSubData<Vector2>(BufferTarget.ArrayBuffer,
                                  (IntPtr) m_TextureOffset,
                                  (IntPtr) (Vector2.SizeInBytes*texcoords.Length),
                                  texcoords);
      if (m_UseColors)
        GL.BufferSubData(BufferTarget.ArrayBuffer,
                         (IntPtr) m_ColorOffset,
                         (IntPtr) colorData.Length,
                         colorData);
      
      if (m_UseNormals)
        GL.BufferSubData<Vector3>(BufferTarget.ArrayBuffer,
                                  (IntPtr) m_NormalOffset,
                                  (IntPtr) (Vector3.SizeInBytes*normals.Length),
                                  normals);

      GL.BindBuffer(BufferTarget.ArrayBuffer, 0);

      GraphicsMgr.CheckError();

      // Indices

      int iSize = sizeof (ushort)*indices.Length;

      GL.GenBuffers(1, out m_IndexHandle);
      GL.BindBuffer(BufferTarget.ElementArrayBuffer, m_IndexHandle);
      GL.BufferData(BufferTarget.ElementArrayBuffer, (IntPtr) iSize, indices, usage);

      // GL is asked for the size it actually allocated; a mismatch ends the constructor with an
      // ApplicationException.
      int realSize;
      GL.GetBufferParameter(BufferTarget.ElementArrayBuffer, BufferParameterName.BufferSize, out realSize);
      GL.BindBuffer(BufferTarget.ElementArrayBuffer, 0);

      if (realSize != iSize)
      {
        GraphicsMgr.CheckError();
        throw new ApplicationException("VBO Element Buffersize mismatch: " + iSize + " <> " + realSize);
      }

      GraphicsMgr.CheckError();
    }

    public void Dispose()
    {
      GL.DeleteBuffers(1, ref m_IndexHandle);
      GL.DeleteBuffers(1, ref m_DataHandle);
    }

    private readonly int m_ColorOffset;
    private readonly int m_Elements;
    private readonly int m_NormalOffset;
    private readonly int m_TextureOffset;
    private readonly bool m_UseColors;
    private readonly bool m_UseNormals;
    private readonly bool m_UseTexcoords;
    private readonly BeginMode m_VertexType;
    private readonly IntPtr m_VerticesSize;
    /// <summary>
    /// True between Begin and End, so the Upload methods know the array buffer is already bound;
    /// End clears only this flag and leaves buffers bound and client arrays enabled.
    /// </summary>
    private bool m_Bound;
    private int m_DataHandle;
    private int m_IndexHandle;

    public void RenderImmediate()
    {
      Begin();
      Render();
      End();
    }

    /// <summary>
    /// Each optional array is either pointed at this buffer or disabled, so no array left enabled
    /// by an earlier draw is read for this one.
    /// </summary>
    public void Begin()
    {
      GL.BindBuffer(BufferTarget.ElementArrayBuffer, m_IndexHandle);
      m_Bound = true;

      GL.BindBuffer(BufferTarget.ArrayBuffer, m_DataHandle);
      if (m_UseTexcoords)
      {
        GL.EnableClientState(EnableCap.TextureCoordArray);
        GL.TexCoordPointer(2, TexCoordPointerType.Float, 0, new IntPtr(m_TextureOffset));
      }
      else
        GL.DisableClientState(EnableCap.TextureCoordArray);

      if (m_UseColors)
      {
        GL.EnableClientState(EnableCap.ColorArray);
        GL.ColorPointer(4, ColorPointerType.UnsignedByte, 0, new IntPtr(m_ColorOffset));
      }
      else
        GL.DisableClientState(EnableCap.ColorArray);

      if (m_UseNormals)
      {
        GL.EnableClientState(EnableCap.NormalArray);
        GL.NormalPointer(NormalPointerType.Float, 0, new IntPtr(m_NormalOffset));
      }
      else
        GL.DisableClientState(EnableCap.NormalArray);

      // The vertex section starts at offset 0, and stride 0 means tightly packed.
      GL.VertexPointer(3, VertexPointerType.Float, 0, IntPtr.Zero);

      GL.EnableClientState(EnableCap.VertexArray);
    }

    public void Render()
    {
      // m_Elements is the index count, read as ushort from the start of the bound element buffer.
      GL.DrawElements(m_VertexType, m_Elements, DrawElementsType.UnsignedShort, IntPtr.Zero);
    }

    public void End()
    {
      m_Bound = false;
    }

    // Dynamic VBO support
    public Vector3[] CreateCompatible()
    {
      // Same vertex count as the buffer holds; 1200 bytes gives 100 vectors.
      return new Vector3[m_VerticesSize.ToInt32()/Vector3.SizeInBytes];
    }

    /// <summary>
    /// Overwrites the vertex section from offset 0 with m_VerticesSize bytes, so buf must hold at
    /// least the original vertex count.
    /// </summary>
    public void UploadVertexBuffer(Vector3[] buf)
    {
      if (!m_Bound)
        GL.BindBuffer(BufferTarget.ArrayBuffer, m_DataHandle);

      GL.BufferSubData(BufferTarget.ArrayBuffer, IntPtr.Zero, m_VerticesSize, buf);
    }

    public void UploadNormalBuffer(Vector3[] buf)
    {
      if (!m_Bound)
        GL.BindBuffer(BufferTarget.ArrayBuffer, m_DataHandle);

      // The byte count is the vertex section's size, which equals the normal section only when
      // there are as many normals as vertices.
      GL.BufferSubData(BufferTarget.ArrayBuffer, (IntPtr) m_NormalOffset, m_VerticesSize, buf);
    }
  }
}
