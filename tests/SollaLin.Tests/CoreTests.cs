/*
 * Tests the core pieces against the engine test environment: command-line parsing, the settings
 * dialog and its file, the log, content lookup across data/ and base/, reading binary records, and
 * the two task queues. The tests share the "Engine" collection, so xUnit runs them one at a time,
 * and each instance calls TestEnv.Engine first. Several tests write files beside the executable or
 * under the working directory, and some of them delete those files again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

using SollaLin.Core;

using Xunit;

namespace SollaLin.Tests
{
    [Collection("Engine")]
    public class CoreTests
    {
        public CoreTests()
        {
            TestEnv.Engine();
        }

        /// <summary>
        /// The settings file is the executable path with ".cfg" appended; the tests delete it so
        /// they start from defaults.
        /// </summary>
        static string CfgFile { get { return Application.ExecutablePath + ".cfg"; } }

        // An unknown option prints the options table and the process ends with code 0.
        [Fact]
        public void UnknownOptionPrintsHelpAndExits()
        {
            string output = TestEnv.Run("mono", "SollaLin.exe --no-such-option");

            Assert.Equal(0, TestEnv.LastExitCode);
            // The help table is checked column by column: each option is padded to 24 characters
            // and its aliases to 16, so "--help" is followed by 18 spaces.
            Assert.Contains("--help".PadRight(24) + "-h, /?".PadRight(16) + "Displays Help information", output);
            Assert.Contains("--skip-settings".PadRight(24) + "-r, /r".PadRight(16) + "Skips the settings dialogue", output);
        }

        [Fact]
        public void ArgumentsMatchAliasesInAnyCase()
        {
            // Upper-case "/R" still matches the "/r" alias of SkipSettings.
            Arguments.ParseArguments(new[] { "/R" });
            Assert.True(Arguments.IsSet(Core.eArgs.SkipSettings));
            Assert.False(Arguments.IsSet(Core.eArgs.Help));

            // Parsing an empty array clears the flag set by the previous call, so each parse
            // replaces the earlier state instead of adding to it.
            Arguments.ParseArguments(new string[0]);
            Assert.False(Arguments.IsSet(Core.eArgs.SkipSettings));
        }

        // OK saves the edited settings, Cancel leaves the file alone.
        [Fact]
        public void SettingsFormSavesOnOKOnly()
        {
            File.Delete(CfgFile);
            // With the file gone and defaults restored, the Cancel check below can only pass if
            // Cancel writes nothing.
            Settings.Reset();
            Settings.Current.G_Width = 800;
            Assert.Equal(DialogResult.Cancel, ShowAndPress(f => f.CancelButton));
            Assert.False(File.Exists(CfgFile));

            Assert.Equal(DialogResult.OK, ShowAndPress(f => f.AcceptButton));
            // Resetting before loading means the 800 can only come from the file that OK wrote,
            // not from memory.
            Settings.Reset();
            Settings.Load();
            Assert.Equal(800, Settings.Current.G_Width);
            File.Delete(CfgFile);
        }

        static DialogResult ShowAndPress(Func<Form, IButtonControl> button)
        {
            using (var form = new SettingsForm())
            {
                // ShowDialog blocks until the form closes, so the button is pressed from Shown;
                // PerformClick sets DialogResult, which ends the modal loop.
                form.Shown += (s, e) => button(form).PerformClick();
                return form.ShowDialog();
            }
        }

        [Fact]
        public void BrokenSettingsFileIsDeletedAndDefaultsUsed()
        {
            // The XML is cut off mid-element, so it cannot be parsed.
            File.WriteAllText(CfgFile, "<Settings><G_Width>wide");

            Settings.Load();

            Assert.False(File.Exists(CfgFile));
            // Defaults after a failed load: width 1024 and debug output on.
            Assert.Equal(1024, Settings.Current.G_Width);
            Assert.True(Settings.Current.M_DebugOutput);
        }

        // Timestamped lines in the log file beside the exe; Lua lines are tagged.
        [Fact]
        public void LogWritesTaggedTimestampedLines()
        {
            Log.Lua("hello {0}", 42);
            Log.Flush();

            string text;
            // The file is opened with FileShare.ReadWrite, so the read succeeds while another
            // handle still has it open for writing.
            using (var s = new FileStream(Application.ExecutablePath + ".log", FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                text = new StreamReader(s).ReadToEnd();
            // Multiline anchors match a whole line such as "[12:34:56.789] [lua] hello 42"; \r?
            // accepts CRLF line ends.
            Assert.Matches(new Regex(@"^\[\d\d:\d\d:\d\d\.\d{3}\] \[lua\] hello 42\r?$", RegexOptions.Multiline), text);
        }

        [Fact]
        public void ModFilesTakePrecedenceAndBothAreListed()
        {
            Directory.CreateDirectory("data/testkind");
            Directory.CreateDirectory("base/testkind");
            File.WriteAllText("data/testkind/a.txt", "data");
            File.WriteAllText("base/testkind/a.txt", "mod");
            File.WriteAllText("data/testkind/c.txt", "data only");
            File.WriteAllText("base/testkind/b.txt", "mod only");

            using (var reader = new StreamReader(ContentMgr.GetFile("testkind", "a.txt")))
                Assert.Equal("mod", reader.ReadToEnd());
            Assert.True(ContentMgr.Exists("testkind", "c.txt"));
            Assert.False(ContentMgr.Exists("testkind", "d.txt"));
            Assert.Null(ContentMgr.GetFile("testkind", "d.txt"));

            var files = ContentMgr.GetFilesSorted("testkind").ToList();
            // The listing must equal its own ordinal-sorted copy.
            Assert.Equal(files.OrderBy(f => f, StringComparer.Ordinal), files);
            Assert.Contains("b.txt", files);
            Assert.Contains("c.txt", files);
            // A kind that only data/ holds.
            Assert.Contains("filters.png", ContentMgr.GetFiles("textures"));
        }

        // Records come whole from a stream that hands out a few bytes a read, and a stream that
        // ends early is an error.
        [Fact]
        public void StructsAreReadWholeFromShortReads()
        {
            var bytes = new byte[12];
            // Writes the ints 1, 2 and 3 into 12 bytes in the machine's byte order.
            for (int i = 0; i < 3; i++) BitConverter.GetBytes(i + 1).CopyTo(bytes, i * 4);
            // Trickle hands out at most 3 bytes a read, so the second int straddles two reads.
            // Asking for 4 records needs 16 bytes where only 12 exist.
            Assert.Equal(new[] { 1, 2, 3 }, Objects.ReadStructs<int>(new Trickle(bytes), 3));
            Assert.Throws<EndOfStreamException>(() => Objects.ReadStructs<int>(new Trickle(bytes), 4));
        }

        /// <summary>
        /// A stream that cannot seek and returns at most three bytes a read.
        /// </summary>
        class Trickle : MemoryStream
        {
            public Trickle(byte[] data) : base(data) { }
            /// <summary>
            /// Not seekable, so a reader cannot take the length or position shortcut and has to
            /// loop over Read.
            /// </summary>
            public override bool CanSeek { get { return false; } }
            public override int Read(byte[] buffer, int offset, int count) { return base.Read(buffer, offset, Math.Min(count, 3)); }
        }

        [Fact]
        public void TasksRunInOrderOneATick()
        {
            TestEnv.RunTasks();
            var ran = new List<int>();
            for (int i = 0; i < 3; i++)
            {
                int n = i;
                TaskMgr.AddTask(() => ran.Add(n));
            }

            // Tick returns true after it has run a task, and it runs only one per call: after the
            // first call, only task 0 has run.
            Assert.True(TaskMgr.Tick());
            Assert.Equal(new[] { 0 }, ran);
            while (TaskMgr.Tick()) ;
            Assert.Equal(new[] { 0, 1, 2 }, ran);
            // With the queue empty, Tick returns false.
            Assert.False(TaskMgr.Tick());
        }

        [Fact]
        public void BlockGLReturnsOnceTheGLQueueHasRun()
        {
            bool ran = false;
            // The 200 ms sleep makes BlockGL wait long enough that returning early would leave ran
            // false.
            TaskMgr.AddTaskGL(() => { Thread.Sleep(200); ran = true; });
            // The window thread, where one runs, or this one drains the queue.
            var drain = new Thread(() => { while (TaskMgr.TickGL()) ; });
            drain.Start();

            TaskMgr.BlockGL();

            Assert.True(ran);
            drain.Join();
        }
    }
}
