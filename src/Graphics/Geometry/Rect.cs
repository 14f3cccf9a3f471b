/*
 * Holds a 2D axis-aligned rectangle as min and max X and Y, tests it for overlap against other
 * bounds and lists its four corners. The IBounding overload dispatches on runtime type and reaches
 * the strict rect-to-rect test, and AABox adds its Z handling on top of these members.
 */
using System.Drawing;
using System.Collections;
using System.Collections.Generic;

using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace SollaLin.Graphics.Geometry
{

public class Rect : IBounding, IEnumerable<Vector2>
{
	#region Public static members
	public const int EDGES = 4;
	#endregion

	#region Public properties
	public float MinX { get; set; }
	public float MinY { get; set; }
	public float MaxX { get; set; }
	public float MaxY { get; set; }
	public float SizeX { get { return MaxX - MinX; } set { MaxX = MinX + value; } }
	public float SizeY { get { return MaxY - MinY; } set { MaxY = MinY + value; } }
	#endregion
	
	#region Constructor
	public Rect()
	{}
	
	public Rect( float minx, float miny, float maxx, float maxy )
	{
		MinX = minx; MinY = miny;
		MaxX = maxx; MaxY = maxy;
	}
	
	public Rect( Vector2 min, Vector2 max ) : this( min.X, min.Y, max.X, max.Y )
	{}
	#endregion
	
	#region Public methods
	public virtual bool Intersects( IBounding b )
	{
		// A frustum runs its own test against this rect; any bound that is neither a frustum nor a
		// Rect throws NotSupportedException.
		if( b is Frustum ) {
			return b.Intersects( this );
		}
		else if( b is Rect ) {
			return Intersects( (Rect)b );
		}
		else {
			throw new System.NotSupportedException();
		}
	}
	
	public virtual AABox ToBox()
	{
		// A rectangle has no height, so its box spans every Z.
		return new AABox( MinX, MinY, float.MinValue, MaxX, MaxY, float.MaxValue );
	}
	
	/// <summary>
	/// Throws unless a subclass such as AABox overrides it.
	/// </summary>
	public virtual void RenderDebug( Color c )
	{
		throw new System.NotSupportedException();
	}
	#endregion
	
	#region IEnumerator methods
	public IEnumerator<Vector2> GetEnumerator()
	{
		for( int i = 0; i < EDGES; ++i )
			yield return GetEdge( i );
	}
	
	System.Collections.IEnumerator
	  System.Collections.IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}
	
	/// <summary>
	/// Bit 0 of i picks MaxX, bit 1 MaxY, so i = 2 gives (MinX, MaxY); other indices return the
	/// zero vector.
	/// </summary>
	public Vector2 GetEdge( int i )
	{
		switch( i ) {
			case 0: return new Vector2( MinX, MinY );
			case 1: return new Vector2( MaxX, MinY );
			case 2: return new Vector2( MinX, MaxY );
			case 3: return new Vector2( MaxX, MaxY );
			default: return Vector2.Zero;
		}
	}
	#endregion
	
	#region Public methods
	/// <summary>
	/// Returns true when both rectangles intersect
	/// </summary>
	public bool Intersects( Rect r )
	{
		// Strict comparisons: rects that only share an edge, e.g. X ranges 0-1 and 1-2, do not
		// intersect.
		return MinX < r.MaxX && MaxX > r.MinX &&
		       MinY < r.MaxY && MaxY > r.MinY;
	}
	#endregion
}

}
