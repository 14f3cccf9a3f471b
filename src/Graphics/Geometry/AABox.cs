/*
 * Extends the 2D Rect with a Z range to form an axis-aligned box, reusing Rect's X and Y bounds
 * and its type-based overlap dispatch. Corners come from GetEdge through a 3-bit index and feed
 * both enumeration and the wireframe drawn by RenderDebug. Rotate, Translate and Scale each build
 * a new box and leave this one unchanged.
 */
using System.Drawing;
using System.Collections;
using System.Collections.Generic;

using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace SollaLin.Graphics.Geometry
{
public class AABox : Rect, IEnumerable<Vector3>
{
	#region Public static members
	public const int EDGES = 8;
	#endregion

	#region Public properties
	public float MinZ { get; set; }
	public float MaxZ { get; set; }
	/// <summary>
	/// Setting the size keeps MinZ and moves MaxZ, e.g. MinZ 2 with SizeZ 3 gives MaxZ 5.
	/// </summary>
	public float SizeZ { get { return MaxZ - MinZ; } set { MaxZ = MinZ + value; } }
	public Vector3 Center { get { return new Vector3( MinX + SizeX / 2, MinY + SizeY / 2, MinZ + SizeZ / 2 ); } }
	public Vector3 Min { get { return new Vector3( MinX, MinY, MinZ ); } }
	public Vector3 Max { get { return new Vector3( MaxX, MaxY, MaxZ ); } }
	#endregion
	
	#region Constructor
	public AABox()
	{}
	
	public AABox( float minX, float minY, float minZ, float maxX, float maxY, float maxZ ) : base( minX, minY, maxX, maxY )
	{
		MinZ = minZ; MaxZ = maxZ;
	}
	
	public AABox( Vector3 min, Vector3 max ) : base( min.Xy, max.Xy )
	{
		MinZ = min.Z; MaxZ = max.Z;
	}
	#endregion

	#region IEnumerator methods
	/// <summary>
	/// Hides Rect's Vector2 enumerator, so code holding the object as a Rect still gets the four 2D
	/// corners.
	/// </summary>
	public new IEnumerator<Vector3> GetEnumerator()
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
	/// Bit 0 of i picks MaxX over MinX, bit 1 MaxY, bit 2 MaxZ, so i = 5 gives (MaxX, MinY, MaxZ);
	/// indices outside 0 to 7 return the zero vector.
	/// </summary>
	public new Vector3 GetEdge( int i )
	{
		switch( i ) {
			case 0: return new Vector3( MinX, MinY, MinZ );
			case 1: return new Vector3( MaxX, MinY, MinZ );
			case 2: return new Vector3( MinX, MaxY, MinZ );
			case 3: return new Vector3( MaxX, MaxY, MinZ );
			case 4: return new Vector3( MinX, MinY, MaxZ );
			case 5: return new Vector3( MaxX, MinY, MaxZ );
			case 6: return new Vector3( MinX, MaxY, MaxZ );
			case 7: return new Vector3( MaxX, MaxY, MaxZ );
			default: return Vector3.Zero;
		}
	}
	#endregion

	#region Public methods
	public override bool Intersects( IBounding b )
	{
		// Two boxes must overlap on Z as well; the X and Y test is Rect's.
		AABox box = b as AABox;
		if( box != null && !( MinZ < box.MaxZ && MaxZ > box.MinZ ) )
			return false;
		return base.Intersects( b );
	}
	
	public override AABox ToBox()
	{
		return this;
	}
	
	/// <summary>
	/// Returns this same instance, so changing the result changes the box.
	/// </summary>
	public Rect ToRect()
	{
		return this;
	}
	
	/// <summary>
	/// Rotates the AABox and returns a new instance of it
	/// </summary>
	public AABox Rotate( Vector3 axis, float angle )
	{
		// These four corners and their negations are all eight corners of the box centred at the
		// origin; the absolute values cover the negated ones, so the component-wise maximum is the
		// rotated half-extent. E.g. a 2 by 2 box turned 45 degrees about Z reaches about 1.41 on X
		// and Y.
		float w = SizeX / 2, h = SizeY / 2, d = SizeZ / 2;
		Vector3[] verts = { new Vector3( w, h, d ), new Vector3( -w, h, d ), new Vector3( w, -h, d ), new Vector3( w, h, -d ) };
		
		Vector3 max = new Vector3( 0, 0, 0 );
		
		foreach(Vector3 v in verts) {
			Vector3 rv = Vector3.TransformVector( v, Matrix4.CreateFromAxisAngle( axis, angle ) );
			if( rv.X < 0 ) rv.X *= -1;
			if( rv.Y < 0 ) rv.Y *= -1;
			if( rv.Z < 0 ) rv.Z *= -1;
			max = Vector3.ComponentMax( max, rv );
		}
		
		return new AABox( Center - max, Center + max );
	}
	
	/// <summary>
	/// Translates the AABox and returns a new instance
	/// </summary>
	public AABox Translate( Vector3 pos )
	{
		return new AABox( Min + pos, Max + pos );
	}
	
	/// <summary>
	/// Scales the AABox and returns a new instance
	/// </summary>
	public AABox Scale( float scale )
	{
		// Scales about the origin rather than the centre, so (1,1,1)-(2,2,2) by 2 becomes
		// (2,2,2)-(4,4,4).
		return new AABox( Min * scale, Max * scale );
	}
	
	public override void RenderDebug( Color c )
	{
		// Lines mode joins vertices in pairs: the groups draw the four edges at MinZ, the four at
		// MaxZ, then the four joining them.
		GL.Begin( BeginMode.Lines );
		
		GL.Color4( c );
		GL.Vertex3( GetEdge( 0 ) );
		GL.Vertex3( GetEdge( 1 ) );
		GL.Vertex3( GetEdge( 0 ) );
		GL.Vertex3( GetEdge( 2 ) );
		GL.Vertex3( GetEdge( 3 ) );
		GL.Vertex3( GetEdge( 1 ) );
		GL.Vertex3( GetEdge( 3 ) );
		GL.Vertex3( GetEdge( 2 ) );
		
		GL.Vertex3( GetEdge( 4 ) );
		GL.Vertex3( GetEdge( 5 ) );
		GL.Vertex3( GetEdge( 4 ) );
		GL.Vertex3( GetEdge( 6 ) );
		GL.Vertex3( GetEdge( 7 ) );
		GL.Vertex3( GetEdge( 5 ) );
		GL.Vertex3( GetEdge( 7 ) );
		GL.Vertex3( GetEdge( 6 ) );
		
		GL.Vertex3( GetEdge( 0 ) );
		GL.Vertex3( GetEdge( 4 ) );
		GL.Vertex3( GetEdge( 1 ) );
		GL.Vertex3( GetEdge( 5 ) );
		GL.Vertex3( GetEdge( 2 ) );
		GL.Vertex3( GetEdge( 6 ) );
		GL.Vertex3( GetEdge( 3 ) );
		GL.Vertex3( GetEdge( 7 ) );
		
		GL.End();
	}
	#endregion
}

}
