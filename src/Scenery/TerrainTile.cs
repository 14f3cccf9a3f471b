/*
 * A serializable per-tile record of density, height and terrain kind. GetColor maps a kind to a
 * colour whose alpha byte holds the kind's numeric value, so the kind travels in the alpha
 * channel.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using OpenTK.Graphics;
using OpenTK;

namespace SollaLin.Scenery
{
    [Serializable]
    public struct TerrainTile
    {
        public byte Density;
        public ushort Height;
        public eTerrain Terrain;

        private static Color GetColorRGB(eTerrain ter)
        {
            switch (ter)
            {
                case eTerrain._STEPSIZE: return Color.FromArgb(0, 100, 0);
                case eTerrain.Sand: return Color.FromArgb(180, 130, 70);
                case eTerrain.Sand_Underwater: return Color.FromArgb(180, 110, 30);
                case eTerrain.Rock: return Color.FromArgb(100, 100, 100);
                // Kinds not listed are shown in pink.
                default: return Color.Pink;
            }
        }

        public static Color GetColor(eTerrain ter)
        {
            // The kind is cast to a byte, so a kind with value 3 gives alpha 3 with that kind's
            // RGB; values above 255 would wrap.
            return Color.FromArgb((Byte)ter, GetColorRGB(ter));
        }
    }
}
