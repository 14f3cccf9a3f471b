/*
 * Holds a square grid of terrain tiles in one row-major array, plus the game objects in the world,
 * indexed in a quadtree. World coordinates have their origin at the map centre: tile index =
 * (coordinate + Space/2) / SUBMAP_DIST, so each tile spans SUBMAP_DIST units. Tile reads clamp to
 * the map edge, while writes index the array directly. Whenever both the object list lock and the
 * tree lock are held, the list lock is taken first.
 */
using SollaLin.Graphics.Geometry;
using SollaLin.Graphics.Models;
using SollaLin.Graphics.QuadTree;
using OpenTK;
using System;
using System.Collections.Generic;
using SollaLin.Game.Objects;

namespace SollaLin.Game.Scenery
{
    [Serializable]
    public class World
    {
        public const int SUBMAP_DIST = 256;
        public const int SUBMAP_LOD_STEPS = 8;
        public const int SUBMAP_SIZE = 32768;
        public const int SUBMAP_TEXTURE = 128;
        public const int SUBMAP_TILES = 128;
        public const int SUBMAP_VISIBLE_DISTANCE = 8;
        public const int VISIBILITY_DISTANCE = 229376;
        public const int WATERPLANE_SIZE = 262144;
        #region Fields

        private readonly TerrainTile[] m_Terrain;
        private readonly List<GameDynamic> m_DynamicList;
        private readonly List<GameStatic> m_ObjectList;
        private readonly QTreeBranch<GameStatic> m_ObjectTree;

        #endregion

        #region Construction

        public World(int size)
        {
            // size counts 128-tile submaps per side; size 2 gives 256 tiles per side, Space 65536
            // and a tree spanning -32768..32768 on both axes.
            Tiles = size*SUBMAP_TILES;
            m_Terrain = new TerrainTile[Tiles * Tiles];
            m_ObjectList = new List<GameStatic>(ushort.MaxValue);
            m_DynamicList = new List<GameDynamic>(ushort.MaxValue / 4);
            m_ObjectTree = new QTreeBranch<GameStatic>(-Space / 2f, -Space / 2f, Space);
        }

        #endregion

        #region Override

        public override string ToString()
        {
            return Name + " (tiles=" + Tiles + " space=" + Space + ")";
        }

        #endregion

        #region Properties

        public string Name { get; set; }
        public string Author { get; set; }
        public int Tiles { get; private set; }
        public int Space { get { return Tiles * SUBMAP_DIST; } }
        public ushort WaterLevel { get; set; }

        #endregion

        #region Methods
        #region Tiles

        public void GetTile(int x, int y, out TerrainTile tile)
        {
            // Out-of-range coordinates are clamped, so reads past the border return the nearest
            // edge tile.
            x = Math.Max(0, Math.Min(x, Tiles - 1));
            y = Math.Max(0, Math.Min(y, Tiles - 1));

            tile = m_Terrain[x + y * Tiles];
        }

        public ushort GetRelief(int x, int y)
        {
            // Border tiles lack a neighbour on one side and report 0.
            if (x < 1 || y < 1 || x + 1 >= Tiles || y + 1 >= Tiles)
                return 0;

            // Sum of the absolute central differences along x and y, a measure of slope.
            return (ushort)(
                Math.Abs(GetHeight(x - 1, y + 0) - GetHeight(x + 1, y + 0)) +
                Math.Abs(GetHeight(x + 0, y - 1) - GetHeight(x + 0, y + 1)));
        }

        public ushort GetHeight(int x, int y)
        {
            TerrainTile tile;
            GetTile(x, y, out tile);
            return tile.Height;
        }

        public float GetHeightInterpolated(float x, float y)
        {
            // Example with 128 tiles (Space 32768): x = -16000 gives 384 / 256 = 1.5, so ix = 1
            // and allx = 0.5.
            x = (x + Space / 2f) / SUBMAP_DIST; 
            y = (y + Space / 2f) / SUBMAP_DIST;

            float allx = x % 1f;
            float ally = y % 1f;

            int ix = (int)x;
            int iy = (int)y;

            // y1 and x1 are the corners shared by both triangles, which keeps the surface
            // continuous across the diagonal.
            int y1 = GetHeight(ix + 0, iy + 1);
            int x1 = GetHeight(ix + 1, iy + 0);
            // The tile is split into two triangles, and the heights at three corners are blended
            // by the fraction: the lower corner's triangle below the diagonal, the upper above.
            if (ally < 1f - allx)
            {
                int a = GetHeight(ix, iy);
                return a + allx * (x1 - a) + ally * (y1 - a);
            }
            else
            {
                int a = (GetHeight(ix + 1, iy + 1));
                return a + (1f - allx) * (y1 - a) + (1f - ally) * (x1 - a);
            }
        }

        public void GetTile(Vector2 world, out TerrainTile tile)
        {
            // World coordinates (origin at the centre) are turned into tile indices, as in
            // GetHeightInterpolated.
            GetTile((int)((world.X + Space / 2f) / SUBMAP_DIST), (int)((world.Y + Space / 2f) / SUBMAP_DIST), out tile);
        }

        public void SetTile(int x, int y, ref TerrainTile tile)
        {
            // No clamping here, unlike GetTile: coordinates must lie in 0..Tiles-1.
            m_Terrain[x + y * Tiles] = tile;
        }

        public void ForeachTile(ForeachTileDelegate d)
        {
            for (int i = 0; i < Tiles; i++)
                for (int j = 0; j < Tiles; j++)
                    d(j, i, ref m_Terrain[i * Tiles + j]);
        }

        public void FillTiles(TerrainTile fill)
        {
            ForeachTile((int x, int y, ref TerrainTile tile)
                => tile = fill);
        }

        #endregion
        #region Objects

        public QTreeBranch<GameStatic> ObjectTree { get { return m_ObjectTree; } }
        public List<GameStatic> ObjectList { get { return m_ObjectList; } }
        public List<GameDynamic> DynamicList { get { return m_DynamicList; } }

        public void AddObject(GameStatic obj)
        {
            // RelocateObject also locks the tree, so this takes the list lock and then the tree
            // lock.
            lock (m_ObjectList)
            {
                m_ObjectList.Add(obj);
                // Dynamic objects are kept in both lists.
                if (obj is GameDynamic)
                    m_DynamicList.Add((GameDynamic)obj);
                RelocateObject(obj);
            }
        }

        public void RelocateObject(GameStatic obj)
        {
            lock (m_ObjectTree)
            {
                // An object already in the tree is removed first so the tree does not hold it
                // twice.
                if (obj.InWorld)
                    m_ObjectTree.Remove(obj);

                List<QTreeBranch<GameStatic>> a = new List<QTreeBranch<GameStatic>>();
                // Insert fills a with the branches the object ended up in, and they are stored on
                // the object.
                m_ObjectTree.Insert(obj, a);

                obj.InWorld = true;
                obj.Branches = a.ToArray();
            }
        }

        public void RenderQTree(Frustum frustum, RenderLists<Model, GameStatic> lists)
        {
            lock (m_ObjectTree)
                m_ObjectTree.RetrieveObjects(frustum, lists);
        }

        #endregion
        #endregion

        public delegate void ForeachTileDelegate(int x, int y, ref TerrainTile tile);
    }
}
