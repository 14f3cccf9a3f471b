/*
 * Owns the window size, the OpenGL setup and the per-frame drawing of the scene plus its text
 * overlay. Start takes the size from the settings and launches the window. SetupGL needs a current
 * GL context: it logs the driver strings, sets fixed-function state (culling, depth test, linear
 * fog), loads the perspective projection, records the screen quad, creates the font and then calls
 * Game.Mgr.InitGL. Render clears the buffers, updates the debug strings and the averaged FPS, lets
 * the game draw, then switches to 2D for the overlay. Render therefore ends in the 2D state.
 * CheckError reports any pending GL error through Log.Error.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;
using SollaLin.Core;
using SollaLin.Graphics.Rendering;
using SollaLin.Graphics.Shaders;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using OpenTK.Input;

namespace SollaLin.Graphics
{
    public static class GraphicsMgr
    {
        /// <summary>
        /// The near and far planes set the depth range; their ratio of 65536 / 128 = 512 fixes how
        /// depth precision is spread.
        /// </summary>
        public const float NEAR_PLANE = 128.0f;
        public const float FAR_PLANE = 65536.0f;

        static int m_Width, m_Height;
        static float m_FPS;
        static string m_DebugString;
        static string m_DebugString2;

        public static int Width
        {
            get { return m_Width; }
            private set { m_Width = value; }
        }

        public static int Height
        {
            get { return m_Height; }
            private set { m_Height = value; }
        }

        public static float FPS
        {
            get { return m_FPS; }
            set { m_FPS = value; }
        }

        public static string DebugString
        {
            get { return m_DebugString; }
            set { m_DebugString = value; }
        }

        public static string DebugString2
        {
            get { return m_DebugString2; }
            set { m_DebugString2 = value; }
        }

        /// <summary>
        /// The window's width over its height.
        /// </summary>
        public static float ASPECT
        {
            // If Height is 0, the float division yields infinity.
            get { return (float)Width / (float)Height; }
        }

        /// <summary>
        /// The supported GLSL version as read by ShaderProgram.GetVersion, e.g. 45 for "4.50".
        /// </summary>
        public static int GLSLVersion { get; private set; }

        /// <summary>
        /// A quad over the whole screen in 2D, texture coordinates (0,0) top left to (1,1) bottom
        /// right.
        /// </summary>
        public static DisplayList ScreenQuad { get; private set; }

        public static void Start()
        {
            Log.Message("GraphicsMgr.Start()");

            Width = Settings.Current.G_Width;
            Height = Settings.Current.G_Height;

            Window.RunAsync();
        }

        public static void Stop()
        {
            Log.Message("GraphicsMgr.Stop()");

            Window.Stop();
            System.Threading.Thread.Sleep(500);
            // Puts the display mode back after the window has been stopped and given 500 ms.
            DisplayDevice.Default.RestoreResolution();
            // Ends OpenTK's input thread; left running, it keeps Mono from exiting the process
            // once a mouse button has been pressed in the window.
            OpenTK.Toolkit.Init().Dispose();
        }

        public static void ProcessMessages()
        {
            TaskMgr.TickGL();
        }

        static TexFont Text;

        public static void SetupGL()
        {
            Log.Message("Renderer: {0}", GL.GetString(StringName.Renderer));
            Log.Message("Vendor: {0}", GL.GetString(StringName.Vendor));
            Log.Message("Version: {0}", GL.GetString(StringName.Version));
            Log.Message("GLSL: {0}", GL.GetString(StringName.ShadingLanguageVersion));
            GLSLVersion = ShaderProgram.GetVersion(GL.GetString(StringName.ShadingLanguageVersion));

            // The same colour is used for the clear colour and the fog, so distant geometry fades
            // into the background.
            float[] vSkyColor = new[] { 0.33f, 0.33f, 1.0f };
            CheckError();
            GL.ClearColor(vSkyColor[0], vSkyColor[1], vSkyColor[2], 1.0f);
            GL.ClearDepth(1.0);
            GL.Enable(EnableCap.CullFace);
            // Clockwise triangles count as front faces, so with culling enabled, geometry must be
            // wound clockwise to be visible.
            GL.FrontFace(FrontFaceDirection.Cw);
            GL.DepthFunc(DepthFunction.Lequal);
            GL.Enable(EnableCap.DepthTest);
            GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
            GL.Enable(EnableCap.Fog);
            GL.Fog(FogParameter.FogMode, (int)FogMode.Linear);
            // Density only affects the exponential fog modes, so in linear mode this value has no
            // effect.
            GL.Fog(FogParameter.FogDensity, 1.0f);
            GL.Fog(FogParameter.FogColor, vSkyColor);
            // Fog starts at 32768 and is fully opaque at 58982, which is still inside FAR_PLANE,
            // so geometry is fogged out before it is clipped.
            GL.Fog(FogParameter.FogStart, 0x8000);
            GL.Fog(FogParameter.FogEnd, 0xE666);
            GL.Hint(HintTarget.PerspectiveCorrectionHint, HintMode.Nicest);
            GL.Hint(HintTarget.FogHint, HintMode.Nicest);
            Cursor.Hide();
            Cursor.Clip = Rectangle.Empty;

            GL.MatrixMode(MatrixMode.Projection);
            // The vertical field of view is 90 degrees. SwitchTo3D repeats this projection, so the
            // two must be kept in sync.
            Matrix4 projection = Matrix4.CreatePerspectiveFieldOfView(MathHelper.PiOver2, ASPECT, NEAR_PLANE, FAR_PLANE);
            GL.LoadMatrix(ref projection);
            GL.MatrixMode(MatrixMode.Modelview);

            // The quad is recorded in pixels using Width and Height at setup time, so it matches
            // the orthographic projection of SwitchTo2D.
            ScreenQuad = new DisplayList();
            ScreenQuad.BeginBuffering();
            GL.Begin(BeginMode.Quads);
            GL.TexCoord2(0, 0);
            GL.Vertex2(0, 0);
            GL.TexCoord2(1, 0);
            GL.Vertex2(Width, 0);
            GL.TexCoord2(1, 1);
            GL.Vertex2(Width, Height);
            GL.TexCoord2(0, 1);
            GL.Vertex2(0, Height);
            GL.End();
            ScreenQuad.EndBuffering();

            Text = new TexFont("DejaVuSans", 0f);
            CheckError();
            Game.Mgr.InitGL();
            CheckError();
        }

        /// <summary>
        /// Pixel coordinates from the top left corner, no depth test, fog or culling.
        /// </summary>
        public static void SwitchTo2D()
        {
            GL.Disable(EnableCap.DepthTest);
            GL.Disable(EnableCap.Fog);
            GL.Disable(EnableCap.CullFace);
            GL.MatrixMode(MatrixMode.Projection);
            // Bottom is Height and top is 0, so y grows downward, matching the ScreenQuad texture
            // coordinates.
            Matrix4 ortho = Matrix4.CreateOrthographicOffCenter(0, Width, Height, 0, -1, 1);
            GL.LoadMatrix(ref ortho);
            GL.MatrixMode(MatrixMode.Modelview);
            GL.LoadIdentity();
        }

        /// <summary>
        /// The perspective of SetupGL with depth test, fog and culling.
        /// </summary>
        public static void SwitchTo3D()
        {
            GL.Enable(EnableCap.DepthTest);
            GL.Enable(EnableCap.Fog);
            GL.Enable(EnableCap.CullFace);
            GL.MatrixMode(MatrixMode.Projection);
            Matrix4 projection = Matrix4.CreatePerspectiveFieldOfView(MathHelper.PiOver2, ASPECT, NEAR_PLANE, FAR_PLANE);
            GL.LoadMatrix(ref projection);
            GL.MatrixMode(MatrixMode.Modelview);
            // The modelview matrix is reset here, so any camera transform must be applied after
            // this call.
            GL.LoadIdentity();
        }

        public static void Render(double total, double tick)
        {
            GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
            DebugString = TaskMgr.Status;
            DebugString2 = TaskMgr.Status2;
            // Keeps a moving average that gives each new frame a weight of 1/100. For example, FPS
            // 60 with tick 0.02 (50 fps) gives (5940 + 50) / 100 = 59.9. A tick of 0 yields
            // infinity.
            FPS = ((FPS * 99.0f) + (float)(1.0 / tick)) / 100.0f;
            CheckError();
            Game.Mgr.Render(total, tick);
            CheckError();
            // The overlay is drawn in 2D over the scene; each line is 16 pixels below the last.
            SwitchTo2D();
            Text.Begin();
            // Only the debug lines depend on the setting; the "x" mouse marker below is always
            // drawn.
            if (Settings.Current.M_DebugOutput)
            {
                Text.Draw(12.0f, 12.0f, Color.White, Engine.TimeString);
                // D3 pads to three digits, so 7 shows as "007".
                Text.Draw(12.0f, 28.0f, Color.White, String.Format("FPS: {0:D3}", (int)FPS));
                Text.Draw(12.0f, 44.0f, Color.Yellow, "[1]-[3] Fill modes; [Q][W][E] Camera modes; [Up][Down] Move Camera");
                Text.Draw(12.0f, 60.0f, Color.Yellow, "[Esc] to quit");
                Text.Draw(12.0f, 76.0f, Color.Red, DebugString);
                Text.Draw(12.0f, 92.0f, Color.Red, DebugString2);
            }
            Text.Draw((float)Window.Instance.Mouse.X, (float)Window.Instance.Mouse.Y, Color.White, "x");
            Text.End();
        }

        public static void CheckError()
        {
            var err = GL.GetError();
            // Log.Error also opens a modal dialog, so each GL error pauses the program until that
            // dialog is dismissed.
            if (err != ErrorCode.NoError)
                Log.Error("GL.Error: {0}\r\n{1}", err, new StackTrace(true));
        }
    }
}
