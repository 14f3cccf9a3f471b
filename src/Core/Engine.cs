/*
 * Starts and stops the program's core services and reads command-line flags. Engine.Start creates
 * the shared stopwatch, starts the log, moves the working directory to the executable's folder and
 * loads settings, in that order. Ticks and TimeString read that stopwatch, so they need Start to
 * have run first. Arguments.ParseArguments matches each argument against the aliases that
 * ArgAttribute puts on the eArgs flags. It prints help and exits when help is asked for or an
 * argument is unknown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Reflection;
using SollaLin.Core;

#region Enums

[Flags]
public enum eArgs : ulong
{
    None = 0,

    /// <summary>
    /// The first alias heads the help line. Only the argument is lowercased before matching, so
    /// aliases must be written in lowercase to be found.
    /// </summary>
    [Arg("Prints out this help screen.",
    "help", "usage", "h", "?", "/h")]
    Help = 0x01,
}

#endregion

namespace SollaLin.Core
{
    /// <summary>
    /// Contains all methods to start/stop all other managers.
    /// </summary>
    public static class Engine
    {
        #region Fields

        static Stopwatch Watch;

        #endregion

        #region Properties

        /// <summary>
        /// Elapsed time in units of 1/10000 s. With a Frequency of 10,000,000 and 25,000,000 raw
        /// ticks this gives 25,000, which Utils.Ticks2Secs turns into 2.5 s.
        /// </summary>
        public static long Ticks { get { return Watch.ElapsedTicks * 10000 / Stopwatch.Frequency; } }

        public static string TimeString
        {
            get
            {
                TimeSpan d = Watch.Elapsed;
                // Hours is only the hour component of the span, so whole days are left out of the
                // string.
                return string.Format("{0:D2}:{1:D2}:{2:D2}.{3:D3}", d.Hours, d.Minutes, d.Seconds, d.Milliseconds);
            }
        }


        #endregion

        #region Methods

        public static void Start()
        {
            Watch = new Stopwatch();
            Watch.Start();

            Log.Start();
            string dir = Path.GetDirectoryName(Application.ExecutablePath);
            Log.Message("Changing directory to " + dir);
            // Relative paths opened after this resolve against the executable's folder.
            Environment.CurrentDirectory = dir;

            Settings.Load();
        }

        public static void Stop()
        {
            Log.Stop();

            Watch.Stop();
        }

        #endregion
    }

    #region Arguments

    [AttributeUsage(AttributeTargets.Field)]
    class ArgAttribute : Attribute
    {
        public ArgAttribute(string desc, params String[] aliases)
        {
            this.Description = desc;
            this.Aliases = aliases;
        }

        public string Description { get; private set; }

        public string[] Aliases { get; private set; }
    }

    public static class Arguments
    {
        public static eArgs List { get; private set; }

        /// <summary>
        /// True when any bit of arg is set in List; None always gives false.
        /// </summary>
        public static bool IsSet(eArgs arg) { return (List & arg) > 0; }

        public static void ParseArguments(IEnumerable<String> args)
        {
            List = eArgs.None;
            foreach (String arg in args)
            {
                bool found = false;
                String lower = arg.ToLower();
                foreach (FieldInfo fi in typeof(eArgs).GetFields())
                {
                    foreach (Attribute attr in fi.GetCustomAttributes(typeof(ArgAttribute), true))
                    {
                        foreach (String alias in ((ArgAttribute)attr).Aliases)
                        {
                            if (alias == lower)
                            {
                                found = true;
                                List |= (eArgs)Enum.Parse(typeof(eArgs), fi.Name);
                                break;
                            }
                        }
                        if (found) break;
                    }
                    if (found) break;
                }
                // An argument that matches no alias turns on help, so the program prints usage and
                // exits.
                if (!found) List |= eArgs.Help;
            }
            Log.Message("Arguments: {0}", List);

            if (IsSet(eArgs.Help))
            {
                ShowHelp();
                Environment.Exit(0);
            }
        }

        public static void ShowHelp()
        {
            foreach (FieldInfo fi in typeof(eArgs).GetFields())
            {
                foreach (ArgAttribute attr in fi.GetCustomAttributes(typeof(ArgAttribute), true))
                {
                    // Joins every alias after the first, so Help shows "help" beside "usage, h, ?,
                    // /h". An attribute with no aliases makes this call throw.
                    string aliases = string.Join(", ", attr.Aliases, 1, attr.Aliases.Length - 1);
                    Console.WriteLine(attr.Aliases[0].PadRight(24) + aliases.PadRight(16) + attr.Description);
                }
            }
        }
    }

    #endregion

}
