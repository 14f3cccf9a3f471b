/*
 * Wraps one OpenGL display list. GL calls issued between BeginBuffering and EndBuffering are
 * compiled into it, and Render or RenderImmediate replays them. Begin and End do nothing, and
 * Dispose frees the list.
 */
using OpenTK.Graphics;

namespace SollaLin.Graphics
{
        public class DisplayList : IRenderable
        {
                private readonly int m_Handle;

                public DisplayList()
                {
                        // Reserves one list name, which needs a current GL context, as do all the
                        // other GL calls here.
                        m_Handle = GL.GenLists(1);
                }

                public void BeginBuffering()
                {
                        GL.NewList(m_Handle, ListMode.Compile);
                }

                public void EndBuffering()
                {
                        GL.EndList();
                }

                public void Render()
                {
                        GL.CallList(m_Handle);
                }

                public void Begin()
                {
                }

                public void End()
                {
                }

                public void RenderImmediate()
                {
                        Render();
                }

                public void Dispose()
                {
                        GL.DeleteLists(m_Handle, 1);
                }
        }
}
