/*
 * Runs the game simulation on a background thread that calls Tick about every 10 ms with the
 * engine time and the elapsed time, both converted to seconds. Start creates and launches the
 * thread and waits until it is alive. Stop sets the volatile flag and joins the thread. When the
 * loop ends, Program.Running is cleared.
 */
using System;
using System.Threading;

using SollaLin.Core;

namespace SollaLin.Game
{
    public static class GameMgr
    {        
        const int TICKS_PER_SECOND = 100;

        /// <summary>
        /// Volatile so that the worker loop sees a stop request written by the thread that calls
        /// Stop.
        /// </summary>
        private static volatile bool InterruptWorker = false;
        private static Thread WorkerThread; // Game simulation thread
        private static Int64 LastTick;

        public static void Start()
        {
            Log.Message("GameMgr.Start()"); 
            InterruptWorker = false;                                   
            WorkerThread = new Thread(new ThreadStart(() =>
            {
                Log.Message("GameMgr Worker Started");
                LastTick = Engine.Ticks;
                while (!InterruptWorker)
                {
                    Int64 EngineTicks = Engine.Ticks;
                    // The delta is clamped to at least one engine tick, so two reads of the same
                    // tick value still pass Ticks2Secs(1) rather than zero.
                    Tick(Utils.Ticks2Secs(EngineTicks), Utils.Ticks2Secs(Math.Max(1, EngineTicks - LastTick)));
                    LastTick = EngineTicks;
                    Thread.Sleep(10);
                }
                Program.Running = false;
                Log.Message("GameMgr Worker Stopped");
            }));            
            WorkerThread.IsBackground = true;
            WorkerThread.Priority = ThreadPriority.AboveNormal;
            WorkerThread.Start();
            while (!WorkerThread.IsAlive) Thread.Sleep(0);
        }

        public static void Stop()
        {
            Log.Message("GameMgr.Stop()");
            InterruptWorker = true;
            // Start must run first, because WorkerThread is only assigned there; Join waits for
            // the current tick and sleep to finish.
            WorkerThread.Join();
        }

        public static void Tick(double total, double tick)
        {
            // Called on Game Thread
        }
    }
}
