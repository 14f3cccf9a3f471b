/*
 * Lists the camera modes available to graphics code: Fixed, Orbit and FirstPerson.
 */
using SollaLin.Scenery;

namespace SollaLin.Graphics
{
        public enum CameraMode
        {
                Fixed,
                Orbit,
                FirstPerson
        }
}
