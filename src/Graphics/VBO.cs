using System;
using OpenTK;
using OpenTK.Graphics;
using System.Drawing;

namespace SollaLin.Graphics
{
    /// <summary>
    /// Packs one mesh into a single GL array buffer and its ushort indices into an element buffer,
    /// then draws them as indexed primitives through client-state pointers. The data buffer holds
    /// positions, then texture coordinates, then colours as four bytes each, then normals. Each
    /// block is tightly packed (stride 0) and starts at its recorded offset. Begin binds both
    /// buffers and enables only the arrays that are present. Render issues the draw call. End does
    /// nothing, so the buffers stay bound. Every array must have one entry per vertex, because all
    /// arrays share the same indices.
    /// </summary>
    public class VBO : IRenderable, IDisposable
    {
        readonly BeginMode m_VertexType;
        int m_DataHandle;
        int m_IndexHandle;
        readonly int m_Elements;
        readonly bool m_UseTexcoords;
        readonly bool m_UseColors;
        readonly bool m_UseNormals;
        /// <summary>
        /// Each offset equals the total size of the blocks before it, so an absent block takes no
        /// space and its offset equals the next one.
        /// </summary>
        readonly int m_TextureOffset, m_ColorOffset, m_NormalOffset;

        public VBO(BeginMode vertexType, ushort[] indices, OpenTK.Vector3[] vertices, OpenTK.Vector2[] texcoords, Color[] colors, OpenTK.Vector3[] normals)
        {
            m_VertexType = vertexType;
            m_Elements = indices.Length;
            // Each Color becomes four bytes, R, G, B, A, which Begin reads as unsigned bytes.
            byte[] colorbytes = new byte[colors == null ? 0 : (colors.Length * 4)];
            if (colors != null) for (int k = 0; k < colors.Length; k++) { Color c = colors[k]; colorbytes[k * 4] = c.R; colorbytes[k * 4 + 1] = c.G; colorbytes[k * 4 + 2] = c.B; colorbytes[k * 4 + 3] = c.A; }

            GL.GenBuffers(1, ref m_DataHandle);
            GL.BindBuffer(BufferTarget.ArrayBuffer, m_DataHandle);

            // Example: 100 vertices, 100 texcoords, 100 colours and no normals give positions 1200
            // bytes, TextureOffset 1200, ColorOffset 2000, NormalOffset 2400 and a total size of
            // 2400.
            int size = Vector3.SizeInBytes * vertices.Length;

            m_TextureOffset = size;
            // A null or empty array counts as absent.
            if (texcoords != null && texcoords.Length > 0)
            {
                m_UseTexcoords = true;
                size += Vector2.SizeInBytes * texcoords.Length;
            }
            m_ColorOffset = size;
            if (colorbytes.Length > 0)
            {
                m_UseColors = true;
                size += colorbytes.Length;
            }
            m_NormalOffset = size;
            if (normals != null && normals.Length > 0)
            {
                m_UseNormals = true;
                size += Vector3.SizeInBytes * normals.Length;
            }
            // The whole buffer is allocated without data first; BufferSubData then fills each
            // block at its offset.
            GL.BufferData(BufferTarget.ArrayBuffer, (IntPtr)size, IntPtr.Zero, BufferUsageHint.StaticDraw);

            GL.BufferSubData(BufferTarget.ArrayBuffer, IntPtr.Zero, (IntPtr)(Vector3.SizeInBytes * vertices.Length), vertices);
            if (m_UseTexcoords) GL.BufferSubData(BufferTarget.ArrayBuffer, (IntPtr)m_TextureOffset, (IntPtr)(Vector2.SizeInBytes * texcoords.Length), texcoords);
            if (m_UseColors) GL.BufferSubData(BufferTarget.ArrayBuffer, (IntPtr)m_ColorOffset, (IntPtr)colorbytes.Length, colorbytes);
            if (m_UseNormals) GL.BufferSubData(BufferTarget.ArrayBuffer, (IntPtr)m_NormalOffset, (IntPtr)(Vector3.SizeInBytes * normals.Length), normals);

            GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
            GraphicsMgr.CheckError();

            // Each index is two bytes, so at most 65536 vertices can be addressed.
            int elbytes = 2 * indices.Length;
            GL.GenBuffers(1, ref m_IndexHandle);
            GL.BindBuffer(BufferTarget.ElementArrayBuffer, m_IndexHandle);
            GL.BufferData<ushort>(BufferTarget.ElementArrayBuffer, (IntPtr)elbytes, indices, BufferUsageHint.StaticDraw);

            int realbytes = 0;
            // The size is read back to confirm that the driver allocated the full index data.
            GL.GetBufferParameter(BufferTarget.ElementArrayBuffer, BufferParameterName.BufferSize, ref realbytes);
            GL.BindBuffer(BufferTarget.ElementArrayBuffer, 0);

            if (elbytes != realbytes)
            {
                // Any pending GL error is logged before the exception is thrown.
                GraphicsMgr.CheckError();
                throw new ApplicationException("VBO Element Buffersize mismatch: " + elbytes + " <> " + realbytes);
            }
            GraphicsMgr.CheckError();
        }

        public void Dispose()
        {
            GL.DeleteBuffers(1, ref m_IndexHandle);
            GL.DeleteBuffers(1, ref m_DataHandle);
        }

        #region IRenderable Members

        public void RenderImmediate()
        {
            Begin();
            Render();
            End();
        }

        public void Begin()
        {
            // DrawElements reads its indices from offset 0 of whichever element buffer is bound,
            // so that buffer must be bound here.
            GL.BindBuffer(BufferTarget.ElementArrayBuffer, m_IndexHandle);

            GL.BindBuffer(BufferTarget.ArrayBuffer, m_DataHandle);

            if (m_UseTexcoords)
            {
                GL.EnableClientState(EnableCap.TextureCoordArray);
                GL.TexCoordPointer(2, TexCoordPointerType.Float, 0, (IntPtr)m_TextureOffset);
            }
            else GL.DisableClientState(EnableCap.TextureCoordArray);

            if (m_UseColors)
            {
                GL.EnableClientState(EnableCap.ColorArray);
                GL.ColorPointer(4, ColorPointerType.UnsignedByte, 0, (IntPtr)m_ColorOffset);
            }
            else GL.DisableClientState(EnableCap.ColorArray);

            if (m_UseNormals)
            {
                GL.EnableClientState(EnableCap.NormalArray);
                GL.NormalPointer(NormalPointerType.Float, 0, (IntPtr)m_NormalOffset);
            }
            else GL.DisableClientState(EnableCap.NormalArray);

            // Positions are always present, so the vertex array is always enabled.
            GL.VertexPointer(3, VertexPointerType.Float, 0, IntPtr.Zero);
            GL.EnableClientState(EnableCap.VertexArray);
        }

        public void Render()
        {
            GL.DrawElements(m_VertexType, m_Elements, DrawElementsType.UnsignedShort, IntPtr.Zero);
        }

        /// <summary>
        /// Buffers and client states stay as Begin set them, and later drawing sees them.
        /// </summary>
        public void End()
        {
        }

        #endregion
    }
}
