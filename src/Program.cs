/*
 * Entry point. It installs fatal-error handlers, starts the engine, parses the arguments and shows
 * the settings dialog unless SkipSettings is set. After OK it starts graphics and the game, queues
 * world generation, then ticks TaskMgr until Running is cleared, sleeping 100 ms whenever Tick
 * returns false. Shutdown stops game then graphics. The finally block always stops the engine and
 * exits with code 0, even after an error.
 */
using System;
using System.Windows.Forms;
using SollaLin.Core;
using SollaLin.Graphics;
using SollaLin.Game;
using System.Threading;
using SollaLin.Scenery.Generation;

namespace SollaLin
{
    public static class Program
    {
        static bool m_Running;

        public static bool Running
        {
            get { return m_Running; }
            set { m_Running = value; }
        }

        [MTAThread]
        public static void Main(params string[] args)
        {
            AppDomain.CurrentDomain.UnhandledException += (sender, e) => FatalException(e.ExceptionObject);
            Application.ThreadException += (sender, e) => FatalException(e.Exception);
            try
            {
                Engine.Start();
                Arguments.ParseArguments(args);
                bool ok = true;
                if (!Arguments.IsSet(eArgs.SkipSettings))
                {
                    ok = new SettingsForm().ShowDialog() == DialogResult.OK;
                    // Processes pending window messages so the closed dialog is cleared before the
                    // graphics start.
                    Application.DoEvents();
                }
                if (ok)
                {
                    GraphicsMgr.Start();
                    GameMgr.Start();
                    Running = true;
                    TaskMgr.AddTask(new TaskMgr.Task(Generator.TaskGenerateWorld));

                    Thread.CurrentThread.Priority = ThreadPriority.Normal;
                    while (Running)
                        if (!TaskMgr.Tick()) Thread.Sleep(100);
                    GameMgr.Stop();
                    GraphicsMgr.Stop();
                }
            }
            catch (Exception ex)
            {
                FatalException(ex);
            }
            finally
            {
                Engine.Stop();
                // Environment.Exit ends the process even if other foreground threads are still
                // running.
                Environment.Exit(0);
            }
        }

        public static void FatalException(object e)
        {
            // A null error object is replaced so the fatal message still has text.
            if (e == null) e = "(null)";
            Log.Error("[FATAL] " + e);
        }
    }
}
