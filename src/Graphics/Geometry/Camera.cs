using System;
using OpenTK;

using SollaLin.Core;

namespace SollaLin.Graphics.Geometry
{
	public enum CameraMode
	{
		Fixed,
		Orbit,
		FirstPerson
	}

	public struct Camera
	{
		public static Camera I { get; set; }
		public static object Sync = new object();

		public CameraMode Mode { get; set; }

		public Vector3 Eye { get; set; } // eye of the camera
		public Vector3 Target { get; set; } // target for the camera to look at
		public Vector3 Up { get; set; } // up vector passed to the view matrix
		public Vector3 RealUp { get; set; } // up vector, calculated from target

		public float OrbitDistance { get; set; } // the radius of the orbit
		public float Rotation { get; set; } // rotation for FirstPerson/Orbit
		public float Yaw { get; set; } //yaw for FirstPerson/Orbit

		public Matrix4 Matrix { get; private set; }
		public Vector3 Direction { get; private set; }

		public void UpdateMatrix() {
			// Orbit derives Eye from Target and FirstPerson derives Target from Eye; Fixed uses
			// both as set.
			if ( Mode == CameraMode.FirstPerson || Mode == CameraMode.Orbit ) {
				// Calculate real up vector
				RealUp = Rotate( Yaw + (float)( Math.PI / 2d ), Rotation );

				// Calculate directions
				Vector3 A = Rotate( Yaw, Rotation );

				// Calculate position Target or Eye
				if ( Mode == CameraMode.Orbit )
					Eye = Target - A * OrbitDistance;

				else if ( Mode == CameraMode.FirstPerson )
					Target = Eye + A;
			}

			// Calculate our view matrix
			Matrix = Matrix4.LookAt( Eye, Target, Up );

			// Calculate the direction vector
			Direction = Target - Eye;
			// Eye and Target must differ, otherwise normalizing a zero vector produces no usable
			// direction.
			Direction = Vector3.Normalize( Direction );
		}

		/// <summary>
		/// Yaw tilts out of the ground plane and rot turns around Z; yaw 0, rot 0 gives (0,1,0).
		/// </summary>
		private static Vector3 Rotate( float yaw, float rot ) {
			float cosYaw = Utils.Math.cos( yaw );
			float sinYaw = Utils.Math.sin( yaw );

			float sinRot = Utils.Math.sin( rot );
			float cosRot = Utils.Math.cos( rot );

			return new Vector3(
				sinRot * cosYaw,
				cosRot * cosYaw,
				sinYaw
			);
		}
	}
}
