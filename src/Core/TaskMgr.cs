/*
 * Holds three lock-guarded FIFO queues of parameterless delegates: a general one, one for the GL
 * thread and one for Lua. Producers on any thread add tasks with AddTask, AddTaskGL or AddTaskLUA.
 * The consuming thread calls the matching Tick method, which runs one task per call. Each queue
 * has a counter that goes up on enqueue and down only after the task has run, and BlockGL and
 * Status read these counters.
 */
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace SollaLin.Core
{
    /// <summary>
    /// Task Manager
    /// </summary>
    public static class TaskMgr
    {
        #region Fields

        public delegate void Task();

        static volatile int m_GLTasksCount = 0;

        static volatile int m_TasksCount = 0;

        static volatile int m_LUATasksCount = 0;

        static readonly Queue<Task> m_GLTasks = new Queue<Task>(50);

        static readonly Queue<Task> m_Tasks = new Queue<Task>(50);

        static readonly Queue<Task> m_LUATasks = new Queue<Task>(50);

        #endregion

        #region Methods

        /// <summary>
        /// Runs at most one task and reports whether it did, so a caller loops until false to drain
        /// the queue.
        /// </summary>
        public static bool Tick()
        {
            if (m_Tasks.Count > 0)
            {
                lock (m_Tasks)
                    m_TaskCurrent = m_Tasks.Dequeue();
                // The task runs outside the lock, so other threads can keep queuing while it
                // executes.
                m_TaskCurrent();
                // Lowered only after the task returns, so the count still includes a task that is
                // running.
                Interlocked.Decrement(ref m_TasksCount);
                return true;
            }
            return false;
        }

        public static bool TickGL()
        {
            if (m_GLTasks.Count > 0)
            {
                lock (m_GLTasks)
                    m_TaskCurrentGL = m_GLTasks.Dequeue();
                m_TaskCurrentGL();
                Interlocked.Decrement(ref m_GLTasksCount);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same as Tick for the queue meant for the game thread, where Lua handlers run.
        /// </summary>
        public static bool TickLUA()
        {
            if (m_LUATasks.Count > 0)
            {
                Task t;
                lock (m_LUATasks)
                    t = m_LUATasks.Dequeue();
                t();
                Interlocked.Decrement(ref m_LUATasksCount);
                return true;
            }
            return false;
        }

        public static void AddTask(Task t)
        {
            lock (m_Tasks)
                m_Tasks.Enqueue(t);
            Interlocked.Increment(ref m_TasksCount);
        }

        public static void AddTaskGL(Task t)
        {
            lock (m_GLTasks)
                m_GLTasks.Enqueue(t);
            Interlocked.Increment(ref m_GLTasksCount);
        }

        public static void AddTaskLUA(Task t)
        {
            lock (m_LUATasks)
                m_LUATasks.Enqueue(t);
            Interlocked.Increment(ref m_LUATasksCount);
        }

        /// <summary>
        /// Waits until the rendering thread has run every queued GL task.
        /// </summary>
        public static void BlockGL()
        {
            // Polls about every millisecond. It must not be called on the thread that runs TickGL,
            // or the count never falls.
            while (m_GLTasksCount > 0)
                Thread.Sleep(1);
        }

        public static string Status
        {
            get
            {
                return "t(" + m_TasksCount + ") GLt(" + m_GLTasksCount + ") LUAt(" + m_LUATasksCount + ") ";
            }
        }

        public static string Status2
        {
            get
            {
                // Shows the methods of the last tasks taken from the general and GL queues. These
                // stay set after the tasks end and are empty before the first one.
                return "tc(" + (m_TaskCurrent == null ? "" : m_TaskCurrent.Method.ToString()) + ") GLtc(" + (m_TaskCurrentGL == null ? "" : m_TaskCurrentGL.Method.ToString()) + ") ";
            }
        }

        static volatile Task m_TaskCurrent;

        static volatile Task m_TaskCurrentGL;

        #endregion
    }
}
