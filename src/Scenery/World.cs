using System;

namespace SollaLin.Scenery
{
        [Serializable()]
        public class World
        {
                /// <summary>
                /// World units between two neighbouring height samples at full detail.
                /// </summary>
                public const int SUBMAP_DIST = 256;			// Distance in units between two coordinates
                public const int SUBMAP_LOD_STEPS = 3;		// Number of levels of detail
                public const int SUBMAP_TILES = 128;		// Maximum number of tiles in a relief map
                public const int SUBMAP_TEXTURE = 128;		// Number of tiles in a texture
                /// <summary>
                /// Size of one chunk in world units: 256 x 128 = 32768.
                /// </summary>
                public const int SUBMAP_SIZE = SUBMAP_DIST * SUBMAP_TILES;	// DO NOT CHANGE!
                /// <summary>
                /// Chunks further than this many steps from the viewer are not drawn.
                /// </summary>
                public const int SUBMAP_VISIBLE_DISTANCE = 3;	// Number of submaps visible +/-

                public const sbyte TEMPERATURE_DEFAULT = 20;
                public const sbyte TEMPERATURE_DESERT = 40;
                public const sbyte TEMPERATURE_ICE = -10;
                public const sbyte TEMPERATURE_SNOW = 0;
                public const sbyte TEMPERATURE_TROPICAL = 25;
                public const sbyte TEMPERATURE_VEGETATION = 10;

                public const int VISIBILITY_DISTANCE = 65536;
                public const int WATERPLANE_SIZE = 81920;

                #region Terrain

                private readonly TerrainTile[] m_Terrain;
                private readonly int m_TerrainStripe;

                /// <summary>
                /// Arguments are counts of chunks, not tiles; World(2, 3) gives 256 x 384 tiles.
                /// </summary>
                public World(int w, int h)
                {
                        TileWidth = w * SUBMAP_TILES;
                        TileHeight = h * SUBMAP_TILES;
                        m_Terrain = new TerrainTile[(int)TileWidth * (int)TileHeight];
                        m_TerrainStripe = TileWidth;
                }

                public override string ToString()
                {
                        return Name + " (" + TileWidth + "x" + TileHeight + ")";
                }

                #region Database

                public string Name { get; set; }

                public string Author { get; set; }

                public int TileWidth { get; private set; }

                public int TileHeight { get; private set; }

                /// <summary>
                /// This returns the total width of the world in world coordinates. This is
                /// the number of tiles in the world multiplied by the base size of a tile.
                /// </summary>
                public int SpaceWidth {
                        get { return TileWidth * SUBMAP_DIST; }
                }

                /// <summary>
                /// This returns the total height of the world in world coordinates. This is
                /// the number of tiles in the world multiplied by the base size of a tile.
                /// </summary>
                public int SpaceHeight {
                        get { return TileHeight * SUBMAP_DIST; }
                }

                public ushort WaterLevel {get; set;}

                #endregion

                #region Methods

                /// <summary>
                /// Out-of-range coordinates are clamped to the nearest edge tile rather than
                /// throwing.
                /// </summary>
                public void GetTile(int x, int y, out TerrainTile tile)
                {
                        x = Math.Max(0, Math.Min(x, TileWidth - 1));
                        y = Math.Max(0, Math.Min(y, TileHeight - 1));
                        tile = m_Terrain[x + y * m_TerrainStripe];
                }

                /// <summary>
                /// Sum of the absolute height differences across the tile on both axes; border
                /// tiles return 0.
                /// </summary>
                public ushort GetRelief(int x, int y)
                {
                        if (x < 1 || y < 1 || x + 1 >= TileWidth || y + 1 >= TileHeight)
                                return 0;

                        return (ushort)(Math.Abs(GetHeight(x - 1, y) - GetHeight(x + 1, y)) +
                                Math.Abs(GetHeight(x, y - 1) - GetHeight(x, y + 1)));
                }

                /// <summary>
                /// Like getTile, but returns the height of the tile only.
                /// </summary>
                public ushort GetHeight(int x, int y)
                {
                        TerrainTile t;
                        GetTile(x, y, out t);
                        return t.Height;
                }

                public void GetTile(OpenTK.Vector2 world, out TerrainTile tile)
                {
                        GetTile((int)world.X, (int)world.Y, out tile);
                }

                /// <summary>
                /// No clamping here, so x and y must be inside the world.
                /// </summary>
                public void SetTile(int x, int y, ref TerrainTile tile)
                {
                        m_Terrain[x + y * m_TerrainStripe] = tile;
                }

                public delegate void ForeachTileDelegate(int x, int y, ref TerrainTile tile);
                /// <summary>
                /// Visits tiles in storage order, which is row-major, so the running index matches
                /// x + y * TileWidth.
                /// </summary>
                public void ForeachTile(ForeachTileDelegate d)
                {
                        int t = 0;

                        for (int y = 0; y < TileHeight; y++)
                                for (int x = 0; x < TileWidth; x++)
                                        d(x, y, ref m_Terrain[t++]);
                }

                public void FillTiles(TerrainTile fill)
                {
                        ForeachTile(delegate(int x, int y, ref TerrainTile tile)
                        {
                                tile = fill;
                        });
                }

                #endregion

                #endregion
                #region Weather

                public WorldTime Time { get; set; }
                public sbyte BaseTemperature { get; set; }
                public sbyte DayNightTemperatureShift { get; set; }
                public sbyte SeasonTemperatureShift { get; set; }
                /// <summary>
                /// Only BaseTemperature is returned; the shift properties are not applied here.
                /// </summary>
                public sbyte CurrentTemperature {
                        get {
                                return (sbyte)
                                       (BaseTemperature);
                        }
                }

                #endregion
        }
}
