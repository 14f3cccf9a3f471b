/*
 * Terrain kinds stored as bytes; _STEPSIZE shares the value 102 with Grass, and Undefined uses
 * 255.
 */
using System;

namespace SollaLin.Scenery
{
        [Serializable()]
        public enum eTerrain : byte
        {
                Sand = 1,
                Sand_Underwater = 2,
                _STEPSIZE = 102,
                Grass = 102,
                Rock = 204,
                Undefined = 255
        }
}
