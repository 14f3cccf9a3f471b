/*
 * Rendering contract: Begin, Render, End, with RenderImmediate doing all three.
 */
using System;

namespace SollaLin.Graphics.Rendering
{
	public interface IRenderable : IDisposable
	{
		void Begin();
		void Render();
		void RenderImmediate();

		void End();
	}
}
