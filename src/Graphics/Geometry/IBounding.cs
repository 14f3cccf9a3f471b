/*
 * Contracts for bounding volumes and for objects that expose one.
 */
using System.Drawing;

namespace SollaLin.Graphics.Geometry
{
	public interface IBounding
	{
		bool Intersects( IBounding b );
		AABox ToBox();
		void RenderDebug( Color c );
	}

	public interface IBoundable
	{
		IBounding Bounding { get; }
	}
}
