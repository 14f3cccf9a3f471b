/*
 * Wraps one OpenGL display list name. Commands issued between BeginBuffering and EndBuffering are
 * compiled into the list, and Render or RenderImmediate replays them. ListMode.Compile stores the
 * commands without running them. Creating or disposing a list needs a current GL context.
 */
using System;
using OpenTK.Graphics.OpenGL;

namespace SollaLin.Graphics.Rendering
{
    public class DisplayList : IRenderable, IDisposable
    {
        private readonly int m_Handle;

        public DisplayList()
        {
            m_Handle = GL.GenLists(1);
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

        public void BeginBuffering()
        {
            GL.NewList(m_Handle, ListMode.Compile);
        }

        public void EndBuffering()
        {
            GL.EndList();
        }
    }
}
