/*
 * Builds the world's terrain as a square grid of submaps, each with one mesh per level of detail
 * and one color texture. LoadWorld first samples every world tile into a full-resolution Datamap
 * and derives each coarser level by halving the previous one. It then creates every Submap, whose
 * constructor queues mesh building to the GL thread and texture baking to TaskMgr. Meshes and
 * textures therefore appear later, and rendering skips whatever is still null. The grid, its size,
 * the terrain shader and the filter texture are static state shared by all submaps.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using PixelFormat = System.Drawing.Imaging.PixelFormat;
using OpenTK.Graphics.OpenGL;

using SollaLin.Core;
using SollaLin.Graphics;
using SollaLin.Graphics.Helpers;
using SollaLin.Graphics.Rendering;
using SollaLin.Graphics.Shaders;

using MathUtil = SollaLin.Core.Utils.Math;
using Task = SollaLin.Core.TaskMgr.Task;

namespace SollaLin.Game.Scenery
{
  public class Submap
  {
    /// <summary>
    /// Grid of heights stored row by row at index x + y*Width, plus colors only when built from a
    /// World; Scale is how many world tiles one cell spans.
    /// </summary>
    private class Datamap
    {
      private int m_Width;

      public int Width
      {
        get { return m_Width; }
        private set { m_Width = value; }
      }

      private int m_Height;

      public int Height
      {
        get { return m_Height; }
        private set { m_Height = value; }
      }

      private int m_Scale;

      public int Scale
      {
        get { return m_Scale; }
        private set { m_Scale = value; }
      }

      private readonly ushort[] m_Heights;
      private readonly Color[] m_Colors;

      /// <summary>
      /// Full-resolution level: a w.Tiles square at scale 1, holding each tile's height and terrain
      /// color.
      /// </summary>
      public Datamap(World w)
      {
        Width = w.Tiles;
        Height = w.Tiles;
        Scale = 1;

        m_Heights = new ushort[Width * Height];
        m_Colors = new Color[Width * Height];

        for (int y = 0; y < w.Tiles; y++)
        {
          for (int x = 0; x < w.Tiles; x++)
          {
            TerrainTile tile;
            w.GetTile(x, y, out tile);

            SetH(x, y, tile.Height);
            SetC(x, y, TerrainTile.GetColor(tile.Terrain));
          }
        }
      }

      /// <summary>
      /// Height-only level; m_Colors stays null, so GetC and SetC work only on a level built from a
      /// World, and Scale stays 0 until Simplify sets it.
      /// </summary>
      public Datamap(int w, int h)
      {
        Width = w;
        Height = h;

        m_Heights = new ushort[Width * Height];
        m_Colors = null;
      }

      /// <summary>
      /// Out-of-range coordinates are clamped to the nearest edge cell, so callers may sample one
      /// cell outside the grid; GetH(-1, 5) returns the height at (0, 5).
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
      /// Unlike GetH there is no clamping, so coordinates must already lie inside the grid.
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
      /// Bits name the four source cells under one coarse cell (x, y): TopLeft is (2x, 2y),
      /// TopRight (2x+1, 2y), BottomLeft (2x, 2y+1) and BottomRight (2x+1, 2y+1).
      /// </summary>
      [Flags]
      private enum CornerFlag
      {
        TopLeft = 0x01,
        TopRight = 0x02,

        BottomLeft = 0x04,
        BottomRight = 0x08,

        Left = BottomLeft | TopLeft,
        Right = BottomRight | TopRight,
        Top = TopLeft | TopRight,
        Bottom = BottomLeft | BottomRight,

        All = Left | Right,
      }

      /// <summary>
      /// Integer halving drops an odd last row or column, and Scale doubles; a 256 square at scale
      /// 1 becomes 128 at scale 2, where cell (3, 4) draws on source cells x 6..7 and y 8..9.
      /// </summary>
      public Datamap Simplify()
      {
        int nx = Width/2;
        int ny = Height/2;

        var res = new Datamap(nx, ny);
        res.Scale = Scale*2;

        var vals = new List<ushort>(4);
        for (int y = 0; y < res.Height; y++)
        {
          for (int x = 0; x < res.Width; x++)
          {
            CornerFlag flags = CornerFlag.All;

            vals.Clear();

            // Border cells leave out the inner corner samples; a level one cell wide or tall keeps
            // its first one, so at least one value always goes into the average.
            if (x == 0)
              flags -= (flags & CornerFlag.Right);
            if (y == 0)
              flags -= (flags & CornerFlag.Bottom);
            if (x == res.Width - 1 && x > 0)
              flags -= (flags & CornerFlag.Left);
            if (y == res.Height - 1 && y > 0)
              flags -= (flags & CornerFlag.Top);

            // An interior cell averages four samples, an edge cell two and a corner cell one: at
            // (0, 0), Right and Bottom are removed, leaving only TopLeft.
            if ((flags & CornerFlag.TopLeft) > 0)
              vals.Add(GetH(x*2, y*2));
            if ((flags & CornerFlag.TopRight) > 0)
              vals.Add(GetH(x*2 + 1, y*2));

            if ((flags & CornerFlag.BottomLeft) > 0)
              vals.Add(GetH(x*2, y*2 + 1));
            if ((flags & CornerFlag.BottomRight) > 0)
              vals.Add(GetH(x*2 + 1, y*2 + 1));

            res.SetH(x, y, MathUtil.avg(vals.ToArray()));
          }
        }

        return res;
      }

      /// <summary>
      /// Two passes over the colors. First, each interior color becomes the average of its four
      /// diagonal neighbours, written in place, so later cells read already-smoothed values from
      /// above and to the left. Then each border cell copies the color one step toward the centre
      /// on both axes, staying put on an axis already at the centre. With Width 8, x=0 reads x=1,
      /// x=7 reads x=6, and y=3 reads y=4.
      /// </summary>
      public void SmoothColors()
      {
        Log.Debug("Smoothing ...");
        for (int y = 1; y + 1 < Height; y++)
        {
          for (int x = 1; x + 1 < Width; x++)
          {
            SetC(x, y, MathUtil.avg(GetC(x - 1, y - 1), GetC(x + 1, y + 1), GetC(x + 1, y - 1), GetC(x - 1, y + 1)));
          }
        }

        for (int y = 0; y < Height; y++)
        {
          for (int x = 0; x < Width; x++)
          {
            if (x == 0 || y == 0 || x == Width - 1 || y == Height - 1)
            {
              int mx = x - Width/2;
              int my = y - Height/2;
              SetC(x,
                   y,
                   GetC((Math.Abs(mx) - 1)*Math.Sign(mx) + Width/2, (Math.Abs(my) - 1)*Math.Sign(my) + Height/2));
            }
          }
        }
      }
    }

    /// <summary>
    /// Submaps per side, so the grid holds SubmapCount*SubmapCount entries.
    /// </summary>
    public static int SubmapCount { get; private set; }

    /// <summary>
    /// Level 0 comes from the world, and level i is level i-1 halved. SubmapCount truncates, so
    /// tiles past the last whole submap get no mesh. The filter texture and shader are created on
    /// the GL thread and only when still null, so repeated calls reuse them.
    /// </summary>
    public static void LoadWorld(World w)
    {
      Log.Message("Creating Heightmaps...");
      Datamap[] hmaps = new Datamap[World.SUBMAP_LOD_STEPS];
      for (int i = 0; i < hmaps.Length; i++)
        hmaps[i] = (i == 0) ? new Datamap(w) : hmaps[i - 1].Simplify();

      // Five smoothing passes over the level-0 colors are handed to TaskMgr; each one blurs the
      // colors further.
      for (int i = 1; i <= 5; i++)
        TaskMgr.AddTask(delegate { hmaps[0].SmoothColors(); });

      SubmapCount = w.Tiles/World.SUBMAP_TILES;
      Log.Message("Creating Submaps (count={0}*{0})", SubmapCount);
      m_Stripe = new Submap[SubmapCount * SubmapCount];

      for (int y = 0; y < SubmapCount; y++)
      {
        for (int x = 0; x < SubmapCount; x++)
          Set(x, y, new Submap(x, y, hmaps));
      }

      if (m_Filters == null)
        TaskMgr.AddTaskGL(new Task(delegate { m_Filters = new Texture("filters.png", TextureUnit.Texture2, TextureWrapMode.Repeat); }));

      if (m_ShaderTerrain == null)
        TaskMgr.AddTaskGL(new Task(delegate { m_ShaderTerrain = new TerrainShader(); }));
    }

    /// <summary>
    /// Shared by all submaps; both stay null until their GL tasks have run.
    /// </summary>
    private static Texture m_Filters;
    private static TerrainShader m_ShaderTerrain;


    /// Submaps from left to right and top to bottom
    private static Submap[] m_Stripe;

    /// <summary>
    /// Draws nothing until the shader and grid exist. Each submap's level comes from its distance
    /// to the viewer's submap, so nearby submaps get the full-detail mesh and distant ones coarser
    /// meshes or none. The filter texture is bound only while the shader is not Empty.
    /// </summary>
    public static void Render(float worldx, float worldy)
    {
      if (m_ShaderTerrain == null || m_Stripe == null)
        return;

      int viewerX, viewerY;
      FindSubmap(worldx, worldy, out viewerX, out viewerY);

      GraphicsMgr.DebugString += "SMap(" + viewerX + "," + viewerY + ") ";

      int drawn = 0;

      m_ShaderTerrain.Begin();
      if (!m_ShaderTerrain.Empty)
        m_Filters.Begin();

      for (int y = 0; y < SubmapCount; y++)
      {
        for (int x = 0; x < SubmapCount; x++)
        {
          // Submaps at distance 0 or 1 from the viewer both get lod 0; at distance 3, lod is 2.
          int lod = MathUtil.dist(x, y, viewerX, viewerY) - 1;

          if (lod < 0)
            lod = 0;

          // As many steps as visible submaps, so this equals lod. Levels 8 and above are skipped
          // because only eight meshes exist per submap.
          int step = (lod * World.SUBMAP_LOD_STEPS) / World.SUBMAP_VISIBLE_DISTANCE;

          if (step >= World.SUBMAP_LOD_STEPS)
            continue;

          Submap sub = Get(x, y);

          if (sub == null)
            continue;

          // A submap whose mesh or texture is still loading draws without it.
          sub.Render(step);

          drawn++;
        }
      }

      if (!m_ShaderTerrain.Empty)
        m_Filters.End();
      m_ShaderTerrain.End();

      GraphicsMgr.DebugString += "SMaps(" + drawn + ") ";
    }

    /// <summary>
    /// Division truncates toward zero: with 64 tiles per submap, x=130 gives 2, and any x between
    /// -64 and 64 gives 0.
    /// </summary>
    public static void FindSubmap(float worldX, float worldY, out int x, out int y)
    {
      x = (int) (worldX/World.SUBMAP_TILES);
      y = (int) (worldY/World.SUBMAP_TILES);
    }

    /// <summary>
    /// Row-major index; x and y must lie in 0..SubmapCount-1.
    /// </summary>
    private static Submap Get(int x, int y)
    {
      return m_Stripe[x + y * SubmapCount];
    }

    private static void Set(int x, int y, Submap m)
    {
      m_Stripe[x + y * SubmapCount] = m;
    }

    /// <summary>
    /// One mesh per level; each entry stays null until LoadLODs runs on the GL thread.
    /// </summary>
    private readonly IRenderable[] m_LODs;
    private readonly int m_SubmapX;
    private readonly int m_SubmapY;

    private Submap(int mx, int my, Datamap[] hmaps)
    {
      // load terrain
      m_LODs = new IRenderable[World.SUBMAP_LOD_STEPS];

      m_SubmapX = mx;
      m_SubmapY = my;

      // Meshes end as display lists, so they are built on the GL thread; texture baking needs no
      // context and only its upload goes back to GL.
      TaskMgr.AddTaskGL(delegate { LoadLODs(hmaps); });

      TaskMgr.AddTask(delegate { LoadTextures(hmaps[0]); });
    }

    private void LoadLODs(Datamap[] hmaps)
    {
      for (int lod = 0; lod < World.SUBMAP_LOD_STEPS; lod++)
        m_LODs[lod] = GenerateMesh(m_SubmapX, m_SubmapY, lod, hmaps[lod]);
    }

    /// <summary>
    /// A submap covers scaledSubSize cells of this level, plus one extra cell on each side, so
    /// neighbouring meshes overlap. The vertex count is one more than the cell count per axis. With
    /// 64 tiles at scale 2 that gives 32 cells, 34 with the margin, and 35 vertices. For submap 0,
    /// left starts at -1 and is trimmed to 0, leaving 34 vertices and 33 cells.
    /// </summary>
    private static IRenderable GenerateMesh(int mx, int my, int lod, Datamap map)
    {
      int lodScale = map.Scale;
      int scaledSubSize = World.SUBMAP_TILES/lodScale;

      int scWidth = scaledSubSize + 2;
      int scHeight = scaledSubSize + 2;

      int vWidth = scWidth + 1;
      int vHeight = scHeight + 1;

      int left = mx*scaledSubSize - 1;
      int top = my*scaledSubSize - 1;

      int right = left + vWidth;
      int bottom = top + vHeight;

      // Each trimmed vertex column or row outside the map also removes one cell, keeping right -
      // left equal to vWidth.
      while (left < 0)
      {
        left++;
        vWidth--;
        scWidth--;
      }

      while (top < 0)
      {
        top++;
        vHeight--;
        scHeight--;
      }

      while (right > map.Width)
      {
        right--;
        vWidth--;
        scWidth--;
      }

      while (bottom > map.Height)
      {
        bottom--;
        vHeight--;
        scHeight--;
      }

      using (var mb = new MeshBuilder(BeginMode.Triangles))
      {
        for (var y = top; y < bottom; y++)
        {
          for (var x = left; x < right; x++)
          {
            // Cell coordinates are scaled back to world units, and each level's heights are
            // lowered by its level number.
            mb.AddV(x*World.SUBMAP_DIST*lodScale, y*World.SUBMAP_DIST*lodScale, map.GetH(x, y) - lod);
            // Texture coordinates run linearly from 0 at the left or top vertex across the trimmed
            // range.
            mb.AddT(MathUtil.clamp1((x - left) / (float) (right - left)), MathUtil.clamp1((y - top) / (float) (bottom - top)));

            // Central differences of the clamped neighbour heights, with z set to the grid spacing
            // in world units; flat ground gives the normal (0, 0, 1).
            float hdX = map.GetH(x - 1, y) - map.GetH(x + 1, y);
            float hdY = map.GetH(x, y - 1) - map.GetH(x, y + 1);
            float hdZ = World.SUBMAP_DIST*lodScale;

            mb.Normals.Add(OpenTK.Vector3.Normalize(new OpenTK.Vector3(hdX, hdY, hdZ)));

            var shiftX = x - left;
            var shiftY = y - top;

            // Quads are emitted only for vertices that have a right and a lower neighbour, as two
            // triangles wound clockwise seen from above (GraphicsMgr's front face). Indices
            // are ushort, so vWidth*vHeight must stay within 65536. At scale 1 that is 131*131.
            if (shiftY < scHeight && shiftX < scWidth)
            {
              mb.AddI((ushort) ((shiftX) + (shiftY)*vWidth));
              mb.AddI((ushort) ((shiftX) + ((shiftY + 1))*vWidth));
              mb.AddI((ushort) ((shiftX + 1) + (shiftY)*vWidth));

              mb.AddI((ushort) ((shiftX) + ((shiftY + 1))*vWidth));
              mb.AddI((ushort) ((shiftX + 1) + ((shiftY + 1))*vWidth));
              mb.AddI((ushort) ((shiftX + 1) + (shiftY)*vWidth));
            }
          }
        }
        return mb.ToDisplayList();
      }
    }


    private Texture m_Texture;

    /// <summary>
    /// Copies a (SUBMAP_TILES+3)-square block of level-0 colors, starting one tile before the
    /// submap's corner, with edges clamped by GetC. It then resizes the block to SUBMAP_TEXTURE
    /// square and queues the upload to the GL thread.
    /// </summary>
    private void LoadTextures(Datamap data)
    {
      var source = new Bitmap(World.SUBMAP_TILES + 3, World.SUBMAP_TILES + 3, PixelFormat.Format32bppArgb);
      using (var map = new FastMap(source))
      {
        for (int y = 0; y < World.SUBMAP_TILES + 3; y++)
        {
          for (int x = 0; x < World.SUBMAP_TILES + 3; x++)
          {
            Color tile = data.GetC(m_SubmapX*World.SUBMAP_TILES + x - 1, m_SubmapY*World.SUBMAP_TILES + y - 1);
            map.Set(x, y, tile);
          }
        }
      }
      var rescale = new Bitmap(source, World.SUBMAP_TEXTURE, World.SUBMAP_TEXTURE);
      // Only the resized copy is kept for the GL task.
      source.Dispose();

      TaskMgr.AddTaskGL(new Task(delegate { m_Texture = new Texture(rescale, TextureWrapMode.ClampToEdge); }));
    }

    /// <summary>
    /// Texture and mesh arrive from separate tasks, so each is used only when present.
    /// </summary>
    private void Render(int LOD)
    {
      if (m_Texture != null)
        m_Texture.Begin();

      var mesh = m_LODs[LOD];

      if (mesh != null)
        mesh.RenderImmediate();

      if (m_Texture != null)
        m_Texture.End();
    }
  }
}
