using System.Collections.Generic;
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

        /// <summary>
        /// Counters mirror the queue sizes for Status and are changed without locking.
        /// </summary>
        static volatile int m_GLTasksCount = 0;

        static volatile int m_TasksCount = 0;

        static readonly Queue<Task> m_GLTasks = new Queue<Task>(50);

        static readonly Queue<Task> m_Tasks = new Queue<Task>(50);

        #endregion

        #region Methods

        /// <summary>
        /// Runs at most one queued task per call and returns whether one ran, so the caller can
        /// loop until false.
        /// </summary>
        public static bool Tick()
        {
            if (m_Tasks.Count > 0)
            {
                m_TaskCurrent = m_Tasks.Dequeue();
                m_TaskCurrent();
                --m_TasksCount;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same as Tick for the queue meant for the rendering thread.
        /// </summary>
        public static bool TickGL()
        {
            if (m_GLTasks.Count > 0)
            {
                m_TaskCurrentGL = m_GLTasks.Dequeue();
                m_TaskCurrentGL();
                --m_GLTasksCount;
                return true;
            }
            return false;
        }

        public static void AddTask(Task t)
        {
            m_Tasks.Enqueue(t);
            ++m_TasksCount;
        }

        public static void AddTaskGL(Task t)
        {
            m_GLTasks.Enqueue(t);
            ++m_GLTasksCount;
        }

        public static string Status
        {
            get
            {
                return "t(" + m_TasksCount + ") GLt(" + m_GLTasksCount + ") ";
            }
        }

        public static string Status2
        {
            get
            {
                return "tc(" + (m_TaskCurrent == null ? "" : m_TaskCurrent.Method.ToString()) + ") GLtc(" + (m_TaskCurrentGL == null ? "" : m_TaskCurrentGL.Method.ToString()) + ") ";
            }
        }

        /// <summary>
        /// Holds the last task run, kept after it finishes, for Status2.
        /// </summary>
        static volatile Task m_TaskCurrent;

        static volatile Task m_TaskCurrentGL;

        #endregion
    }
}
