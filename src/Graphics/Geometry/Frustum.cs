using System;
using System.Drawing;

using OpenTK;

namespace SollaLin.Graphics.Geometry
{
	/// <summary>
	/// View volume built from six planes whose normals point inward; a point is inside when no
	/// plane reports a negative distance.
	/// </summary>
	public class Frustum : IBounding
	{
		public Plane[] Planes { get; private set; }
		public Plane Near { get; private set; }
		public Plane Far { get; private set; }
		public Plane Left { get; private set; }
		public Plane Right { get; private set; }
		public Plane Top { get; private set; }
		public Plane Bottom { get; private set; }

		public Frustum() {
			Near = new Plane();
			Far = new Plane();
			Left = new Plane();
			Right = new Plane();
			Top = new Plane();
			Bottom = new Plane();

			// The array holds the same instances as the named properties, so FromCamera updates
			// both.
			Planes = new Plane[] { Far, Near, Left, Right, Top, Bottom };
		}

		public bool Intersects( IBounding b ) {
			if ( b is AABox )
				return ContainsBox( (AABox)b );

			return ContainsBox( b.ToBox() );
		}

		public AABox ToBox() {
			throw new NotSupportedException();
		}

		public void RenderDebug( Color c ) {
			throw new NotSupportedException();
		}

		public void FromCamera( Camera cam ) {
			//Up vector
			Vector3 up = cam.RealUp;
			//Eye vector
			Vector3 dir = cam.Direction;
			//Eye position
			Vector3 eye = cam.Eye;

			// Near plane sits 256 units ahead of the eye and far plane 229376 units ahead.
			Vector3 d = dir * 256f;
			Vector3 d2 = dir * Game.Scenery.World.VISIBILITY_DISTANCE;
			Vector3 d3 = Vector3.Cross( dir, up );

			// Half-height of the near rectangle at a 45 degree half-angle: tan(45°)·256 = 256;
			// width scales by the aspect.
			float h = (float)( Math.Tan( (float)( Math.PI / 180d * 45d ) ) * 256d );
			float w = h * GraphicsMgr.ASPECT;

			Near.FromNormalAndPosition( eye + d, dir );
			Far.FromNormalAndPosition( eye + d2, -dir );

			// towards the left of the screen there should be more tiles, so take -d3
			// to calculate farthest left config, then rotate that normal by 90 deg
			// towards the bottom of the screen to calculate the normal (up/down).
			Left.FromNormalAndPosition( eye, Vector3.Cross( d - d3 * w, up ) );

			// this ist the same as for left/right, the only difference is we must
			// change the relative positionings (switch position of right and left)
			Right.FromNormalAndPosition( eye, Vector3.Cross( up, d + d3 * w ) );
			Top.FromNormalAndPosition( eye, Vector3.Cross( d + up * h, d3 ) );
			Bottom.FromNormalAndPosition( eye, Vector3.Cross( d3, d - up * h ) );
		}

		public bool ContainsPoint( Vector3 v ) {
			return ContainsPoint( v.X, v.Y, v.Z );
		}
		public bool ContainsPoint( float x, float y, float z ) {
			foreach ( Plane p in Planes ) {
				float dist = p.SignedDistance( x, y, z );

				// The small epsilon tolerance keeps points lying exactly on a plane inside.
				if ( dist < -float.Epsilon )
					return false;
			}

			return true;
		}
		public bool ContainsSphere( Vector3 v, float r ) {
			return ContainsSphere( v.X, v.Y, v.Z, r );
		}
		public bool ContainsSphere( float x, float y, float z, float r ) {
			foreach ( Plane p in Planes ) {
				float dist = p.SignedDistance( x, y, z );

				// A sphere is rejected only when it lies wholly behind a plane, i.e. its centre is
				// more than r behind it.
				if ( dist < -r - float.Epsilon )
					return false;
			}

			return true;
		}
		public bool ContainsBox( AABox b ) {
			foreach ( Plane p in Planes ) {
				/*
				 * Different from for spheres, for boxes, we need to use
				 * the min and max x/y/z to get the proper signed distance
				 */
				float x = ( p.XFac < 0 ) ? b.MinX : b.MaxX;
				// The box corner furthest along the plane normal is tested; if even that corner is
				// behind, the whole box is outside.
				float y = ( p.YFac < 0 ) ? b.MinY : b.MaxY;
				float z = ( p.ZFac < 0 ) ? b.MinZ : b.MaxZ;

				float dist = p.SignedDistance( x, y, z );

				if ( dist < -float.Epsilon )
					return false;
			}

			return true;
		}
	}
}
