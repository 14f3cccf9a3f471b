/*
 * Builds a world's terrain from a seed: it sets the water level, fills every tile with one flat
 * tile, raises and lowers random circular areas, lowers heights toward the map border, averages
 * heights over six passes and finally labels each tile by height and relief. Every random draw
 * comes from a single Random created from the seed and used in a fixed order, so the seed
 * determines the result. Each stage reads and writes tiles through World's GetTile and SetTile, so
 * it works on the heights left by the stage before it.
 */
using SollaLin.Core;
using static SollaLin.Core.Utils;
using Math = System.Math;

namespace SollaLin.Game.Scenery.Generation.Stages
{
    public class TerrainGenerator
    {
        public void Generate(World w, int seed)
        {
            Log.Debug("Running Terrain Generator...");

            System.Random rnd = new System.Random(seed);

            // 65535 / 3 = 21845; the height thresholds used later are offsets from this value.
            w.WaterLevel = ushort.MaxValue / 3; // ~ (1/3) of system depth

            TerrainTile flatTile = new TerrainTile();
            // 21845 + 12288 = 34133, so untouched ground starts 12288 units above the water.
            flatTile.Height = (ushort)(w.WaterLevel + 3 * 0x1000); // default tile a little higher than water
            flatTile.Terrain = eTerrain.Undefined;
            flatTile.Density = (byte)rnd.Next(10, 20);

            // generation
            w.FillTiles(flatTile);

            CreateHeightmap(w, rnd);
            FormIsland(w);
            CreateRivers(w, rnd);

            Log.Debug("* Smoothing");
            for (int i = 1; i <= 6; i++)
            {
                Log.Debug("** Iteration " + i);
                Smooth(w);
            }

            // Labelling runs last because it reads the final smoothed heights and the relief
            // derived from them.
            CreateTerrain(w, rnd);
        }

        #region Heightmap

        private static void CreateHeightmap(World w, System.Random r)
        {
            Log.Debug("* Creating Heightmap...");
            Log.Debug("** Creating mountains/valley");

            // The bound is inclusive, so 301 features are placed, with centres anywhere on the
            // map.
            for (int i = 0; i <= 300; i++)
            {
                int x = r.Next(w.Tiles);
                int y = r.Next(w.Tiles);
                int radius = r.Next(25, 128);
                // The peak offset grows with radius and is negated when Next(1,3) returns 1:
                // radius 25 gives 25*5000/128 = 976, and radius 127 gives 4960.
                int eval = radius * 5000 / 0x80 * (r.Next(1, 3) == 1 ? -1 : 1);
                try
                {
                    // An OverflowException from the checked height update ends this feature
                    // midway; tiles already changed keep their new heights and the loop goes on.
                    CreateMountain(w, x, y, radius, eval);
                }
                catch (System.OverflowException)
                {
                    Log.Warning("*** /!\\ Overflow!!!");
                }
            }
        }

        #endregion
        #region Terrain

