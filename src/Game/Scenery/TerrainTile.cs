/*
 * Per-tile terrain data, plus a colour lookup that stores the terrain type in the colour's alpha
 * byte.
 */
using System;
using System.Drawing;

namespace SollaLin.Game.Scenery
{
	[Serializable]
	public enum eTerrain : byte
	{
		_STEPSIZE = 0x40,
		Sand = _STEPSIZE * 1,
		Sand_Underwater,
		Grass = _STEPSIZE * 2,
		Rock = _STEPSIZE * 3,
		
		// Not defined
		Undefined = 255,
	}

	[Serializable]
	public struct TerrainTile
	{
		public byte Density;
		public ushort Height;
		public eTerrain Terrain;

		private static Color GetColorRGB( eTerrain ter ) {
			switch ( ter ) {
				case eTerrain.Grass:
					return Color.FromArgb( 0, 100, 0 );

				case eTerrain.Sand:
					return Color.FromArgb( 180, 130, 70 );

				case eTerrain.Sand_Underwater:
					return Color.FromArgb( 150, 90, 30 );

				case eTerrain.Rock:
					return Color.FromArgb( 100, 100, 100 );
			}

			return Color.Pink;
		}
		public static Color GetColor( eTerrain ter ) {
			Color sub = GetColorRGB( ter );
			// The alpha is the enum's byte value. For example, Grass is 0x40 * 2 = 128, so its
			// colour is (128, 0, 100, 0); unlisted types get Pink's RGB.
			return Color.FromArgb( (byte)ter, sub.R, sub.G, sub.B );
		}

	}
}
