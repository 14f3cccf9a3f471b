using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;

using SollaLin.Core;
using SollaLin.Game.Scenery;
using SollaLin.Game.Scenery.Generation;
using SollaLin.Graphics;

using Xunit;

// The engine is one set of static managers, shared by all tests.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SollaLin.Tests
{
    /// <summary>
    /// All tests share the engine; once they have run, the game is stopped as Program.Main stops
    /// it, so that the test run can end.
    /// </summary>
    [CollectionDefinition("Engine")]
    public class EngineCollection : ICollectionFixture<EngineCollection>, IDisposable
    {
        public void Dispose()
        {
            TestEnv.Stop();
        }
    }

    /// <summary>
    /// Starts the parts of the program the way Program.Main does, once for all tests.
    /// </summary>
    static class TestEnv
    {
        static bool m_Engine, m_Game;
        static World m_World;

        public static string Dir { get { return Path.GetDirectoryName(typeof(TestEnv).Assembly.Location); } }

        /// <summary>
        /// Log and settings; the content folders are those beside the tests.
        /// </summary>
        public static void Engine()
        {
            if (m_Engine) return;
            Core.Engine.Start();
            Environment.CurrentDirectory = Dir;
            Directory.CreateDirectory("data/scripts");
            Directory.CreateDirectory("base/scripts");
            Directory.CreateDirectory("base/models");
            ContentMgr.ChangeMod(ContentMgr.DEFAULT_MOD);
            m_Engine = true;
        }

        /// <summary>
        /// The game window (640 x 480) and the game thread with the script manager.
        /// </summary>
        public static void Game()
        {
            Engine();
            if (m_Game) return;
            Settings.Reset();
            Settings.Current.G_Fullscreen = false;
            Settings.Current.G_Width = 640;
            Settings.Current.G_Height = 480;
            GraphicsMgr.Start();
            SollaLin.Game.Mgr.StartThread();
            GL(() => { });
            m_Game = true;
        }

        public static void Stop()
        {
            if (!m_Game) return;
            SollaLin.Game.Mgr.StopThread();
            GraphicsMgr.Stop();
        }

        /// <summary>
        /// A generated island of 2 x 2 submaps, loaded as the start loads one.
        /// </summary>
        public static World World()
        {
            Game();
            if (m_World == null)
            {
                m_World = new Generator { Size = 2 }.Generate(1234);
                TaskMgr.AddTask(() => SollaLin.Game.Mgr.Load(m_World));
                RunTasks();
            }
            return m_World;
        }

        /// <summary>
        /// Runs a on the window thread, which holds the GL context, and waits for it.
        /// </summary>
        public static void GL(Action a)
        {
            Exception error = null;
            TaskMgr.AddTaskGL(() => { try { a(); } catch (Exception e) { error = e; } });
            TaskMgr.BlockGL();
            if (error != null) throw new Exception("GL task failed: " + error.Message, error);
        }

        /// <summary>
        /// Runs f on the game thread, which runs Lua while the game is on, and waits for it.
        /// </summary>
        public static T Lua<T>(Func<T> f)
        {
            T result = default(T);
            Exception error = null;
            var done = new ManualResetEvent(false);
            TaskMgr.AddTaskLUA(() => { try { result = f(); } catch (Exception e) { error = e; } done.Set(); });
            Assert.True(done.WaitOne(60000), "the game thread did not run the Lua task");
            if (error != null) throw new Exception("Lua task failed: " + error.Message, error);
            return result;
        }

        /// <summary>
        /// Runs the main thread's queue, as Program.Main's loop does, and waits for the GL queue.
        /// </summary>
        public static void RunTasks()
        {
            while (TaskMgr.Tick()) ;
            TaskMgr.BlockGL();
        }

        /// <summary>
        /// Waits until the condition holds, at most the given seconds.
        /// </summary>
        public static bool Wait(Func<bool> cond, double seconds = 10)
        {
            var watch = Stopwatch.StartNew();
            while (!cond())
            {
                if (watch.Elapsed.TotalSeconds > seconds) return false;
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>
        /// Runs xdotool on the display, e.g. "key a", after giving the game window the focus.
        /// </summary>
        public static void Xdo(string args)
        {
            Run("xdotool", "windowfocus --sync " + Window.Instance.WindowInfo.Handle.ToInt64());
            Run("xdotool", args);
        }

        public static string Run(string file, string args, int timeoutMs = 60000)
        {
            var psi = new ProcessStartInfo(file, args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = Dir
            };
            using (Process p = Process.Start(psi))
            {
                string output = p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(timeoutMs), file + " " + args + " did not end");
                LastExitCode = p.ExitCode;
                return output;
            }
        }

        public static int LastExitCode { get; private set; }

        /// <summary>
        /// Log.Error opens a message box that waits for a click: this closes the ones that open
        /// while body runs.
        /// </summary>
        public static void ClosingErrorBoxes(Action body)
        {
            bool done = false;
            var closer = new Thread(() =>
            {
                while (!done)
                {
                    try
                    {
                        foreach (Form f in Application.OpenForms)
                            if (f.Text == "80% - Error")
                                f.BeginInvoke(new Action(f.Close));
                    }
                    catch (InvalidOperationException)
                    {
                        // The box's thread changed the list meanwhile; look again.
                    }
                    Thread.Sleep(50);
                }
            });
            closer.IsBackground = true;
            closer.Start();
            try { body(); }
            finally { done = true; closer.Join(); }
        }
    }
}
