/*
 * Keeps the loaded world, runs a background worker thread that ticks it about every 10 ms, and
 * draws each frame. InitGL must come first: it queues shader and water-plane creation as GL tasks,
 * and it creates the camera, frustum and render lists that Render relies on. Render and the code
 * that changes the camera share Camera.I under the Camera.Sync lock. Each frame stores a copy in
 * m_CurrentCamera, and the private render helpers draw from that copy. Tick runs on the worker
 * thread, and the spawn and relocate entry points put their work on TaskMgr queues instead of
 * touching the world directly.
 */
using System;
using System.Threading;
using System.Drawing;
using System.Windows.Forms;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using OpenTK.Input;

using SollaLin.Core;
using SollaLin.Game.Objects;
using SollaLin.Game.Scenery;
using SollaLin.Graphics;
using SollaLin.Graphics.Geometry;
using SollaLin.Graphics.QuadTree;
using SollaLin.Graphics.Models;
using SollaLin.Graphics.Rendering;
using SollaLin.Graphics.Shaders;
using SollaLin.Scripting;
using lua = LuaInterface;

namespace SollaLin.Game
{
    /// <summary>
    /// 8p Resource Manager
    /// handles game-related tasks
    /// </summary>
    public static class Mgr
    {
        private const int TICKS_PER_SECOND = 100;

        /// <summary>
        /// Copy of Camera.I taken under the lock after the terrain clamp in Render; RenderWater
        /// changes its yaw and eye for the reflection pass and restores them before the refraction
        /// pass.
        /// </summary>
        private static Camera m_CurrentCamera;
        private static ShaderProgram m_DefaultShader;
        private static Frustum m_Frustum;
        /// <summary>
        /// True only when InitGL managed to create both the FBO and the complex water shader; it
        /// tells RenderWater whether to run the reflection and refraction passes.
        /// </summary>
        private static bool m_NewWater;
        /// <summary>
        /// Groups visible GameStatic objects by Model; RenderQTree fills it and RenderQuadtree
        /// empties it after every draw.
        /// </summary>
        private static RenderLists<Model, GameStatic> m_RenderLists;
        /// <summary>
        /// Written by Render each frame and read by RenderScreenquad.
        /// </summary>
        private static eScreenFlags m_ScreenFlags;
        private static ShaderProgram m_ScreenShader;
        private static ShaderProgram m_SkyboxShader;
        /// <summary>
        /// Null when FBO creation failed; it is then only reached when m_NewWater is true.
        /// </summary>
        private static FBO m_WaterFBO;
        /// <summary>
        /// Loaded only on the fallback path, where there is no FBO.
        /// </summary>
        private static Texture m_WaterNoise;
        private static DisplayList m_WaterPlane;
        private static ShaderProgram m_WaterShader;

        /// <summary>
        /// Volatile, so that the worker loop sees the write StopThread makes from another thread.
        /// </summary>
        private static volatile bool InterruptWorker;
        /// <summary>
        /// Engine tick count at the previous loop pass, used to work out each tick's length.
        /// </summary>
        private static long LastTick;
        private static Thread WorkerThread;

        /// <summary>
        /// Null until Load; while it is null, Render stops after handling camera input and Tick
        /// returns after processing the task queue.
        /// </summary>
        public static World World { get; private set; }

        /// <summary>
        /// Loads a new world into memory
        /// </summary>
        /// <param name="w"></param>
        public static void Load(World w)
        {
            Log.Message("Loading world '{0}'", w);

            // Exposes the world's Space value to scripts as _SPACE before the world becomes
            // current.
            ScriptMgr.Interface["_SPACE"] = w.Space;
            World = w; //Just save the reference
            Submap.LoadWorld(w); //Invalidate Submap cache
        }

        /// <summary>
        /// Converts a position in space to world coordinates
        /// </summary>
        public static Vector2 SpaceToWorld(Vector3 space)
        {
            // Moves the origin from the centre of space to its corner and scales by submap
            // distance; Z is ignored. For example, with Space 1024 and SUBMAP_DIST 64, X = 0 gives
            // (0 + 512) / 64 = 8.
            float x = (space.X + World.Space / 2f) / World.SUBMAP_DIST;
            float y = (space.Y + World.Space / 2f) / World.SUBMAP_DIST;

            return new Vector2(x, y);
        }

