/*
 * Drawable objects with Begin, Render, RenderImmediate and End calls, disposable to release
 * resources.
 */
using System;

namespace SollaLin.Graphics
{
        public interface IRenderable : IDisposable
        {
                void Begin();
                void Render();
                void RenderImmediate();
                void End();
        }
}