        private static void CreateTerrain(World w, System.Random r)
        {
            Log.Debug("** Creating Terrain...");

            int waterLevel = w.WaterLevel;
            for (int y = 0; y < w.Tiles; y++)
            {
                for (int x = 0; x < w.Tiles; x++)
                {
                    TerrainTile tile;
                    w.GetTile(x, y, out tile);

                    ushort tileHeight = tile.Height;
                    ushort tileRelief = w.GetRelief(x, y);

                    // With water at 21845: height 21000 is underwater sand, 23000 is sand, and
                    // 31085 (10240 above) is rock only if relief exceeds 170 - 40 = 130, otherwise
                    // grass.
                    if (tileHeight < waterLevel)
                        tile.Terrain = eTerrain.Sand_Underwater;
                    else if (tileHeight < waterLevel + 2048)
                        tile.Terrain = eTerrain.Sand;
                    else if (tileHeight > waterLevel + 5120 && tileRelief + (tileHeight - waterLevel) / 0x100 > 170)
                        tile.Terrain = eTerrain.Rock;
                    else
                        tile.Terrain = eTerrain.Grass;

                    w.SetTile(x, y, ref tile);
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adds a smooth bump whose offset is eval at the centre and falls to 0 at distance radius,
        /// via eval*(2d³/R³ - 3d²/R² + 1); at d = R/2 this gives eval/2. Only tiles inside the map
        /// whose dist is at most radius are touched.
        /// </summary>
        private static void CreateMountain(World w, int x, int y, int radius, int eval)
        {
            for (int i = x - radius; i < x + radius; i++)
            {
                for (int j = y - radius; j < y + radius; j++)
                {
                    if (i < 0 || j < 0 || i >= w.Tiles || j >= w.Tiles) continue;
                    int dist = Core.Utils.Math.dist(i, j, x, y);
                    if (dist > radius) continue;

                    float Radius = radius;
                    float RadiusQ = Radius * Radius;
                    float RadiusK = RadiusQ * Radius;

                    float Distance = dist;
                    float DistanceQ = Distance * Distance;
                    float DistanceK = DistanceQ * Distance;

                    int absEval = Math.Abs(eval);
                    long pixelEval = ((int)(((2 * absEval)/RadiusK * DistanceK - (3 * absEval)/RadiusQ * DistanceQ + absEval) * Math.Sign(eval)));

                    TerrainTile tile;
                    w.GetTile(i, j, out tile);
                    tile.Height = checked(Core.Utils.Math.clamp16(tile.Height + pixelEval));
                    w.SetTile(i, j, ref tile);
                }
            }
        }

        private static void CreateRivers(World w, System.Random r)
        {
            Log.Debug("* Creating Rivers");
            Log.Debug("TODO: Implement me!");
        }

        private static void FormIsland(World w)
        {
            Log.Debug("** Forming to island...");
            for (int i = 0; i < w.Tiles; i++)
            {
                for (int j = 0; j < w.Tiles; j++)
                {
                    int absj = System.Math.Abs(j - w.Tiles/2);
                    int absi = System.Math.Abs(i - w.Tiles / 2);
                    float perc0 = absj * 2f / w.Tiles * 1.3f;
                    float perc1 = absi * 2f / w.Tiles * 1.3f;
                    float greatestperc = System.Math.Max(perc0, perc1); // furthest from center 
                    // The scaled distance reaches the cap at about 0.754 of the half width (0.98 /
                    // 1.3); tiles further out all get the largest reduction.
                    if (greatestperc > 0.98f) { greatestperc = 0.98f; }

                    float perc = (1f - greatestperc) * 100f;
                    // At the centre perc is 100 and the cube root of 1,000,000 is 100, so nothing
                    // is removed; at the cap perc is 2, the cube root of 20,000 is about 27.1, and
                    // about 72.9% of WaterLevel (about 15916) is removed, taking 34133 down to
                    // about 18217, below the water.
                    int redH = (int)((100 - System.Math.Pow(perc * 100 * 100, 1.0 / 3)) * w.WaterLevel / 100.0);
                    TerrainTile tile;
                    w.GetTile(j, i, out tile);
                    tile.Height = checked(Core.Utils.Math.clamp16(tile.Height - redH));
                    w.SetTile(j, i, ref tile);
                }
            }
        }

        private static void Smooth(World w)
        {
            // Border rows and columns keep their heights. Each interior tile becomes the average
            // of its four diagonal neighbours, excluding itself, written in place, so tiles above
            // and to the left are already smoothed when read.
            for (int i = 1; i < w.Tiles - 1; i++)
            {
                for (int j = 1; j < w.Tiles - 1; j++)
                {
                    ushort a = (ushort)((w.GetHeight(j - 1, i - 1) + w.GetHeight(j + 1, i + 1) + w.GetHeight(j - 1, i + 1) + w.GetHeight(j + 1, i - 1))/4);
                    TerrainTile tile;
                    w.GetTile(j, i, out tile);
                    tile.Height = a;
                    w.SetTile(j, i, ref tile);
                }
            }
        }

        #endregion
    }
}