        public static bool IsValidWorldCoord(Vector2 v)
        {
            // Half-open range [0, Tiles) on both axes; coordinates are fractional, so with 8 tiles
            // a value of 7.9 passes and 8.0 fails.
            return
                v.X >= 0 &&
                v.Y >= 0 &&
                v.X < World.Tiles &&
                v.Y < World.Tiles;
        }

        public static bool CaptureMouse { get; set; }

        /// <summary>
        /// The player's object (if there is one)
        /// </summary>
        public static GamePlayer Player { get; set; }
       
        public static void InitGL()
        {
            // GL work is queued and not run here, so the shaders and water objects stay null until
            // the GL task queue is processed.
            TaskMgr.AddTaskGL(new TaskMgr.Task(() =>
            {
                m_SkyboxShader = ShaderProgram.Build("Skybox");
            }));

            TaskMgr.AddTaskGL(new TaskMgr.Task(() =>
            {
                m_ScreenShader = ShaderProgram.Build("Screen");
            }));

            TaskMgr.AddTaskGL(new TaskMgr.Task(() =>
            {
                m_DefaultShader = new DefaultShader();
            }));

            TaskMgr.AddTaskGL(new TaskMgr.Task(() =>
            {
                // One quad of ±WATERPLANE_SIZE at z = 0, in blue at alpha 128; texture coordinates
                // run 0 to 16, so a repeating texture tiles 16 times across it.
                m_WaterPlane = new DisplayList();
                m_WaterPlane.BeginBuffering();
                GL.Color4(Color.FromArgb(128, Color.Blue));
                GL.Begin(BeginMode.Quads);
                GL.TexCoord2(0, 0);
                GL.Vertex2(-World.WATERPLANE_SIZE, -World.WATERPLANE_SIZE);
                GL.TexCoord2(16, 0);
                GL.Vertex2( World.WATERPLANE_SIZE, -World.WATERPLANE_SIZE);
                GL.TexCoord2(16, 16);
                GL.Vertex2( World.WATERPLANE_SIZE,  World.WATERPLANE_SIZE);
                GL.TexCoord2(0, 16);
                GL.Vertex2(-World.WATERPLANE_SIZE,  World.WATERPLANE_SIZE);
                GL.End();
                m_WaterPlane.EndBuffering();

                try
                {
                    // Half the window resolution, with two colour targets (reflection and
                    // refraction) plus depth; any exception here switches to the simple shader
                    // with the noise texture.
                    m_WaterFBO = new FBO(GraphicsMgr.Width / 2, GraphicsMgr.Height / 2,
                        FramebufferAttachment.ColorAttachment0,
                        FramebufferAttachment.ColorAttachment1,
                        FramebufferAttachment.DepthAttachment
                        );
                    m_WaterShader = new ComplexWaterShader();
                    m_NewWater = true;
                    Log.Message("FBO Water loaded!");
                }
                catch (Exception e)
                {
                    Log.Warning("FBO Water not available: " + e.Message);
                    m_WaterFBO = null;
                    m_WaterShader = new SimpleWaterShader();
                    m_WaterNoise = new Texture("noise.png", TextureWrapMode.Repeat);
                    m_NewWater = false;
                }
            }));

            TaskMgr.AddTaskGL(new TaskMgr.Task(() => 
            {
                // The clear colour matches the bottom sky colour.
                GL.ClearColor(SKY_BOTTOM);
            }));

            // Created immediately, unlike the GL tasks: Z is up, the camera starts in first person
            // at height 32767.5, and the orbit distance is 1280.
            Camera.I = new Camera
            {
                Mode = CameraMode.FirstPerson,
                Up = Vector3.UnitZ,
                Eye = new Vector3(0, 0, 32767.5f),
                OrbitDistance = 1280
            };
            m_Frustum = new Frustum();
            // Render lists are keyed by each object's Model.
            m_RenderLists = new RenderLists<Model, GameStatic>(o => o.Model);
        }

