using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;
using SollaLin.Core;
using SollaLin.Scenery;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Input;

namespace SollaLin.Graphics
{
    /// <summary>
    /// Static holder for screen size, frame rate and debug text, and the fixed GL state used by
    /// every frame. Width and Height are taken from settings in Start and must be set before
    /// SetupGL builds the projection.
    /// </summary>
    public static class GraphicsMgr
    {
        /// <summary>
        /// Near and far clip distances in world units; the fog range in SetupGL lies inside these.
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
            // Gives the window thread time to close before the display resolution is restored.
            System.Threading.Thread.Sleep(500);
            DisplayDevice.Default.RestoreResolution();
        }

        public static void ProcessMessages()
        {
            TaskMgr.TickGL();
        }

        static TextPrinter Text;
        static Font DebugFont;

        public static void SetupGL()
        {
            Log.Message("Renderer: {0}", GL.GetString(StringName.Renderer));
            Log.Message("Vendor: {0}", GL.GetString(StringName.Vendor));
            Log.Message("Version: {0}", GL.GetString(StringName.Version));
            Log.Message("GLSL: {0}", GL.GetString(StringName.ShadingLanguageVersion));

            // One colour shared by the clear colour and the fog, so distant terrain fades into the
            // sky.
            float[] vSkyColor = new[] { 0.33f, 0.33f, 1.0f };
            CheckError();
            GL.ClearColor(vSkyColor[0], vSkyColor[1], vSkyColor[2], 1.0f);
            GL.ClearDepth(1.0);
            GL.Enable(EnableCap.CullFace);
            // Clockwise winding counts as front-facing, so culling drops counter-clockwise faces;
            // meshes must be built to match.
            GL.FrontFace(FrontFaceDirection.Cw);
            GL.DepthFunc(DepthFunction.Lequal);
            GL.Enable(EnableCap.DepthTest);
            GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
            GL.Enable(EnableCap.Fog);
            GL.Fog(FogParameter.FogMode, (int)FogMode.Linear);
            GL.Fog(FogParameter.FogDensity, 1.0f);
            GL.Fog(FogParameter.FogColor, vSkyColor);
            // Linear fog from 0x8000 (32768) to 0xE666 (58982) units, ending before FAR_PLANE at
            // 65536; density has no effect in linear mode.
            GL.Fog(FogParameter.FogStart, 0x8000);
            GL.Fog(FogParameter.FogEnd, 0xE666);
            GL.Hint(HintTarget.PerspectiveCorrectionHint, HintMode.Nicest);
            GL.Hint(HintTarget.FogHint, HintMode.Nicest);
            Cursor.Hide();
            Cursor.Clip = Rectangle.Empty;

            GL.MatrixMode(MatrixMode.Projection);
            // 90 degree vertical field of view; the aspect ratio divides by Height, so a zero
            // height gives an infinite ratio.
            Matrix4 projection = Matrix4.CreatePerspectiveFieldOfView(MathHelper.PiOver2, ((float)Width / (float)Height), NEAR_PLANE, FAR_PLANE);
            GL.LoadMatrix(ref projection);
            Camera.Mode = CameraMode.FirstPerson;
            Camera.Up = Vector3.UnitZ;
            Camera.Eye = new Vector3(0.0f, 0.0f, 0.0f);
            Camera.OrbitDistance = 1280.0f;
            Text = new TextPrinter(TextQuality.High);
            DebugFont = new Font(FontFamily.GenericSansSerif, 12);
            CheckError();
            CheckError();
        }

        public static void Render(double total, double tick)
        {
            GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
            DebugString = TaskMgr.Status;
            DebugString2 = TaskMgr.Status2;
            // Running average weighted 99 to 1, so a single slow frame moves the value by only a
            // hundredth. A zero tick makes 1/tick infinite and keeps FPS infinite from then on.
            FPS = ((FPS * 99.0f) + (float)(1.0 / tick)) / 100.0f;
            GL.MatrixMode(MatrixMode.Modelview);
            Matrix4 view = Camera.GetMatrix();
            GL.LoadMatrix(ref view);
            CheckError();
            if (WorldMgr.World != null)
            {
                WorldMgr.Render(total, tick);
                CheckError();
            }
            GL.MatrixMode(MatrixMode.Modelview);
            // The overlay is drawn with the modelview reset; each Translate below moves 16 units
            // down for the next text line.
            GL.LoadIdentity();
            Text.Begin();
            if (Settings.Current.M_DebugOutput)
            {
                GL.LoadIdentity();
                GL.Translate(12.0f, 12.0f, 0.0f);
                Text.Print(Engine.TimeString, DebugFont, Color.White);

                GL.Translate(0.0f, 16.0f, 0.0f);
                Text.Print(String.Format("FPS: {0:D3}", (int)FPS), DebugFont, Color.White);

                GL.Translate(0.0f, 16.0f, 0.0f);
                Text.Print("[1]-[3] Fill modes; [Q][W][E] Camera modes; [Up][Down] Move Camera", DebugFont, Color.Yellow);

                GL.Translate(0.0f, 16.0f, 0.0f);
                Text.Print("[Esc] to quit", DebugFont, Color.Yellow);

                GL.Translate(0.0f, 16.0f, 0.0f);
                Text.Print(DebugString, DebugFont, Color.Red);

                GL.Translate(0.0f, 16.0f, 0.0f);
                Text.Print(DebugString2, DebugFont, Color.Red);
            }
            GL.LoadIdentity();
            // Draws an "x" at the mouse position in place of the hidden system cursor.
            GL.Translate((float)Window.Instance.Mouse.X, (float)Window.Instance.Mouse.Y, 0.0f);
            Text.Print("x", DebugFont, Color.White);

            Text.End();
        }

        /// <summary>
        /// Reads one pending GL error, logs it with a stack trace and shows a message box for it.
        /// </summary>
        public static void CheckError()
        {
            var err = GL.GetError();
            if (err != ErrorCode.NoError)
                Log.Error("GL.Error: {0}\r\n{1}", err, new StackTrace(true));
        }
    }
}
