/*
 * Tests terrain worlds: the generator's seeded islands and terrain kinds, tile and height lookup
 * by world coordinates, the calendar, and loading a world into the game with its submaps. Some
 * tests use TestEnv.World, which loads one shared island of 2 x 2 submaps. Others build a World or
 * Generator of their own and never load it. Space coordinates are centred on zero at 256 units a
 * tile, while world coordinates count tiles from 0.
 */
using System;
using System.Collections;
using System.Reflection;

using OpenTK;

using SollaLin.Core;
using SollaLin.Game;
using SollaLin.Game.Scenery;
using SollaLin.Game.Scenery.Generation;

using Xunit;

namespace SollaLin.Tests
{
    [Collection("Engine")]
    public class WorldTests
    {
        public WorldTests()
        {
            // Only the engine is needed here; tests that need the loaded world call TestEnv.World
            // themselves.
            TestEnv.Engine();
        }

        // A seeded island, sunk at its edges, with kinds by height and relief.
        [Fact]
        public void GeneratorBuildsTheSameIslandForTheSameSeed()
        {
            World a = new Generator { Size = 2 }.Generate(99);
            World b = new Generator { Size = 2 }.Generate(99);

            // Size 2 gives 256 tiles a side, 128 for each submap.
            Assert.Equal(256, a.Tiles);
            Assert.Equal(ushort.MaxValue / 3, a.WaterLevel);
            int land = 0, edge = 0;
            for (int y = 0; y < a.Tiles; y++)
            {
                for (int x = 0; x < a.Tiles; x++)
                {
                    Assert.Equal(a.GetHeight(x, y), b.GetHeight(x, y));
                    // 256 tiles a side give 4 * 255 = 1020 edge tiles, counting each corner once;
                    // more than three quarters must be under water.
                    if ((x == 0 || y == 0 || x == a.Tiles - 1 || y == a.Tiles - 1) && a.GetHeight(x, y) < a.WaterLevel)
                        edge++;
                    // |x - 128| < 32 takes 63 values, so the centre square has 63 x 63 tiles, and
                    // more than 2048 of them must be land.
                    if (Math.Abs(x - 128) < 32 && Math.Abs(y - 128) < 32 && a.GetHeight(x, y) > a.WaterLevel)
                        land++;
                }
            }
            Assert.True(land > 64 * 64 / 2, "the centre is mostly land");
            Assert.True(edge > 4 * 255 * 3 / 4, "the edge is mostly under water: " + edge);
        }

        [Fact]
        public void TerrainKindsFollowHeightAndRelief()
        {
            World w = new Generator { Size = 2 }.Generate(5);
            var seen = new System.Collections.Generic.HashSet<eTerrain>();
            for (int y = 0; y < w.Tiles; y++)
            {
                for (int x = 0; x < w.Tiles; x++)
                {
                    TerrainTile tile;
                    w.GetTile(x, y, out tile);
                    // Height above water. For example, h = 6000 gives 6000 / 0x100 = 23 by integer
                    // division, so such a tile is rock only if its relief exceeds 147.
                    int h = tile.Height - w.WaterLevel;
                    eTerrain expected =
                        h < 0 ? eTerrain.Sand_Underwater :
                        h < 2048 ? eTerrain.Sand :
                        h > 5120 && w.GetRelief(x, y) + h / 0x100 > 170 ? eTerrain.Rock :
                        eTerrain.Grass;
                    Assert.Equal(expected, tile.Terrain);
                    seen.Add(tile.Terrain);
                }
            }
            // Rock and Sand may be absent for this seed, but underwater sand and grass must both
            // occur.
            Assert.Contains(eTerrain.Sand_Underwater, seen);
            Assert.Contains(eTerrain.Grass, seen);
        }

        // Loaded into the game, 8 levels of detail and a texture for every submap.
        [Fact]
        public void LoadedWorldHasSubmapsWithAllLevelsOfDetail()
        {
            World w = TestEnv.World();

            Assert.Same(w, Mgr.World);
            // Loading also sets _SPACE in Lua to the world's Space.
            Assert.Equal((double)w.Space, Convert.ToDouble(ScriptTests.Global("_SPACE")));
            // SubmapCount counts one side, so the stripe holds 2 x 2 = 4 submaps.
            Assert.Equal(2, Submap.SubmapCount);
            AssertSubmapsLoaded(4);

            // One submap: its coarsest level is a single cell. The program loads one world only,
            // so the submaps are swapped on the GL thread, between two frames.
            World small = new Generator { Size = 1 }.Generate(3);
            try
            {
                // The swap runs on the GL thread, and RunTasks then drains the work that follows
                // it.
                TestEnv.GL(() => Submap.LoadWorld(small));
                TestEnv.RunTasks();
                Assert.Equal(1, Submap.SubmapCount);
                AssertSubmapsLoaded(1);
            }
            finally
            {
                // The shared world's submaps are restored even when an assertion fails, because
                // other tests use them.
                TestEnv.GL(() => Submap.LoadWorld(w));
                TestEnv.RunTasks();
            }
        }