        /// <summary>
        /// Starts game thread
        /// </summary>
        public static void StartThread()
        {
            Log.Message("GameMgr.Start()");

            // Content, models and scripts are set up before the worker starts ticking.
            ContentMgr.ChangeMod("base");
            ModelMgr.Init();
            ScriptMgr.Start();

            //Set up thread start
            InterruptWorker = false;

            WorkerThread = new Thread(() =>
            {
                Log.Message("GameMgr Worker Started");
                LastTick = Engine.Ticks;
                try
                {
                    while (!InterruptWorker)
                    {
                        long now = Engine.Ticks;
                        // Gets total seconds and the seconds since the previous pass; the delta is
                        // at least one engine tick, so a tick length is never zero.
                        Tick(Utils.Ticks2Secs(now), Utils.Ticks2Secs(Math.Max(1, (now - LastTick))));
                        LastTick = now;
                        // Sleeping 10 ms gives roughly 100 passes a second at most.
                        Thread.Sleep(10);
                    }
                }
                catch (Exception e)
                {
                    Log.Warning("GameThread Error: " + e);
                }
                // Reached after a stop request and also after an exception that breaks the loop;
                // either way, Program.Running is set to false.
                Program.Running = false;
                Log.Message("GameMgr Worker Stopped");
            });
            // A background thread does not keep the process alive.
            WorkerThread.IsBackground = true;
            WorkerThread.Priority = ThreadPriority.AboveNormal;
            WorkerThread.Start();
            // Waits until the thread is running, so StartThread returns only after the worker has
            // started.
            while (!WorkerThread.IsAlive)
                Thread.Sleep(0);
        }

        /// <summary>
        /// Stops game thread
        /// </summary>
        public static void StopThread()
        {
            Log.Message("GameMgr.Stop()");
            InterruptWorker = true;
            // Waits for the loop pass in progress to finish and for the worker to exit.
            WorkerThread.Join();
        }

        public static readonly Color SKY_BOTTOM = Color.FromArgb(215, 215, 255);
        public static readonly Color SKY_TOP = Color.FromArgb(0, 0, 255);

