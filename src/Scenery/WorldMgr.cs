/*
 * Holds the current World, queues its loading and draws terrain and water around the camera each
 * frame. Load stores the world and queues the water shader creation on the GL task queue only
 * while no shader exists. It queues Submap.LoadWorld on the general queue. Render converts the
 * camera position to tile coordinates and, unless the camera is Fixed, keeps it at least 384 above
 * the ground. It then draws the submaps with the world centred on the origin, then a large water
 * quad. Water is skipped until the GL task has created the shader.
 */
using System;
using OpenTK;
using SollaLin.Core;
using SollaLin.Graphics;
using SollaLin.Game;
using OpenTK.Graphics;
using SollaLin.Scenery.Generation;
using SollaLin.Graphics.Shaders;

namespace SollaLin.Scenery
{
    public static class WorldMgr
    {
        static WaterShader m_WaterShader;

        public static World World { get; private set; }

        public static void Load(World w)
        {
            Log.Message("Loading world '{0}'", w);
            World = w;
            if (m_WaterShader == null) TaskMgr.AddTaskGL(new TaskMgr.Task(() => m_WaterShader = new WaterShader()));
            TaskMgr.AddTask(new TaskMgr.Task(() => Submap.LoadWorld(w)));
        }

        public static void Render(double total, double tick)
        {
            var camerapos = Camera.Eye;

            var worldpos = SpaceToWorld(camerapos);
            GraphicsMgr.DebugString += "WP" + worldpos + " ";
            if (Camera.Mode != CameraMode.Fixed)
            {
                if (IsValidWorldCoord(worldpos))
                {
                    TerrainTile t;
                    World.GetTile(worldpos, out t);
                    // Example: with a tile height of 1000 and a camera Z of 1200, the camera is
                    // raised to 1384.
                    if (camerapos.Z < t.Height + 384) camerapos.Z = t.Height + 384;
                }
            }
            Camera.Eye = camerapos;

            GL.PushMatrix();
            // This shift centres the world on the origin, matching the half-size offset that
            // SpaceToWorld adds back.
            GL.Translate(-World.SpaceWidth / 2.0f, -World.SpaceHeight / 2.0f, 0.0f);
            Submap.Render(worldpos.X, worldpos.Y);
            GL.PopMatrix();

            // Render water
            if (m_WaterShader != null)
            {
                GL.PushAttrib(AttribMask.EnableBit);
                GL.Enable(EnableCap.Blend);
                GL.PushMatrix();

                // GL.Rotate takes degrees, so each wobble stays within 1/32 degree.
                GL.Rotate((float)Math.Cos(total * 0.7) / 32f, Vector3.UnitX);
                GL.Rotate((float)Math.Sin((total) * 0.9f) / 32f, Vector3.UnitY);
                // The water follows the camera in X and Y and sits at WaterLevel.
                GL.Translate(Camera.Eye.X, Camera.Eye.Y, (float)World.WaterLevel);
                m_WaterShader.Begin();

                GL.Begin(BeginMode.Quads);
                // The quad reaches 81920 units each way from the camera, which is past FAR_PLANE
                // (65536).
                GL.Vertex2(-81920, -81920);
                GL.Vertex2(81920, -81920);
                GL.Vertex2(81920, 81920);
                GL.Vertex2(-81920, 81920);
                GL.End();

                m_WaterShader.End();
                GL.PopMatrix();
                GL.PopAttrib();
            }
        }

        public static Vector2 SpaceToWorld(Vector3 space)
        {
            // Each tile spans 256 space units. For example, with a SpaceWidth of 65536, X = 0 maps
            // to (0 + 32768) / 256 = 128.
            var x = (space.X + World.SpaceWidth / 2.0f) / 256.0f;
            var y = (space.Y + World.SpaceHeight / 2.0f) / 256.0f;

            return new Vector2(x, y);
        }

        public static bool IsValidWorldCoord(Vector2 v)
        {
            // Coordinates stay fractional, so valid X lies in [0, TileWidth).
            return v.X >= 0 && v.Y >= 0 && v.X < World.TileWidth && v.Y < World.TileHeight;
        }
    }
}