        static void AssertSubmapsLoaded(int count)
        {
            // Reads the private fields m_Stripe, m_Texture and m_LODs by reflection, so renaming
            // them breaks this test.
            var stripe = (Array)typeof(Submap).GetField("m_Stripe", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Assert.Equal(count, stripe.Length);
            foreach (object sub in stripe)
            {
                // A submap's texture may appear only later, so the test waits up to ten seconds
                // for each one.
                Assert.True(TestEnv.Wait(() => typeof(Submap).GetField("m_Texture", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sub) != null));
                var lods = (Array)typeof(Submap).GetField("m_LODs", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sub);
                Assert.Equal(8, lods.Length);
                foreach (object lod in lods)
                    Assert.NotNull(lod);
            }
        }

        [Fact]
        public void TilesAreFoundByWorldCoordinates()
        {
            var w = new World(1);
            SetHeight(w, 10, 20, 500);
            TerrainTile tile;
            // With 256 units a tile and space centred on zero, the centre of tile 10 is at 10.5 *
            // 256 - Space / 2.
            w.GetTile(new Vector2(10.5f * 256 - w.Space / 2f, 20.5f * 256 - w.Space / 2f), out tile);
            Assert.Equal(500, tile.Height);
        }

        // 30 day months, 12 month years, three months a season.
        [Fact]
        public void WorldTimeCountsTheCalendar()
        {
            // The test expects year 100, month 12, day 30, 12:30:01 from these arguments.
            var t = new WorldTime(30, 12, 100);
            Assert.Equal(new[] { 100, 12, 30, 12, 30, 1 }, new[] { t.Year, t.Month, t.Day, t.Hour, t.Minute, t.Second });
            Assert.Equal(eSeason.Winter, t.Season);

            // Advance counts 10000 units a second, so 60 * 10000 is one minute.
            t.Advance(60 * 10000);
            Assert.Equal(31, t.Minute);
            t.Advance(12 * 60 * 60 * 10000L);
            // Twelve hours after 12:31:01 on the year's last day rolls over to day 1 of month 1 of
            // year 101.
            Assert.Equal(new[] { 101, 1, 1, 0, 31, 1 }, new[] { t.Year, t.Month, t.Day, t.Hour, t.Minute, t.Second });
            Assert.Equal(eSeason.Spring, t.Season);
            // 90 days after month 1, in spring, the season is summer.
            t.Advance(3 * 30 * 24 * 60 * 60 * 10000L);
            Assert.Equal(eSeason.Summer, t.Season);
        }

        [Fact]
        public void SubmapsAreFoundByWorldCoordinates()
        {
            int x, y;
            // With 128 tiles a submap, X 200 lies in column 1 and Y 127.5 still in row 0.
            Submap.FindSubmap(200f, 127.5f, out x, out y);
            Assert.Equal(1, x);
            Assert.Equal(0, y);
        }

        [Fact]
        public void SpaceIsCentredOnTheWorld()
        {
            World w = TestEnv.World();

            // The space origin maps to tile (128, 128), the middle of the 256-tile world.
            Assert.Equal(new Vector2(128, 128), Mgr.SpaceToWorld(Vector3.Zero));
            // -Space / 2 maps to tile 0, and half a tile (128 units) short of +Space / 2 maps to
            // 255.5.
            Assert.Equal(new Vector2(0, 255.5f), Mgr.SpaceToWorld(new Vector3(-w.Space / 2f, w.Space / 2f - 128, 0)));
            Assert.True(Mgr.IsValidWorldCoord(new Vector2(0, 255.5f)));
            // Valid coordinates run from 0 up to, but not including, 256.
            Assert.False(Mgr.IsValidWorldCoord(new Vector2(256, 10)));
            Assert.False(Mgr.IsValidWorldCoord(new Vector2(-0.5f, 10)));
        }

        [Fact]
        public void HeightIsInterpolatedOverTheTilesTriangles()
        {
            var w = new World(1);
            SetHeight(w, 10, 10, 0);
            SetHeight(w, 11, 10, 100);
            SetHeight(w, 10, 11, 200);
            SetHeight(w, 11, 11, 1000);
            // Converts tile coordinates to space: tile t maps to t * 256 - Space / 2, a tile
            // corner.
            Func<float, float, float> at = (tx, ty) => w.GetHeightInterpolated(tx * 256 - w.Space / 2f, ty * 256 - w.Space / 2f);

            // Corners give their own heights. Inside a tile the diagonal picks the triangle:
            // (10.25, 10.25) gives 0 + 0.25 * 100 + 0.25 * 200 = 75, and (10.9, 10.9) gives 1000 -
            // 0.1 * 800 - 0.1 * 900 = 830.
            Assert.Equal(0f, at(10, 10), 2);
            Assert.Equal(1000f, at(11, 11), 2);
            // Below the diagonal: from the lower corner.
            Assert.Equal(0.25f * 100 + 0.25f * 200, at(10.25f, 10.25f), 1);
            // Above it: from the upper corner.
            Assert.Equal(1000 - 0.1f * 800 - 0.1f * 900, at(10.9f, 10.9f), 1);
        }

        static void SetHeight(World w, int x, int y, ushort h)
        {
            // Only Height is set; the tile's other fields keep their defaults.
            var tile = new TerrainTile { Height = h };
            w.SetTile(x, y, ref tile);
        }
    }
}