        public static void Render(double total, double tick)
        {
            // Nothing is processed while the window is missing or hidden, including mouse capture
            // and movement keys.
            if (Window.Instance == null || !Window.Instance.Visible)
                return;
            
            Point windowCorner = Window.Instance.Location;
            // The recentring point is the window location plus half the render size.
            int cX = windowCorner.X + GraphicsMgr.Width / 2;
            int cY = windowCorner.Y + GraphicsMgr.Height / 2;

            //Process inputs that control the camera
            lock (Camera.Sync)
            {
                Camera camera = Camera.I;
                if (CaptureMouse)
                {
                    // Mouse motion is measured from that point, and the cursor is put back there
                    // so the next frame measures from the same place.
                    int mX = Cursor.Position.X - cX;
                    int mY = Cursor.Position.Y - cY;

                    Cursor.Position = new Point(cX, cY);

                    //Update yaw and rot
                    camera.Rotation += ((float)mX / GraphicsMgr.Width) * 2 * (float)Math.PI;
                    // Dragging the full window width turns the camera by 2π, and the full height
                    // pitches it by π; yaw is clamped to ±π/2.
                    camera.Yaw = (float)Math.Min(0.5 * Math.PI, Math.Max(-0.5 * Math.PI, camera.Yaw - (((float)mY / GraphicsMgr.Height) * ((float)Math.PI))));
                }
                bool left = InputMgr.State(Key.A);
                bool right = InputMgr.State(Key.D);
                bool forward = InputMgr.State(Key.W);
                bool back = InputMgr.State(Key.S);
                if (left || right || forward || back)
                {
                    // Free camera: it moves along the full 3D view direction, and eye and target
                    // move together so the view direction stays the same.
                    if (Player == null)
                    { 
                        Vector3 moveDir = Vector3.Zero;
                        Vector3 viewDir = camera.Target - camera.Eye;
                        viewDir.Normalize();
                        Vector3 sideDir = new Vector3(viewDir.Xy.PerpendicularLeft);
                        if (left) moveDir += sideDir;
                        if (right) moveDir -= sideDir;
                        if (forward) moveDir += viewDir;
                        if (back) moveDir -= viewDir;
                        // Opposite keys cancel out, and a zero vector would normalize to NaN.
                        if (moveDir != Vector3.Zero) moveDir.Normalize(); //Base velocity is 8192 CPU/second
                        // 8192 units per second; for example, tick 0.01 moves 81.92 units.
                        moveDir *= (float)(8192 * tick);
                        camera.Target += moveDir;
                        camera.Eye += moveDir;
                    }
                    else
                    {
                        // Player mode moves only in the XY plane, at 1536 units per second, and
                        // then sets the eye 256 × (3 ± 0.1), that is 768 ± 25.6 units, above the
                        // player. The bob follows the player's X + Y.
                        Player.Rotation = camera.Rotation;

                        Vector2 view = (camera.Target - camera.Eye).Xy;
                        view.Normalize();
                        Vector2 side = view.PerpendicularLeft;
                        Vector3 sideDir = new Vector3(side);
                        Vector3 viewDir = new Vector3(view);
                        Vector3 moveDir = Vector3.Zero;
                        if (left) moveDir += sideDir;
                        if (right) moveDir -= sideDir;
                        if (forward) moveDir += viewDir;
                        if (back) moveDir -= viewDir;
                        if (moveDir != Vector3.Zero) moveDir.Normalize();
                        Player.Position += moveDir * (float)(1536 * tick);

                        camera.Eye = Player.Position + Vector3.UnitZ * 256 * (3 + 0.1f * (float)Math.Sin((Player.Position.X + Player.Position.Y) / 256));
                    }
                }
                // The matrix is rebuilt every frame, even without movement, and written back to
                // Camera.I.
                camera.UpdateMatrix();

                Camera.I = camera;
            }

            if (InputMgr.Mouse[MouseButton.Left])
            {
                // Recentring when capture begins makes the first mouse delta zero.
                if (!CaptureMouse)
                {
                    CaptureMouse = true;
                    Cursor.Position = new Point(cX, cY);
                }
            }
            else
                CaptureMouse = false;

            //No world, no render
            if (World == null) return;

            //Map Eye position to world space            
            eScreenFlags flags = eScreenFlags.None;
            Vector2 world;
            // Unless the camera is Fixed, the eye is kept at least 512 units above the
            // interpolated terrain. Writing it back makes the clamp persist, and the underwater
            // test uses the clamped height.
            lock (Camera.Sync)
            {
                Camera camera = Camera.I;
                Vector3 eye = camera.Eye;
                world = SpaceToWorld(eye);
                if (camera.Mode != CameraMode.Fixed)
                {
                    float height = World.GetHeightInterpolated(eye.X, eye.Y);
                    if (eye.Z < height + 512f)
                    {
                        eye.Z = height + 512f;
                    }
                }
                camera.Eye = eye;
                Camera.I = camera;
                if (eye.Z < World.WaterLevel)
                    flags |= eScreenFlags.Underwater;
                m_CurrentCamera = camera;
            }

            GraphicsMgr.DebugString2 += string.Format("[{0}] ", flags);
            m_ScreenFlags = flags;

            // Order matters: the skybox fills the background in 2D, then meshes and water draw in
            // 3D, then the overlay goes on top in 2D.
            GraphicsMgr.SwitchTo2D();
            RenderSkybox();

            GraphicsMgr.SwitchTo3D();
            loadView();
            // The frustum must come from this frame's camera before RenderQuadtree culls against
            // it.
            m_Frustum.FromCamera(m_CurrentCamera); //Generate frustum
            RenderMeshes(world);
            RenderWater(world, total);

            GraphicsMgr.SwitchTo2D();
            RenderScreenquad();
        }

        private static void loadView()
        {
            // Replaces the current matrix with the camera matrix, so it must be called again
            // whenever m_CurrentCamera changes.
            Matrix4 cameraM = m_CurrentCamera.Matrix;
            GL.LoadMatrix(ref cameraM);
        }

        private static void RenderSkybox()
        {
            GL.Color4(SKY_BOTTOM);
            m_SkyboxShader.Begin();
            // Maps yaw from [-π/2, π/2] to [0, 1]; for example, level view (yaw 0) gives 0.5.
            m_SkyboxShader["yaw"] = (m_CurrentCamera.Yaw / (float)Math.PI + 0.5f);
            m_SkyboxShader["skyTop"] = SKY_TOP;
            m_SkyboxShader["skyBottom"] = SKY_BOTTOM;
            GraphicsMgr.ScreenQuad.RenderImmediate();
            m_SkyboxShader.End();
        }

        /// <summary>
        /// Renders the full-screen overlay quad
        /// </summary>
        private static void RenderScreenquad()
        {
            // No overlay is drawn if the screen shader is empty.
            if (!m_ScreenShader.Empty)
            {
                GL.Enable(EnableCap.Blend);
                m_ScreenShader.Begin();

                m_ScreenShader["flagUnderwater"] = (m_ScreenFlags & eScreenFlags.Underwater) != 0;

                GraphicsMgr.ScreenQuad.RenderImmediate();                
                m_ScreenShader.End();
                GL.Disable(EnableCap.Blend);
            }
        }

