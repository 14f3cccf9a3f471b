using System;

namespace SollaLin.Graphics.Geometry {
    /// <summary>
    /// Plane in Hesse Normal form
    /// </summary>
    public class Plane
    {
        public float XFac { get; private set; }

        public float YFac { get; private set; }

        public float ZFac { get; private set; }

        /// <summary>
        /// Distance to origin in units of the normal
        /// </summary>
        public float D { get; private set; }

        /// <summary>
        /// Makes a plane out of a position and a vector
        /// </summary>
        public void FromNormalAndPosition(OpenTK.Vector3 pos, OpenTK.Vector3 normal)
        {
            // Normalizing makes SignedDistance return real distances rather than scaled ones.
            normal.Normalize();

            XFac = normal.X;
            YFac = normal.Y;
            ZFac = normal.Z;
            // D is the normal's component of pos. Position (0,0,5) with normal (0,0,2) gives n =
            // (0,0,1) and D = 5.
            D = OpenTK.Vector3.Dot(pos, normal);
        }

        public float SignedDistance(float x, float y, float z)
        {
            // Positive on the side the normal points to. With the plane above, (0,0,8) gives 3.
            return (XFac * x + YFac * y + ZFac * z) - D;
        }

        public float SignedDistance(OpenTK.Vector3 v)
        {
            return SignedDistance(v.X, v.Y, v.Z);
        }

        public override string ToString()
        {
            return string.Format("Plane: n=[{0} {1} {2}] d={3}", XFac, YFac, ZFac, D);
        }
    }
}
