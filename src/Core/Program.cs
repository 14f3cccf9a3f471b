/*
 * Runs the application: it logs unhandled exceptions, starts the engine, parses arguments and
 * shows the settings dialog unless it is skipped. It then starts graphics and the game thread and
 * pumps queued tasks until Running is cleared. Every exit path stops the engine and exits with
 * code 0.
 */
using System;
using System.Threading;
namespace SollaLin.Core
{
	public static class Program
	{
		public static bool Running { get; set; }

		[ MTAThread ]
		public static void Main(params string[] args)
		{
			AppDomain.CurrentDomain.UnhandledException += (sender, e) => FatalException(e.ExceptionObject);
			System.Windows.Forms.Application.ThreadException += (sender, e) => FatalException(e.Exception);
			
			try
			{
				Engine.Start();
				Arguments.ParseArguments(args);

				bool start = true;
				if (!Arguments.IsSet(eArgs.SkipSettings))
				{
					start = new SettingsForm().ShowDialog() == System.Windows.Forms.DialogResult.OK;
					System.Windows.Forms.Application.DoEvents();
				}
				
				if (start)
				{
					Graphics.GraphicsMgr.Start();
					Game.Mgr.StartThread();
					Running = true;
					TaskMgr.AddTask(new TaskMgr.Task(Game.Scenery.Generation.Generator.TaskGenerateWorld));

					Thread.CurrentThread.Priority = ThreadPriority.Normal;
					while (Running)
					{
						// When Tick returns false, the loop sleeps 100 ms instead of spinning.
						if (!TaskMgr.Tick())
							Thread.Sleep(100);
					}

					Game.Mgr.StopThread();
					Graphics.GraphicsMgr.Stop();
				}
			}
			catch (Exception e)
			{
				FatalException(e);
			}
			finally
			{
				Engine.Stop();
				Environment.Exit(0);
			}
		}

		public static void FatalException(object e)
		{
			// A null is logged as "(null)", and a Lua exception is logged by its message alone.
			if( e == null )
				e = "(null)"; 
			
			if( e is LuaInterface.LuaException )
				e = (e as LuaInterface.LuaException).Message;

			Log.Error("[FATAL] " + e);
			Log.Flush();
		}
	}
}
