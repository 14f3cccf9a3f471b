/*
 * Hosts the OpenTK game window on its own thread and drives rendering and camera input. RunAsync
 * starts that thread, which builds the window from Settings and runs its loop, and blocks the
 * caller until the window exists; Stop asks the window to exit and then joins the thread. OnLoad
 * checks the OpenGL version before GraphicsMgr and InputMgr are set up. Update frames poll the
 * arrow keys to move the camera, and render frames pass elapsed seconds to GraphicsMgr. Every
 * camera change is made while holding Camera.Sync.
 */
using System;
using System.Threading;
using System.Windows.Forms;

using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using OpenTK.Input;

using SollaLin.Core;
using SollaLin.Graphics.Geometry;

namespace SollaLin.Graphics
{
    public class Window:GameWindow
    {
        public const string TITLE = "5% - The Unfinished Project";

        /// <summary>
        /// Assigned on the window thread and polled by RunAsync until the window exists.
        /// </summary>
        public static Window Instance { get; set; }
        static Thread Worker { get; set; }
        /// <summary>
        /// Engine tick of the previous render frame, used to derive each frame's delta.
        /// </summary>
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
                // Run blocks until the window closes; 50 is the update rate per second, G_FPS the
                // target frame rate.
                Instance.Run(50, Settings.Current.G_FPS);
                // Once Run returns, however the window was closed, this tells the rest of the
                // program to stop running.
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
            // There is nothing to stop if the window was never created or has already closed.
            if (Instance == null || !Instance.Exists) return;
            // Exit ends Run on the window thread; Join then waits until that thread has logged and
            // finished.
            Instance.Exit();
            Worker.Join();
        }

        #endregion

        /// <summary>
        /// Requests 24-bit colour, a 24-bit depth buffer, no stencil and the configured
        /// antialiasing samples, with a context version of 1.5.
        /// </summary>
        public Window() :
            base(Settings.Current.G_Width, Settings.Current.G_Height, 
                new GraphicsMode(new ColorFormat(24), 24, 0, Settings.Current.G_AntiAlias), 
                TITLE, //Initial Title, not final				
                Settings.Current.G_Fullscreen ? GameWindowFlags.Fullscreen : GameWindowFlags.Default,
                DisplayDevice.Default, 1, 5, GraphicsContextFlags.Default)
        {
            // A fixed border keeps the window at the configured resolution.
            this.WindowBorder = WindowBorder.Fixed;
        }

        protected override void OnLoad(EventArgs e)
        {
            // Uses only the first token of the version string, so "3.3.0 vendor-info" is compared
            // as 3.3.0; anything below 1.5 shows an error and ends the process.
            if (new Version(GL.GetString(StringName.Version).Split(' ')[0]) < new Version(1, 5))
            {
                System.Windows.Forms.MessageBox.Show("You need at least OpenGL 1.5!","OpenGL Error",
                    MessageBoxButtons.OK,MessageBoxIcon.Error);
                this.Exit();
                // Ends the whole process, not just the window thread.
                System.Environment.Exit(0);
            }
            else
            {
                this.Title = Window.TITLE;
                GraphicsMgr.SetupGL();
                InputMgr.Start(this);
                // Input events
                Keyboard.KeyDown += KeyPressed;
                Keyboard.KeyRepeat = true;
            }
        }

        void KeyPressed(object sender, KeyboardKeyEventArgs e)
        {
            Key key = e.Key;
            // Escape or Enter closes the window, but the camera block below still runs for that
            // key.
            if (key == Key.Escape || key == Key.Enter) Exit();
            lock (Camera.Sync)
            {
                // The camera is read, changed and stored back within one lock on Camera.Sync, so
                // other threads never see a partial change.
                Camera camera = Camera.I;
                // Q fixes the view at (768,768,768), looking toward (0,0,-256).
                if (key == Key.Q) { camera.Mode = CameraMode.Fixed; camera.Target = new Vector3(0, 0, -256f); camera.Eye = new Vector3(3f*256, 3f*256, 3f*256); }
                if (key == Key.W) { camera.Mode = CameraMode.Orbit; }
                if (key == Key.E) { camera.Mode = CameraMode.FirstPerson; }
                Camera.I = camera;
            }
        }

        protected override void OnUnload(EventArgs e)
        {
            System.Windows.Forms.Cursor.Show();
        }

        protected override void OnUpdateFrame(FrameEventArgs e)
        {
            GraphicsMgr.ProcessMessages();
            // Arrow keys only move the camera while the window has focus.
            if (Focused)
            {
                if (Keyboard[Key.Up] || Keyboard[Key.Down])
                {
                    lock (Camera.Sync)
                    {
                        Camera camera = Camera.I;
                        // Eye and target move together by 64 units along the view direction, so
                        // the view angle stays the same; for eye (0,0,0) and target (0,0,-10), d
                        // becomes (0,0,-64). If both keys are held, Down wins.
                        Vector3 d = camera.Target-camera.Eye;
                        d.NormalizeFast();
                        d *= 64f;
                        if (Keyboard[Key.Down]) d *= -1;
                        camera.Eye += d;
                        camera.Target += d;
                        Camera.I = camera;
                    }
                }
            }                                                                 
        }

        protected override void OnRenderFrame(FrameEventArgs e)
        {            
            Int64 EngineTicks = Engine.Ticks;            
            // The delta is clamped to one engine tick, so a frame in the same tick as the previous
            // one is never given zero elapsed time.
            GraphicsMgr.Render(Utils.Ticks2Secs(EngineTicks), Utils.Ticks2Secs(Math.Max(1,EngineTicks-LastTick)));            
            LastTick = EngineTicks;
            SwapBuffers();
        }

        protected override void OnResize(EventArgs e)
        {
            // Keeps the GL viewport matching the window's client size.
            GL.Viewport(0, 0, this.Width, this.Height);                       
        }
    }
}
