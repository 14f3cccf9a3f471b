using System;
using System.Threading;
using System.Windows.Forms;

using OpenTK;
using OpenTK.Graphics;
using OpenTK.Input;

using SollaLin.Core;

namespace SollaLin.Graphics
{
    public class Window:GameWindow
    {
        public const string TITLE = "5% - The Unfinished Project";

        public static Window Instance { get; set; }
        static Thread Worker { get; set; }
        static Int64 LastTick { get; set; }

        #region Window Mgmt (Static)

        public static void RunAsync()
        {            
            Log.Message("Window.RunAsync()"); 
            Worker = new Thread(new ThreadStart(() =>
            {                
                Log.Message("Window Worker started");
                LastTick = Engine.Ticks;
                Instance = new Window();
                Instance.VSync = Settings.Current.G_VSync ? VSyncMode.On : VSyncMode.Off;
                // Run blocks until the window closes; 50 is the update rate per second.
                Instance.Run(50);
                // Closing the window ends the program as a whole.
                Program.Running = false;
                Log.Message("Window Worker stopped");
            }));
            Worker.IsBackground = true;
            Worker.Priority = ThreadPriority.Normal;
            Worker.Start();

            while (Instance == null || !Instance.Exists) Thread.Sleep(333);
        }

        public static void Stop()
        {
            Log.Message("Window.Stop()"); 
            // Safe to call when the window never opened or has already closed.
            if (Instance == null || !Instance.Exists) return;
            Instance.Exit();
            Worker.Join();
        }

        #endregion

        public Window() :
            base(Settings.Current.G_Width, Settings.Current.G_Height, 
                new GraphicsMode(new ColorFormat(24), 24, 0, Settings.Current.G_AntiAlias), 
                TITLE, //Initial Title, not final				
                Settings.Current.G_Fullscreen ? GameWindowFlags.Fullscreen : GameWindowFlags.Default,
                DisplayDevice.Default, 1, 5, GraphicsContextFlags.Default)
        {
            this.WindowBorder = WindowBorder.Fixed;
        }

        public override void OnLoad(EventArgs e)
        {
            // Exits the whole process when OpenGL 1.5 is missing, since nothing else can render.
            if (!GL.SupportsExtension("VERSION_1_5"))
            {
                System.Windows.Forms.MessageBox.Show("You need at least OpenGL 1.5!","OpenGL Error",
                    MessageBoxButtons.OK,MessageBoxIcon.Error);
                this.Exit();
                System.Environment.Exit(0);
            }
            else
            {
                this.Title = Window.TITLE;
                GraphicsMgr.SetupGL();
                // Input events
                Keyboard.KeyDown += KeyPressed;
                // With repeat on, a held key raises KeyDown again, re-applying its camera mode.
                Keyboard.KeyRepeat = true;
            }
        }

        void KeyPressed(KeyboardDevice sender, Key key)
        {
            if (key == Key.Escape || key == Key.Enter) Exit();
            // Q sets a fixed camera placed at (768, 768, 768), looking at (0, 0, -256).
            if (key == Key.Q) { Camera.Mode = CameraMode.Fixed; Camera.Target = new Vector3(0, 0, -256f); Camera.Eye = new Vector3(3f*256, 3f*256, 3f*256); }
            if (key == Key.W) { Camera.Mode = CameraMode.Orbit; }
            if (key == Key.E) { Camera.Mode = CameraMode.FirstPerson; } 
        }

        public override void OnUnload(EventArgs e)
        {
            Cursor.Show();
        }

        protected override void OnUpdateFrame(FrameEventArgs e)
        {
            GraphicsMgr.ProcessMessages();
            if (Focused)
            {
                //Camera Mgmt
                Int32 x=Width,y=Height; //Screen Width, Height
                System.Drawing.Point p = Cursor.Position;                
                // Cursor position is in screen coordinates, so the window centre is offset by the
                // window location.
                Int32 hx=Width / 2 + Location.X, hy=Height / 2 + Location.Y;
                if (p.X != hx || p.Y != hy) Cursor.Position = new System.Drawing.Point(hx, hy);
                
                // The mouse delta is measured from the centre the cursor was warped to last frame.
                float dx = p.X-hx, dy = p.Y-hy; // Mouse Delta
                
                //Eye
                Camera.Rotation += dx/x * 2 * MathHelper.Pi;
                // Pitch is clamped just short of ±π/2 so the view direction never becomes parallel
                // to the up axis.
                Camera.Yaw = (float)Math.Min(Math.PI/2-0.01,Math.Max(-(Math.PI/2-0.01),Camera.Yaw + dy/y*MathHelper.Pi));
                
                             
                
                Cursor.Position = new System.Drawing.Point(Width / 2 + Location.X, Height / 2 + Location.Y);
                if (Keyboard[Key.Up] || Keyboard[Key.Down])
                {
                    // Moves eye and target by the same step, so the view direction is kept; each
                    // frame moves 64 units along it.
                    Vector3 d = Camera.Target-Camera.Eye;
                    d.NormalizeFast();
                    d *= 64f;
                    if (Keyboard[Key.Down]) d *= -1;
                    Camera.Eye += d;
                    Camera.Target += d;
                }
            }                                                                 
        }

        protected override void OnRenderFrame(FrameEventArgs e)
        {            
            Int64 EngineTicks = Engine.Ticks;            
            // Same clamp as the game thread: the frame delta is at least one tick, never zero.
            GraphicsMgr.Render(Utils.Ticks2Secs(EngineTicks), Utils.Ticks2Secs(Math.Max(1,EngineTicks-LastTick)));            
            LastTick = EngineTicks;
            SwapBuffers();
        }

        protected override void OnResize(EventArgs e)
        {
            GL.Viewport(0, 0, this.Width, this.Height);                       
        }
    }
}