        /// <summary>
        /// Runs once per frame, or three times when complex water adds its reflection and
        /// refraction passes.
        /// </summary>
        private static void RenderMeshes(Vector2 world)
        {
            RenderOrigin();

            //All static object meshes
            GL.PushMatrix();
            // Offsets by half the space, matching the shift in SpaceToWorld, so submaps line up
            // with world coordinates.
            GL.Translate(-World.Space / 2f, -World.Space / 2f, 0);
            Submap.Render(world.X, world.Y);
            GL.PopMatrix();

            RenderQuadtree();
        }

        private static void RenderQuadtree()
        {
            int count = 0;
            // Fills the lists with the visible objects for each model, so each model is bound once
            // for all its instances. Clearing afterwards gives the next pass an empty start.
            World.RenderQTree(m_Frustum, m_RenderLists);

            m_DefaultShader.Begin();
            foreach (Model m in m_RenderLists)
            {
                m.Begin();
                foreach (GameStatic o in m_RenderLists.GetObjects(m))
                {
                    o.Render(m);
                    ++count;
                }
                m.End();
            }
            m_DefaultShader.End();

            GraphicsMgr.DebugString2 += "Drawn: " + count + " ";
            m_RenderLists.ClearLists();
        }

        private static void RenderOrigin()
        {
            // Draws unit-less debug axes 1280 long (X red, Y green, Z blue), raised 2048 above the
            // terrain at the centre tile.
            int gh = World.GetHeight(World.Tiles / 2, World.Tiles / 2) + 2048;
            GL.PushMatrix();
            GL.Translate(0, 0, gh);
            GL.Begin(BeginMode.Lines);
            GL.Color3(Color.Red);
            GL.Vertex3(0, 0, 0);
            GL.Vertex3(1280f, 0, 0);
            GL.Color3(Color.Green);
            GL.Vertex3(0, 0, 0);
            GL.Vertex3(0, 1280f, 0);
            GL.Color3(Color.Blue);
            GL.Vertex3(0, 0, 0);
            GL.Vertex3(0, 0, 1280f);
            GL.End();
            GL.PopMatrix();
        }

        private static void RenderWater(Vector2 world, double total)
        {
            bool complex = m_NewWater;
            if (complex)
            {
                /* Complex Water, generate reflection, refraction maps */
                GL.PushMatrix();
                // The reflection and refraction passes below draw into the FBO and not to the
                // screen.
                m_WaterFBO.Begin();

                /* Reflection */
                //Proper camera position for reflection has to assume eye.X, eye.Y but same
                //view settings
                Vector3 reye = m_CurrentCamera.Eye;
                // For the reflection, the eye keeps its X and Y but drops to water level, and the
                // pitch is negated to mirror the view.
                float rrot = m_CurrentCamera.Yaw;
                Vector3 eye = reye;
                eye.Z = World.WaterLevel;

                m_CurrentCamera.Yaw = -rrot;
                m_CurrentCamera.Eye = eye;
                m_CurrentCamera.UpdateMatrix();
                loadView();

                /* Set clip plane */
                GL.ClipPlane(ClipPlaneName.ClipPlane0, new double[] { 0, 0, 1, -World.WaterLevel });
                // Clip plane 0 keeps geometry where z ≥ WaterLevel. OpenGL transforms a clip plane
                // by the modelview in effect when it is set, which is why it is set after
                // loadView.
                m_WaterFBO.ChangeTarget(DrawBuffersEnum.ColorAttachment0);

                /* Clear target */
                GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
                GL.Enable(EnableCap.ClipPlane0);

                /* Render Scene */
                RenderMeshes(world);

                GL.Disable(EnableCap.ClipPlane0);

                /* End of Reflection */
                /* Restore camera */
                m_CurrentCamera.Yaw = rrot;
                // The camera must be restored before the refraction pass and before the water
                // plane uses the eye position.
                m_CurrentCamera.Eye = reye;
                m_CurrentCamera.UpdateMatrix();
                loadView();

                /* Refraction */
                /* Set clip plane */
                GL.ClipPlane(ClipPlaneName.ClipPlane1, new double[] { 0, 0, -1, World.WaterLevel });
                // Clip plane 1 keeps geometry where z ≤ WaterLevel and draws it into the second
                // colour target.
                m_WaterFBO.ChangeTarget(DrawBuffersEnum.ColorAttachment1);

                /* Clear target */
                GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
                GL.Enable(EnableCap.ClipPlane1);
                /* Render Scene */
                RenderMeshes(world);
                GL.Disable(EnableCap.ClipPlane1);
                /* End of Refraction */

                /* End of FBO */
                m_WaterFBO.End();
                GL.PopMatrix();
            }

            /* Render Water Plane */
            GL.PushMatrix();
            // Culling is off so the plane shows from below as well, and blending uses the plane's
            // alpha of 128.
            GL.Disable(EnableCap.CullFace);
            GL.Enable(EnableCap.Blend);
            /* Mild distort */
            GL.Rotate((float)Math.Cos(total * 0.7) / 32f, Vector3.UnitX);
            // Slow tilts of at most 1/32 degree around X and Y, since GL.Rotate takes degrees.
            GL.Rotate((float)Math.Sin(total * 0.9f) / 32f, Vector3.UnitY);
                        
            // The finite plane follows the camera's X and Y at water level, so it always lies
            // centred under the viewer.
            GL.Translate(m_CurrentCamera.Eye.X, m_CurrentCamera.Eye.Y, World.WaterLevel);
            if (!m_WaterShader.Empty)
            {
                m_WaterShader.Begin();
                /* Water shader uniforms */
                m_WaterShader["time"] = (float)total;
                if (complex)
                {
                    // Binds each FBO texture for the shader.
                    foreach (Texture t in m_WaterFBO.Textures)
                        t.Begin();
                }
                else
                {
                    /* Set uniform noise texture, start animated */
                    m_WaterShader.Begin();
                    // timeM wraps every 10 seconds (for example, total 23.4 gives 3.4), and the
                    // noise sampler reads texture unit 0.
                    m_WaterShader["timeM"] = (float)(total % 10);
                    m_WaterShader["noise"] = 0;
                    m_WaterNoise.Begin();
                }
            }

            /* Render water plane */
            m_WaterPlane.RenderImmediate();

            // Textures and shader are unbound under the same conditions that bound them.
            if (!m_WaterShader.Empty)
            {
                if (complex)
                    foreach (Texture t in m_WaterFBO.Textures)
                        t.End();
                m_WaterShader.End();
            }
            GL.Disable(EnableCap.Blend);
            GL.Enable(EnableCap.CullFace);
            GL.PopMatrix();
        }

