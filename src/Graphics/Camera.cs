/*
 * Holds one global camera and builds its view matrix. In Orbit and FirstPerson modes, GetMatrix
 * derives a unit direction from Rotation (turn in the x-y plane) and Yaw (lift toward z), then
 * moves Eye or Target along it. Other modes use Eye and Target as they were set.
 */
using OpenTK;
using SollaLin.Core;

namespace SollaLin.Graphics
{
    public static class Camera
    {
        public static CameraMode Mode { get; set; }

        public static Vector3 Eye { get; set; }

        public static Vector3 Target { get; set; }

        public static Vector3 Up { get; set; }

        public static float OrbitDistance { get; set; }

        public static float Rotation { get; set; }

        public static float Yaw { get; set; }

        public static Matrix4 GetMatrix()
        {
            if (Mode == CameraMode.FirstPerson || Mode == CameraMode.Orbit)
            {
                float dcos = Utils.Math.cos(Yaw);
                float dsin = Utils.Math.sin(Yaw);
                float rsin = Utils.Math.sin(Rotation) * dcos;
                float rcos = Utils.Math.cos(Rotation) * dcos;
                // With Rotation 0 and Yaw 0 the view is (0,1,0). In Orbit with distance 10 around
                // the origin, Eye becomes (0,-10,0).
                Vector3 view = new Vector3(rsin, rcos, dsin);

                if (Mode == CameraMode.Orbit)
                {
                    Eye = Target - view * OrbitDistance;
                }
                if (Mode == CameraMode.FirstPerson)
                {
                    Target = Eye + view;
                }
            }
            GraphicsMgr.DebugString += "Eye" + Eye + " ";
            return Matrix4.LookAt(Eye, Target, Up);
        }
    }
}
