/*
 * Names the four seasons from Spring to Winter, serializable along with world data.
 */
using System;

namespace SollaLin.Scenery
{
        [Serializable()]
        public enum eSeason
        {
                Spring,
                Summer,
                Fall,
                Winter
        }
}
