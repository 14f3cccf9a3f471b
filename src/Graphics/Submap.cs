/*
 * Builds and draws the terrain as a grid of square submaps, each World.SUBMAP_TILES tiles wide.
 * LoadWorld samples the World into a full-resolution Datamap of heights and colours, derives
 * halved copies for coarser detail levels, queues colour smoothing, and creates one Submap per
 * grid cell. Each Submap queues a GL task that compiles one display list per detail level and a
 * background task that bakes its colour texture. The static shader, filter texture and submap
 * array are shared by all instances, and Render draws nothing until the shader and array exist.
 * Each submap's detail level comes from its grid distance to the viewer's submap.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using OpenTK;
using OpenTK.Graphics;
using SollaLin.Core;
using Task = SollaLin.Core.TaskMgr.Task;
using MeshBuilder=SollaLin.Graphics.MeshBuilder;
using SollaLin.Scenery;

namespace SollaLin.Graphics
{
        public class Submap
        {
                /// <summary>
                /// Shared by every submap; each is created by a GL task queued in LoadWorld and
                /// stays null until that task runs.
                /// </summary>
                private static Shaders.TerrainShader m_ShaderTerrain;
                private static Texture m_Filters;

                /// <summary>
                /// Set by LoadWorld. World sizes are whole multiples of SUBMAP_TILES, so for
                /// example a 512-tile-wide world gives 4.
                /// </summary>
                public static int SubmapCountX {get; private set;}
                public static int SubmapCountY {get; private set;}

                /// <summary>
                /// Row-major grid of heights and, only for the full-resolution map, colours. Scale
                /// is how many world tiles one cell spans: 1, then 2, 4 and so on after each
                /// Simplify.
                /// </summary>
                private class Datamap
                {
                        private readonly ushort[] m_Heights;
                        private readonly Color[] m_Colors;

                        public int Width {get; private set;}
                        public int Height {get; private set;}
                        public int Scale {get; private set;}

                        /// <summary>
                        /// Copies every tile's height, and the colour of its terrain kind, at scale
                        /// 1.
                        /// </summary>
                        public Datamap(World w)
                        {
                                Width = w.TileWidth;
                                Height = w.TileHeight;
                                Scale = 1;

                                m_Heights = new ushort[Width * Height];
                                m_Colors = new Color[Width * Height];

                                for (int y = 0; y < w.TileHeight; y++)
                                        for (int x = 0; x < w.TileWidth; x++)
                                        {
                                                TerrainTile t;
                                                w.GetTile(x, y, out t);
                                                SetH(x, y, t.Height);
                                                SetC(x, y, TerrainTile.GetColor(t.Terrain));
                                        }
                        }

                        /// <summary>
                        /// Height-only map for Simplify. m_Colors stays null, so GetC and SetC must
                        /// not be called on it, and Scale stays 0 until the caller sets it.
                        /// </summary>
                        public Datamap(int w, int h)
                        {
                                Width = w;
                                Height = h;
                                m_Heights = new ushort[Width * Height];
                                m_Colors = null;
                        }

                        /// <summary>
                        /// Clamps to the border, so reads outside the map return the nearest edge
                        /// cell; e.g. GetH(-1, 5) reads (0, 5). GenerateMesh relies on this when it
                        /// computes normals at map edges.
                        /// </summary>
                        public ushort GetH(int x, int y)
                        {
                                x = Math.Max(0, Math.Min(x, Width - 1));
                                y = Math.Max(0, Math.Min(y, Height - 1));
                                return m_Heights[x + y * Width];
                        }

                        public Color GetC(int x, int y)
                        {
                                x = Math.Max(0, Math.Min(x, Width - 1));
                                y = Math.Max(0, Math.Min(y, Height - 1));
                                return m_Colors[x + y * Width];
                        }

                        /// <summary>
                        /// Unlike the getters, the setters do not clamp, so callers must pass
                        /// coordinates inside the map.
                        /// </summary>
                        public void SetH(int x, int y, ushort val)
                        {
                                m_Heights[x + y * Width] = val;
                        }

                        public void SetC(int x, int y, Color val)
                        {
                                m_Colors[x + y * Width] = val;
                        }

                        /// <summary>
                        /// Marks which of the four source cells under a coarse cell Simplify
                        /// averages; composite members combine the single-corner bits.
                        /// </summary>
                        [Flags()]private enum CornerFlag
                        {
                                TopLeft = 1,
                                TopRight = 2,
                                BottomLeft = 4,
                                BottomRight = 8,
                                Left = TopLeft | BottomLeft,
                                Right = TopRight | BottomRight,
                                Top = TopLeft | TopRight,
                                Bottom = BottomLeft | BottomRight,
                                All = Left | Right
                        };

                        /// <summary>
                        /// Halves resolution and doubles Scale: coarse cell (x, y) draws on source
                        /// cells 2x..2x+1 and 2y..2y+1. Integer division drops an odd last row or
                        /// column; e.g. a 5x5 map becomes 2x2.
                        /// </summary>
                        public Datamap Simplify()
                        {
                                int nx = Width / 2;
                                int ny = Height / 2;

                                Datamap newmap = new Datamap(nx, ny);
                                newmap.Scale = Scale * 2;

                                List<ushort> corners = new List<ushort>(4);

                                for (int y = 0; y < newmap.Height; y++)
                                        for (int x = 0; x < newmap.Width; x++)
                                        {
                                                // Starts from all four corners and removes the outer
                                                // ones at the border. On the first column only the
                                                // left source cells remain, and on the last only the
                                                // right ones. Rows work likewise with top and
                                                // bottom, so a corner cell of the coarse map uses a
                                                // single source cell.
                                                CornerFlag flags = CornerFlag.All;

                                                corners.Clear();

                                                // Validate direction and build active corner flags
                                                if (x == 0) flags -= flags & (CornerFlag.TopRight | CornerFlag.BottomRight);
                                                if (y == 0) flags -= flags & (CornerFlag.BottomLeft | CornerFlag.BottomRight);
                                                if (x == newmap.Width - 1) flags -= flags & (CornerFlag.TopLeft | CornerFlag.BottomLeft);
                                                if (y == newmap.Height - 1) flags -= flags & (CornerFlag.TopLeft | CornerFlag.TopRight);

                                                if ((flags & CornerFlag.TopLeft) > 0) corners.Add(GetH(x * 2, y * 2));
                                                if ((flags & CornerFlag.TopRight) > 0) corners.Add(GetH(x * 2 + 1, y * 2));
                                                if ((flags & CornerFlag.BottomLeft) > 0) corners.Add(GetH(x * 2, y * 2 + 1));
                                                if ((flags & CornerFlag.BottomRight) > 0) corners.Add(GetH(x * 2 + 1, y * 2 + 1));

                                                newmap.SetH(x, y, Core.Utils.Math.avg(corners.ToArray()));
                                        }

                                return newmap;
                        }

                        /// <summary>
                        /// Runs iterations + 1 passes, so SmoothColors(1) runs two. Each pass first
                        /// sets every interior cell from the avg of its four diagonal neighbours,
                        /// in place, so cells later in the scan see values already smoothed in this
                        /// pass. It then copies each border cell from a cell closer to the centre.
                        /// </summary>
                        public void SmoothColors(int iterations)
                        {
                                Log.Debug("Smoothing Datamap");

                                for (int i = 0; i <= iterations; i++)
                                {
                                        Log.Debug("* Iteration " + i);

                                        for (int y = 1; y + 1 < Height; y++)
                                                for (int x = 1; x + 1 < Width; x++)
                                                        SetC(x, y, Core.Utils.Math.avg(new Color[] {GetC(x - 1, y - 1), GetC(x + 1, y + 1), GetC(x + 1, y - 1), GetC(x - 1, y + 1)}));

                                        for (int y = 0; y < Height; y++)
                                                for (int x = 0; x < Width; x++)
                                                {
                                                        if (x != 0 && y != 0 && x != Width - 1 && y != Height - 1)
                                                                continue;

                                                        // Offsets from the centre; each nonzero offset is
                                                        // stepped one toward zero. E.g. Width 8: x 0 gives
                                                        // valx -4 and source x (4-1)*-1+4 = 1, and x 7 gives
                                                        // valx 3 and source 2+4 = 6.
                                                        int valx = x - Width / 2;
                                                        int valy = y - Height / 2;

                                                        SetC(x, y,
                                                            GetC((Math.Abs(valx) - 1) * Math.Sign(valx) + Width / 2,
                                                                  (Math.Abs(valy) - 1) * Math.Sign(valy) + Height / 2)
                                                        );
                                                }
                                }
                        }
                }

                /// <summary>
                /// One renderable per detail level, filled by the GL task queued in the
                /// constructor; entries stay null until it runs, and Render skips them until then.
                /// </summary>
                private readonly IRenderable[] m_LODs;
                private readonly int m_SubmapX;
                private readonly int m_SubmapY;

                /// <summary>
                /// Colour texture baked by LoadTextures; it stays null until its GL upload task
                /// runs.
                /// </summary>
                private Texture m_Texture;

                public static void LoadWorld(World w)
                {
                        Log.Message("Creating Heightmaps...");

                        // Level 0 is full resolution; each later level halves the one before, so
                        // hmaps[i].Scale is 2^i. LoadLODs indexes this array up to
                        // SUBMAP_LOD_STEPS - 1, so it needs at least that many maps.
                        Datamap[] hmaps = new Datamap[3];

                        for (int i = 0; i < hmaps.Length; i++)
                                hmaps[i] = i == 0 ? new Datamap(w) : hmaps[i - 1].Simplify();

                        Task t = null;

                        // Smoothing runs as background work on hmaps[0], the same map whose
                        // colours LoadTextures reads; TaskMgr decides which runs first.
                        for (int i = 0; i <= 4; i++)
                        {
                                if (t == null)
                                        t = new Task(() => hmaps[0].SmoothColors(1));
                                TaskMgr.AddTask(t);
                        }

                        // World sizes are whole multiples of SUBMAP_TILES, so these divide
                        // exactly; e.g. a world created with w = 4 is 512 tiles wide and gives 4.
                        SubmapCountX = w.TileWidth / World.SUBMAP_TILES;
                        SubmapCountY = w.TileHeight / World.SUBMAP_TILES;

                        Log.Message("Creating Submaps ({0}x{1})", SubmapCountX, SubmapCountY);

                        // Row-major: submap (x, y) is stored at x + y * SubmapCountX, as Get and
                        // Set use.
                        m_Stripe = new Submap[SubmapCountX * SubmapCountY];

                        for (int y = 0; y < SubmapCountY; y++)
                                for (int x = 0; x < SubmapCountX; x++)
                                        Set(x, y, new Submap(x, y, hmaps));

                        // Shared GL objects are queued only while their field is still null.
                        if (m_ShaderTerrain == null)
                                TaskMgr.AddTaskGL(new Task(() => m_ShaderTerrain = new Shaders.TerrainShader()));

                        if (m_Filters == null)
                                TaskMgr.AddTaskGL(new Task(() => m_Filters = new Texture("filters.png", TextureUnit.Texture2, TextureWrapMode.Repeat)));
                }

                /// <summary>
                /// worldx and worldy are divided by SUBMAP_TILES to find the viewer's submap, and
                /// each visible submap is drawn with the terrain shader and filter texture bound
                /// around the whole loop.
                /// </summary>
                public static void Render(float worldx, float worldy)
                {
                        if (m_ShaderTerrain == null || m_Stripe == null)
                                return;

                        int mx;
                        int my;
                        FindSubmap(worldx, worldy, out mx, out my);

                        GraphicsMgr.DebugString += "SMap(" + mx + "," + my + ") ";

                        m_ShaderTerrain.Begin();
                        m_Filters.Begin();

                        int rendered = 0;
                        for (int y = 0; y < SubmapCountY; y++)
                                for (int x = 0; x < SubmapCountX; x++)
                                {
                                        // Distances 0 and 1 both give level 0, so the viewer's
                                        // submap and its nearest ring share full detail.
                                        int lod = Core.Utils.Math.dist(x, y, mx, my) - 1;
                                        if (lod < 0)
                                                lod = 0;

                                        // Spreads the visible distance across the LOD steps; with
                                        // 3 steps and a distance of 3, lod 0, 1 and 2 map to rlod
                                        // 0, 1 and 2, while lod 3 or more gives rlod 3 and is
                                        // skipped.
                                        int rlod = lod * World.SUBMAP_LOD_STEPS / World.SUBMAP_VISIBLE_DISTANCE;
                                        if (rlod >= World.SUBMAP_LOD_STEPS) continue;

                                        Submap m = Get(x, y);
                                        if (m != null)
                                        {
                                                m.Render(rlod);
                                                rendered++;
                                        }
                                }

                        m_Filters.End();
                        m_ShaderTerrain.End();

                        GraphicsMgr.DebugString += "SMaps(" + rendered + ") ";
                }

                /// <summary>
                /// The cast truncates toward zero, so worldX 300 gives x 2 and a small negative
                /// value gives 0.
                /// </summary>
                public static void FindSubmap(float worldX, float worldY, out int x, out int y)
                {
                        x = (int)(worldX / World.SUBMAP_TILES);
                        y = (int)(worldY / World.SUBMAP_TILES);
                }

                private static Submap[] m_Stripe = null;

                private static Submap Get(int x, int y)
                {
                        return m_Stripe[x + y * SubmapCountX];
                }

                private static void Set(int x, int y, Submap m)
                {
                        m_Stripe[x + y * SubmapCountX] = m;
                }

                /// <summary>
                /// Called only from LoadWorld. It queues mesh compilation on the GL queue and
                /// texture baking on the general queue, and the submap draws untextured, or not at
                /// all, until these have run.
                /// </summary>
                private Submap(int mx, int my, Datamap[] hmaps)
                {
                        m_LODs = new IRenderable[World.SUBMAP_LOD_STEPS];

                        Task t = null;
                        Task t2 = null;

                        m_SubmapX = mx;
                        m_SubmapY = my;

                        if (t == null) t = new Task(() => LoadLODs(hmaps));
                        TaskMgr.AddTaskGL(t);

                        if (t2 == null) t2 = new Task(() => LoadTextures(hmaps[0]));
                        TaskMgr.AddTask(t2);
                }

                /// <summary>
                /// Level i is built from hmaps[i], so mesh detail and height offset both follow the
                /// array order.
                /// </summary>
                private void LoadLODs(Datamap[] hmaps)
                {
                        Log.Debug("Creating submap [{0}|{1}]", m_SubmapX, m_SubmapY);

                        for (int i = 0; i < World.SUBMAP_LOD_STEPS; i++)
                                m_LODs[i] = GenerateMesh(m_SubmapX, m_SubmapY, i, hmaps[i]);
                }

                /// <summary>
                /// Meshes one submap's window of the given map. The window starts one cell before
                /// the submap and spans SUBMAP_TILES/scale + 3 vertices per side, so neighbouring
                /// meshes overlap. At scale 1, submap mx 1 covers cells 127 to 257.
                /// </summary>
                private static IRenderable GenerateMesh(int mx, int my, int lod, Datamap map)
                {
                        int scale = map.Scale;
                        int SUBMAP_SIZE_ACTUAL = World.SUBMAP_TILES / scale;
                        int drawwidth = SUBMAP_SIZE_ACTUAL + 2;	// Width of the actual relief map to be displayed
                        int drawheight = SUBMAP_SIZE_ACTUAL + 2;	// Height of the actual relief map to be displayed
                        int width = drawwidth + 1;
                        int height = drawheight + 1;

                        int x = mx * SUBMAP_SIZE_ACTUAL - 1;
                        int y = my * SUBMAP_SIZE_ACTUAL - 1;
                        int w = x + width;
                        int h = y + height;

                        // Clips the window to the map; each step drops one vertex column or row
                        // from the side that sticks out, and drawwidth stays one less than width.
                        // E.g. mx 0 starts at -1, so x becomes 0 and width 130.
                        while (x < 0)
                        {
                                x = x + 1;
                                width = width - 1;
                                drawwidth = drawwidth - 1;
                        }

                        while (y < 0)
                        {
                                y = y + 1;
                                height = height - 1;
                                drawheight = drawheight - 1;
                        }

                        while (w >= map.Width)
                        {
                                w = w - 1;
                                width = width - 1;
                                drawwidth = drawwidth - 1;
                        }

                        while (h >= map.Height)
                        {
                                h = h - 1;
                                height = height - 1;
                                drawheight = drawheight - 1;
                        }

                        // Leaving the using block empties the builder's lists once the display
                        // list has been compiled.
                        using (var mesh = new MeshBuilder(BeginMode.Triangles))
                        {
                                // The outer loop walks rows (relx) and the inner loop columns
                                // (rely). Vertices are appended row by row, so the vertex at (col,
                                // row) gets index (col - x) + (row - y) * width.
                                for (int relx = y; relx < h; relx++)
                                        for (int rely = x; rely < w; rely++)
                                        {
                                                // Column and row are multiplied by SUBMAP_DIST and
                                                // scale, so every level covers the same world
                                                // extent; e.g. scale 2, column 10 lands at 5120. The
                                                // height is lowered by the lod index.
                                                mesh.AddV(rely * World.SUBMAP_DIST * scale, relx * World.SUBMAP_DIST * scale, map.GetH(rely, relx) - lod);
                                                // Texture coordinates run from 0 across the clipped
                                                // window, divided by w - x and h - y and clamped
                                                // with clamp1.
                                                mesh.AddT(Core.Utils.Math.clamp1((float)(rely - x) / (w - x)), Core.Utils.Math.clamp1((float)(relx - y) / (h - y)));

                                                // The normal's x and y come from the height
                                                // differences of the clamped neighbours on either
                                                // side, and its z is the cell spacing, so flat
                                                // ground gives (0, 0, 1).
                                                float nx = (map.GetH(rely - 1, relx) - map.GetH(rely + 1, relx));
                                                float ny = (map.GetH(rely, relx - 1) - map.GetH(rely, relx + 1));
                                                float nz = (World.SUBMAP_DIST * scale);
                                                mesh.Normals.Add(Vector3.Normalize(new Vector3(nx, ny, nz)));

                                                int mrelx = rely - x;
                                                int mrely = relx - y;

                                                // The last row and column only supply vertices;
                                                // every other vertex starts a quad.
                                                if (mrely >= drawheight || mrelx >= drawwidth)
                                                        continue;

                                                // Two triangles share the quad's diagonal; e.g.
                                                // width 131 and vertex (0, 0) give 0,1,131 and
                                                // 131,1,132.
                                                mesh.AddI((ushort)((mrelx) + mrely * width));
                                                mesh.AddI((ushort)((mrelx + 1) + mrely * width));
                                                mesh.AddI((ushort)((mrelx) + (mrely + 1) * width));
                                                mesh.AddI((ushort)((mrelx) + (mrely + 1) * width));
                                                mesh.AddI((ushort)((mrelx + 1) + mrely * width));
                                                mesh.AddI((ushort)((mrelx + 1) + (mrely + 1) * width));

                                        }
                                return mesh.ToDisplayList();
                        }
                }

                /// <summary>
                /// Samples a square of SUBMAP_TILES + 3 colours starting one cell before the
                /// submap; GetC clamps at map edges. The square is then scaled down to SUBMAP_TILES
                /// and queued for upload.
                /// </summary>
                private void LoadTextures(Datamap data)
                {
                        Bitmap img = new Bitmap(World.SUBMAP_TILES + 3, World.SUBMAP_TILES + 3, PixelFormat.Format32bppArgb);
                        using (FastMap f = new FastMap(img))
                                for (int y = 0; y < World.SUBMAP_TILES + 3; y++)
                                        for (int x = 0; x < World.SUBMAP_TILES + 3; x++)
                                                f.Set(x, y, data.GetC(m_SubmapX * World.SUBMAP_TILES + x - 1, m_SubmapY * World.SUBMAP_TILES + y - 1));

                        // The bitmap work runs on the general queue; only the texture creation is
                        // queued for GL, and it captures the resized bitmap.
                        Bitmap resize = new Bitmap(img, World.SUBMAP_TILES, World.SUBMAP_TILES);
                        img.Dispose();

                        TaskMgr.AddTaskGL(new Task(() =>
                        {
                                m_Texture = new Texture(resize, TextureWrapMode.Clamp);
                        }));
                }

                /// <summary>
                /// Binds the texture when present, draws the chosen level, then unbinds. LOD must
                /// be below SUBMAP_LOD_STEPS, which the static Render ensures by skipping higher
                /// levels.
                /// </summary>
                private void Render(int LOD)
                {
                        if (m_Texture != null)
                                m_Texture.Begin();

                        IRenderable m = m_LODs[LOD];

                        if (m != null)
                                m.RenderImmediate();

                        if (m_Texture != null)
                                m_Texture.End();
                }
        }
}
