/*
 * Writes timestamped, tagged log lines to the console and, between Start and Stop, also to a file
 * next to the executable. Each public method sets a console colour, adds its tag and hands the
 * message to LogInternal. LogInternal formats the arguments and prefixes Engine.TimeString. Error
 * also shows the message in a dialog.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace SollaLin.Core
{
    public static class Log
    {
        static StreamWriter m_LogFile;

        public static void Start()
        {
            Console.ForegroundColor = ConsoleColor.White;
            string file = Application.ExecutablePath + ".log";
            // Passing false overwrites the log from any earlier run instead of appending to it.
            m_LogFile = new StreamWriter(file, false);
            LogInternal("Opening Logfile " + file);
        }

        public static void Stop()
        {
            LogInternal("Closing Logfile");
            // Stop must only be called after Start, because m_LogFile is used here without a null
            // check.
            m_LogFile.Flush();
            m_LogFile.Close();
            m_LogFile = null;
        }

        static void LogInternal(string msg, params object[] args)
        {
            // String.Format runs even when no arguments are passed, so any literal braces in a
            // message must be doubled.
            msg = "[" + Engine.TimeString + "] " + String.Format(msg, args);
            Console.WriteLine(msg);
            // Before Start or after Stop the file is null, so messages go to the console only.
            if (m_LogFile != null)
                m_LogFile.WriteLine(msg); 
        }

        public static void Message(string msg, params object[] args)
        {
            Console.ForegroundColor = ConsoleColor.White;
            LogInternal("[msg] " + msg, args);
        }

        public static void Debug(string msg, params object[] args)
        {
            Console.ForegroundColor = ConsoleColor.Gray;
            LogInternal("[debug] " + msg, args);
        }

        public static void Warning(string msg, params object[] args)
        {
            Console.ForegroundColor = ConsoleColor.Yellow;
            LogInternal("[warn] " + msg, args);
        }

        public static void Lua(string msg, params object[] args)
        {
            Console.ForegroundColor = ConsoleColor.Cyan;
            LogInternal("[lua] " + msg, args);
        }

        public static void Flush()
        {
            if (m_LogFile != null)
                m_LogFile.Flush();
        }

        public static void Error(string msg, params object[] args)
        {
            Console.ForegroundColor = ConsoleColor.White;
            LogInternal("[error] " + msg, args);

            // The dialog shows the formatted text without tag or timestamp, and it blocks the
            // calling thread until it is dismissed.
            MessageBox.Show(String.Format(msg, args), "80% - Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
    }
}
