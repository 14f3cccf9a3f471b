/*
 * Tests the game window and renderer: a full start of the executable, the GL state after setup,
 * the debug overlay, what frames show from chosen camera positions, camera control through real
 * mouse and key events sent by xdotool, the 2D and 3D projections, the water refraction map, and
 * the choice of shader file. Each instance calls TestEnv.Game first, and tests that render also
 * call TestEnv.World. SetCamera and RenderFrame are the shared helpers, and most tests put the
 * camera back at (0, 0, 32767.5) afterwards, often in a finally block, so later tests start from
 * the same view. GL work is wrapped in TestEnv.GL calls.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

using OpenTK;
using OpenTK.Graphics.OpenGL;

using SollaLin.Core;
using SollaLin.Game;
using SollaLin.Game.Scenery;
using SollaLin.Graphics;
using SollaLin.Graphics.Geometry;
using SollaLin.Graphics.Rendering;
using SollaLin.Graphics.Shaders;

using Xunit;

namespace SollaLin.Tests
{
    [Collection("Engine")]
    public class GraphicsTests
    {
        public GraphicsTests()
        {
            TestEnv.Game();
        }

        // The program as a user starts it: the window, the island in the log, Esc ends it with 0.
        [Fact]
        public void GameStartsGeneratesAndQuitsOnEscape()
        {
            // The old log and settings file are deleted, so the log read later comes only from
            // this run and the game starts from default settings.
            string log = Path.Combine(TestEnv.Dir, "SollaLin.exe.log");
            File.Delete(log);
            File.Delete(Path.Combine(TestEnv.Dir, "SollaLin.exe.cfg"));
            // -r skips the settings dialog. Standard output is redirected so the test can watch
            // for the generation message, and a background thread drains it so the child never
            // stalls on a full pipe.
            var game = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("mono", "SollaLin.exe -r")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = TestEnv.Dir
            });
            var console = new System.Text.StringBuilder();
            new Thread(() =>
            {
                string line;
                while ((line = game.StandardOutput.ReadLine()) != null)
                    lock (console) console.AppendLine(line);
            }) { IsBackground = true }.Start();
            try
            {
                // Waits, with a limit of 60 passed to TestEnv.Wait, until the game has printed
                // "Creating Submaps".
                Assert.True(TestEnv.Wait(() => { lock (console) return console.ToString().Contains("Creating Submaps"); }, 60));
                long own = Window.Instance.WindowInfo.Handle.ToInt64();
                // This process has its own window with the same title, so xdotool finds both; the
                // first non-empty id that is not this process's handle is the game's window.
                string other = TestEnv.Run("xdotool", "search --name \"" + Window.TITLE + "\"")
                    .Split('\n').Select(s => s.Trim()).First(s => s.Length > 0 && s != own.ToString());
                // --sync waits for the focus change, so the Escape that follows reaches the game
                // and not another window.
                TestEnv.Run("xdotool", "windowfocus --sync " + other);
                TestEnv.Run("xdotool", "key Escape");

                // Allows 20000 ms for the game to exit, and it must exit with code 0.
                Assert.True(game.WaitForExit(20000));
                Assert.Equal(0, game.ExitCode);
                string text = ReadShared(log);
                Assert.Contains("Renderer:", text);
                Assert.DoesNotContain("[error]", text);
            }
            finally
            {
                // On failure the game process is killed, and the pointer is put back over this
                // process's window at 600, 400.
                if (!game.HasExited) game.Kill();
                TestEnv.Xdo("mousemove --window " + Window.Instance.WindowInfo.Handle.ToInt64() + " 600 400");
            }
        }

        static string ReadShared(string file)
        {
            // A missing log reads as "", so the assertions fail on content instead of throwing.
            if (!File.Exists(file)) return "";
            // FileShare.ReadWrite | Delete lets the open succeed even while another handle may
            // still write to or delete the file.
            using (var s = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                return new StreamReader(s).ReadToEnd();
        }

        [Fact]
        public void WindowHasTheConfiguredSizeAndGLState()
        {
            Assert.Equal(new Size(640, 480), Window.Instance.ClientSize);
            // The configured 640 by 480 gives an aspect ratio of about 1.333.
            Assert.Equal(640f / 480f, GraphicsMgr.ASPECT);
            // Versions are stored as integers, so 12 stands for GLSL 1.20 (see
            // VersionsAreReadFromTheirStrings).
            Assert.True(GraphicsMgr.GLSLVersion >= 12);
            TestEnv.GL(() =>
            {
                int fog;
                GL.GetInteger(GetPName.FogMode, out fog);
                Assert.Equal((int)FogMode.Linear, fog);
                int front;
                GL.GetInteger(GetPName.FrontFace, out front);
                Assert.Equal((int)FrontFaceDirection.Cw, front);
            });
        }

        // The debug overlay is drawn over the scene only with M_DebugOutput.
        [Fact]
        public void OverlayTextOnlyWithDebugOutput()
        {
            TestEnv.World();
            SetCamera(CameraMode.FirstPerson, new Vector3(0, 0, 32767.5f), 0);
            try
            {
                // Glyphs, not filled boxes: the FPS line is partly white.
                int white = CountWhite(RenderFrame(), 12, 28, 60, 14);
                // At least 10 white pixels shows that text is drawn; at most 420, half the box,
                // rules out a solid fill.
                Assert.InRange(white, 10, 60 * 14 / 2);
                Settings.Current.M_DebugOutput = false;
                // The same box holds no white at all once M_DebugOutput is off.
                Assert.Equal(0, CountWhite(RenderFrame(), 12, 28, 60, 14));
            }
            finally
            {
                Settings.Current.M_DebugOutput = true;
            }
        }

        // The island under the sky, seen from above and along the horizon.
        [Fact]
        public void SceneShowsTerrainBelowAndSkyAbove()
        {
            World w = TestEnv.World();
            float ground = w.GetHeightInterpolated(0, 0);
            try
            {
                // The same eye, 20000 above the ground at the origin, looks down with yaw -1.5 and
                // up with yaw 1.2; each time the centre pixel (320, 240) is sampled.
                SetCamera(CameraMode.FirstPerson, new Vector3(0, 0, ground + 20000), -1.5f);
                Color down = RenderFrame().GetPixel(320, 240);
                SetCamera(CameraMode.FirstPerson, new Vector3(0, 0, ground + 20000), 1.2f);
                Color up = RenderFrame().GetPixel(320, 240);

                // Sky: a strong blue channel that also beats red.
                Assert.True(up.B > 200 && up.B > up.R, "sky: " + up);
                // Grass, sand or rock; neither sky nor water, which are blue.
                Assert.True(down.B <= down.G && down.B <= down.R + 10, "terrain: " + down);
            }
            finally
            {
                SetCamera(CameraMode.FirstPerson, new Vector3(0, 0, 32767.5f), 0);
            }
        }

        // The eye stays 512 above the ground unless the camera is fixed; below the water the
        // screen is flagged.
        [Fact]
        public void EyeKeptAboveGroundUnlessFixed()
        {
            World w = TestEnv.World();
            // Z 0 is below the ground here, so first-person mode has to lift the eye.
            var eye = new Vector3(1000, -2000, 0);
            float ground = w.GetHeightInterpolated(eye.X, eye.Y);
            try
            {
                SetCamera(CameraMode.FirstPerson, eye, 0);
                RenderFrame();
                // The eye is raised to exactly ground + 512, compared to one decimal place.
                Assert.Equal(ground + 512f, Camera.I.Eye.Z, 1);
                Assert.Contains("[None]", FrameDebug);

                SetCamera(CameraMode.Fixed, eye, 0);
                RenderFrame();
                // The fixed camera keeps Z 0, which lies under the water, so the frame's debug
                // string reports [Underwater].
                Assert.Equal(0f, Camera.I.Eye.Z);
                Assert.Contains("[Underwater]", FrameDebug);
            }
            finally
            {
                SetCamera(CameraMode.FirstPerson, new Vector3(0, 0, 32767.5f), 0);
            }
        }

        // Holding the left button turns the view, D strafes, Up moves along the view, Q/E switch
        // the modes.
        [Fact]
        public void MouseAndKeysMoveTheCamera()
        {
            TestEnv.World();
            SetCamera(CameraMode.FirstPerson, new Vector3(0, 0, 32767.5f), 0);
            long win = Window.Instance.WindowInfo.Handle.ToInt64();
            float rotation = Camera.I.Rotation;

            // The pointer is placed at the window centre and the left button held; the 300 ms
            // pause lets the game register the press before any motion.
            TestEnv.Xdo("mousemove --window " + win + " 320 240 mousedown 1");
            Thread.Sleep(300);
            for (int i = 0; i < 5; i++)
            {
                // Five steps of 30 pixels drag the pointer 150 pixels right, which must turn
                // Rotation by more than 0.05.
                TestEnv.Run("xdotool", "mousemove_relative -- 30 0");
                Thread.Sleep(100);
            }
            TestEnv.Run("xdotool", "mouseup 1");
            Assert.True(TestEnv.Wait(() => Camera.I.Rotation > rotation + 0.05f), "rotation " + Camera.I.Rotation);

            Vector3 eye = Camera.I.Eye;
            // D is held for 500 ms, which must move the eye more than 500 units in the horizontal
            // plane.
            TestEnv.Xdo("keydown d");
            Thread.Sleep(500);
            TestEnv.Run("xdotool", "keyup d");
            Assert.True((Camera.I.Eye.Xy - eye.Xy).Length > 500, "moved to " + Camera.I.Eye);

            // High above the ground, which would otherwise lift the eye under the step.
            SetCamera(CameraMode.FirstPerson, new Vector3(0, 0, 70000), -0.3f);
            // Waits because the new view direction appears only after the game has run a frame.
            Assert.True(TestEnv.Wait(() => Camera.I.Direction.Z < -0.2f));
            eye = Camera.I.Eye;
            Vector3 view = Camera.I.Direction;
            TestEnv.Xdo("keydown Up");
            Thread.Sleep(300);
            TestEnv.Run("xdotool", "keyup Up");
            Vector3 moved = Camera.I.Eye - eye;
            // A dot product above 0.99 keeps the step within about 8 degrees of the view
            // direction, since acos(0.99) is about 8.1 degrees.
            Assert.True(moved.Length > 64 && Vector3.Dot(moved.Normalized(), view) > 0.99f, "moved by " + moved);

            // Opposite keys held together cancel out: far less than one key's 8192 a second.
            eye = Camera.I.Eye;
            // --delay 0 presses A and D together. One key alone for 0.6 s would move about 0.6 ×
            // 8192 ≈ 4915 units, so the 1500 bound allows only for the gap between the two key
            // events.
            TestEnv.Xdo("keydown --delay 0 a d");
            Thread.Sleep(600);
            TestEnv.Run("xdotool", "keyup --delay 0 a d");
            Assert.True((Camera.I.Eye - eye).Length < 1500, "moved to " + Camera.I.Eye);

            // Q switches to the fixed camera and E back to first person.
            TestEnv.Xdo("key q");
            Assert.True(TestEnv.Wait(() => Camera.I.Mode == CameraMode.Fixed));
            TestEnv.Xdo("key e");
            Assert.True(TestEnv.Wait(() => Camera.I.Mode == CameraMode.FirstPerson));
            SetCamera(CameraMode.FirstPerson, new Vector3(0, 0, 32767.5f), 0);
        }

        [Fact]
        public void SwitchesSetTheProjectionAndState()
        {
            TestEnv.GL(() =>
            {
                GraphicsMgr.SwitchTo2D();
                // In 2D the window's pixel corner (640, 480) must land at clip (1, -1), so Y grows
                // downward on screen.
                Vector3 corner = Project(new Vector3(640, 480, 0));
                Assert.False(GL.IsEnabled(EnableCap.DepthTest));
                Assert.Equal(1f, corner.X, 3);
                Assert.Equal(-1f, corner.Y, 3);

                GraphicsMgr.SwitchTo3D();
                // A point on the view axis at the near-plane distance must project to depth -1,
                // the near end of the clip range.
                Vector3 near = Project(new Vector3(0, 0, -GraphicsMgr.NEAR_PLANE));
                Assert.True(GL.IsEnabled(EnableCap.DepthTest));
                Assert.Equal(-1f, near.Z, 3);
            });
        }

        // The water's refraction map holds only what lies under the water: seen from above the
        // island's centre, the land there is clipped away and the map keeps its clear colour.
        [Fact]
        public void RefractionMapHoldsOnlyWhatIsUnderWater()
        {
            World w = TestEnv.World();
            float ground = w.GetHeightInterpolated(0, 0);
            // The ground at the origin is above the water, so the refraction pass has to clip that
            // land away.
            Assert.True(ground > w.WaterLevel);
            // The water FBO is read from a private static field of Mgr through reflection.
            var fbo = (FBO)typeof(Mgr).GetField("m_WaterFBO", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            try
            {
                SetCamera(CameraMode.FirstPerson, new Vector3(0, 0, ground + 20000), -1.5f);
                RenderFrame();
                // Four bytes per pixel, because the texture is read back as BGRA.
                var pixels = new byte[fbo.Width * fbo.Height * 4];
                TestEnv.GL(() =>
                {
                    // The FBO's second texture, which this test reads as the refraction map.
                    GL.BindTexture(TextureTarget.Texture2D, fbo.Textures[1].Handle);
                    GL.GetTexImage(TextureTarget.Texture2D, 0, PixelFormat.Bgra, PixelType.UnsignedByte, pixels);
                });
                // Byte index of the centre texel: for a 512 by 512 target, (256 × 512 + 256) × 4 =
                // 525312.
                int i = (fbo.Height / 2 * fbo.Width + fbo.Width / 2) * 4;
                // Bytes come in BGRA order, so i + 2 is red and i is blue; the colour is rebuilt
                // without the alpha byte before it is compared.
                Assert.Equal(Mgr.SKY_BOTTOM.ToArgb(), Color.FromArgb(pixels[i + 2], pixels[i + 1], pixels[i]).ToArgb());
            }
            finally
            {
                SetCamera(CameraMode.FirstPerson, new Vector3(0, 0, 32767.5f), 0);
            }
        }

        static Vector3 Project(Vector3 v)
        {
            Matrix4 proj;
            // The projection matrix currently set in GL, applied to a row vector in OpenTK's
            // order; dividing by W gives normalised device coordinates.
            GL.GetFloat(GetPName.ProjectionMatrix, out proj);
            Vector4 clip = Vector4.Transform(new Vector4(v, 1), proj);
            return clip.Xyz / clip.W;
        }

        [Fact]
        public void ShaderFileIsChosenByVersionAndSplitIntoStages()
        {
            Directory.CreateDirectory("data/shaders");
            const string stages = "### shader vertex\nvoid main() { gl_Position = ftransform(); }\n### shader fragment\nvoid main() { gl_FragColor = vec4(1.0); }\n";
            // The unversioned file and the one a version above the driver's GLSL both hold invalid
            // code, so the program only links if the _v12 file is picked. "### shader" lines mark
            // where each stage starts.
            File.WriteAllText("data/shaders/TestChoice.glsl", "### shader vertex\nnot glsl at all\n");
            File.WriteAllText("data/shaders/TestChoice_v12.glsl", stages);
            File.WriteAllText("data/shaders/TestChoice_v" + (GraphicsMgr.GLSLVersion + 1) + ".glsl", "### shader vertex\nnot glsl either\n");

            TestEnv.GL(() =>
            {
                Shader[] shaders = Shader.BuildShaders("TestChoice");
                Assert.Equal(2, shaders.Length);
                Assert.Equal(ShaderType.VertexShader, shaders[0].Type);
                Assert.Equal(ShaderType.FragmentShader, shaders[1].Type);
                Assert.False(new ShaderProgram(shaders).Empty);

                // An unknown name gives no shaders, and Build then returns an Empty program
                // instead of throwing.
                Assert.Empty(Shader.BuildShaders("NoSuchShader"));
                Assert.True(ShaderProgram.Build("NoSuchShader").Empty);
            });
        }

        [Fact]
        public void VersionsAreReadFromTheirStrings()
        {
            // Major and minor digits are joined: "4.50" gives 45, and the text after "1.20" is
            // ignored, giving 12. GetVersionString turns 33 back into "3.3".
            Assert.Equal(45, ShaderProgram.GetVersion("4.50"));
            Assert.Equal(12, ShaderProgram.GetVersion("1.20 NVIDIA"));
            Assert.Equal("3.3", ShaderProgram.GetVersionString(33));
        }

        internal static void SetCamera(CameraMode mode, Vector3 eye, float yaw)
        {
            // All fields are set under Camera.Sync, and c is written back to Camera.I. The target
            // is one unit along +Y, and Rotation is reset to 0.
            lock (Camera.Sync)
            {
                Camera c = Camera.I;
                c.Mode = mode;
                c.Eye = eye;
                c.Target = eye + Vector3.UnitY;
                c.Yaw = yaw;
                c.Rotation = 0;
                Camera.I = c;
            }
        }

        /// <summary>
        /// GraphicsMgr.DebugString2 as the last frame of RenderFrame left it.
        /// </summary>
        static string FrameDebug;

        /// <summary>
        /// Draws a frame the way the window does and reads it back.
        /// </summary>
        internal static Bitmap RenderFrame()
        {
            Bitmap bmp = null;
            TestEnv.GL(() =>
            {
                GraphicsMgr.Render(Utils.Ticks2Secs(Engine.Ticks), 0.02);
                FrameDebug = GraphicsMgr.DebugString2;
                var pixels = new byte[640 * 480 * 4];
                // GL returns rows starting at the bottom of the window.
                GL.ReadPixels(0, 0, 640, 480, PixelFormat.Bgra, PixelType.UnsignedByte, pixels);
                bmp = new Bitmap(640, 480);
                for (int y = 0; y < 480; y++)
                    for (int x = 0; x < 640; x++)
                    {
                        // Row y of the bitmap comes from buffer row 479 - y, so bitmap row 0 is
                        // the top of the window.
                        int i = ((479 - y) * 640 + x) * 4;
                        // Alpha is forced to 255 and the BGRA bytes are reordered into RGB.
                        bmp.SetPixel(x, y, Color.FromArgb(255, pixels[i + 2], pixels[i + 1], pixels[i]));
                    }
            });
            return bmp;
        }

        static int CountWhite(Bitmap bmp, int x0, int y0, int w, int h)
        {
            int n = 0;
            for (int y = y0; y < y0 + h; y++)
                for (int x = x0; x < x0 + w; x++)
                {
                    Color c = bmp.GetPixel(x, y);
                    // A pixel counts as white only when all three channels are above 200.
                    if (c.R > 200 && c.G > 200 && c.B > 200) n++;
                }
            return n;
        }
    }
}