        /* Event Handler for the OnTick event */
        public delegate void TickDelegate(double total, double tick);

        /// <summary>
        /// Ticks the world
        /// </summary>
        /// <param name="total">Total seconds gone since world-time</param>
        /// <param name="tick">Seconds gone since last tick</param>
        public static void Tick(double total, double tick)
        {
            while (TaskMgr.TickLUA());

            // The script task queue is processed even when no world is loaded.
            if (World == null)
                return;

            // Script hooks run before dynamic objects tick.
            if (OnTick != null)
                OnTick(total, tick);

            // ObjectList is locked while DynamicList is walked.
            lock (World.ObjectList)
                foreach (GameDynamic d in World.DynamicList)
                    d.Tick(total, tick);
        }

        public static event TickDelegate OnTick;

        [Script("HookGame", "Hook GameThread", "TickDelegate", "returns unhook-handle")]
        public static TickDelegate HookGame(TickDelegate d)
        {
            // Returns the same delegate so a script can later pass it to UnhookGame.
            OnTick += d;
            return d;
        }

        [Script("UnhookGame", "Unhook GameThread", "Tickdelegate")]
        public static void UnhookGame(TickDelegate d)
        {
            OnTick -= d;
        }

        /// <summary>
        /// Spawns a static object
        /// </summary>
        /// <param name="st"></param>
        [Script("spawn", "Spawn Object", "GameStatic obj")]
        public static void SpawnObject(GameStatic st)
        {
            //To spawn in GameThread wrap it like this
            TaskMgr.AddTask(new TaskMgr.Task(() =>
            {
                // Without a world the object is not added, but a GamePlayer still becomes Player.
                if(World != null)
                    World.AddObject(st);
                if (st is GamePlayer)
                    Player = (GamePlayer)st;
            }));
        }

        [Script("relocate", "Relocte Object", "GameDynamic d")]
        public static void RelocateObject(GameDynamic d)
        {
            // Queued like spawning, so relocation happens when the task queue is processed and not
            // on the calling thread.
            TaskMgr.AddTask(new TaskMgr.Task(() => World.RelocateObject(d)));
        }
    }
}
