using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using SollaLin.Core;
using SollaLin.Game;
using SollaLin.Game.Scenery;
using SollaLin.Game.Scenery.Generation;
using SollaLin.Scripting;

using Xunit;

namespace SollaLin.Tests
{
    [Collection("Engine")]
    public class ScriptTests
    {
        public ScriptTests()
        {
            TestEnv.World();
        }

        // Lua is used on the game thread alone, as the program uses it once the game runs.
        internal static void Script(string name, string code)
        {
            TestEnv.Lua(() => { ScriptMgr.LoadScript(name, new MemoryStream(Encoding.UTF8.GetBytes(code))); return 0; });
        }

        internal static void Code(string code)
        {
            TestEnv.Lua(() => { ScriptMgr.RunCode(code); return 0; });
        }

        internal static object Global(string name)
        {
            return TestEnv.Lua(() => ScriptMgr.Interface[name]);
        }

        // A script calls the engine functions; its game hook ticks on the game thread until
        // it is unhooked.
        [Fact]
        public void ScriptsCallEngineFunctionsAndHookTheGame()
        {
            Script("engine.lua", @"
                code('fromCode = 6 * 7')
                pressed = KeyState(Key.F12)
                ticks = 0
                hook = HookGame(function(total, tick) ticks = ticks + 1 end)");

            Assert.Equal(42.0, Convert.ToDouble(Global("fromCode")));
            Assert.Equal(false, Global("pressed"));
            Assert.True(TestEnv.Wait(() => Convert.ToDouble(Global("ticks")) > 3));

            Code("UnhookGame(hook)");
            Thread.Sleep(100);
            double ticks = Convert.ToDouble(Global("ticks"));
            Thread.Sleep(200);
            Assert.Equal(ticks, Convert.ToDouble(Global("ticks")));
        }

        // Lua's message holds braces, which must not be read as a format string.
        [Fact]
        public void FailingScriptIsLoggedAndOthersStillRun()
        {
            TestEnv.ClosingErrorBoxes(() => Script("broken.lua", "t = { 1, 2"));
            Script("after.lua", "after = true");

            Assert.Equal(true, Global("after"));
        }

        // The island's first tick already finds _SPACE set, as scripts place objects from there.
        // A load leaves room for a tick or none, so it is watched over several loads.
        [Fact]
        public void GameHookSeesSpaceOnItsFirstTick()
        {
            World world = new Generator { Size = 2 }.Generate(77);
            Action<World> load = w => { TaskMgr.AddTask(() => Mgr.Load(w)); TestEnv.RunTasks(); };
            bool unset = false, looked = false;
            Mgr.TickDelegate hook = (total, tick) =>
            {
                if (Mgr.World != world || looked) return;
                unset |= ScriptMgr.Interface["_SPACE"] == null;
                looked = true;
            };
            Mgr.HookGame(hook);
            try
            {
                for (int i = 0; i < 8 && !unset; i++)
                {
                    looked = false;
                    TestEnv.Lua(() => ScriptMgr.Interface["_SPACE"] = null);
                    load(world);
                    Assert.True(TestEnv.Wait(() => looked));
                    load(TestEnv.World());
                }
                Assert.False(unset);
            }
            finally
            {
                Mgr.UnhookGame(hook);
            }
        }

        [Fact]
        public void CommandsAreListedAndDescribed()
        {
            var commands = ScriptMgr.GetCommands().ToList();
            foreach (string name in new[] { "code", "KeyState", "HookKeys", "UnhookKeys", "HookGame", "UnhookGame", "spawn", "relocate", "static", "dynamic", "player", "hookTick", "model" })
                Assert.Contains(name, commands);
            Assert.Equal("code(string code) - Run Code", ScriptMgr.GetDescription("code"));
            Assert.Equal("Unknown command: nope", ScriptMgr.GetDescription("nope"));
        }

        // Key events reach the Lua handlers on the game thread: all shared handlers, or only
        // the exclusive one while it is hooked; characters follow the German layout.
        [Fact]
        public void KeysReachSharedOrExclusiveHandlers()
        {
            Script("keys.lua", @"
                typed = ''
                only = ''
                shared = HookKeys(function(k, c, pressed) if pressed then typed = typed .. c end end, false)");
            try
            {
                TestEnv.Xdo("key a");
                Assert.True(TestEnv.Wait(() => (string)Global("typed") == "a"));
                TestEnv.Xdo("keydown Shift_L");
                Thread.Sleep(200);
                TestEnv.Run("xdotool", "key 3");
                Thread.Sleep(200);
                TestEnv.Run("xdotool", "keyup Shift_L");
                Assert.True(TestEnv.Wait(() => ((string)Global("typed")).EndsWith("§")), (string)Global("typed"));

                Code("exclusive = HookKeys(function(k, c, pressed) if pressed then only = only .. c end end, true)");
                string before = (string)Global("typed");
                TestEnv.Xdo("key b");
                Assert.True(TestEnv.Wait(() => (string)Global("only") == "b"));
                Assert.Equal(before, (string)Global("typed"));

                Code("UnhookKeys(exclusive)");
                TestEnv.Xdo("key c");
                Assert.True(TestEnv.Wait(() => ((string)Global("typed")).EndsWith("c")));
                Assert.Equal("b", (string)Global("only"));
            }
            finally
            {
                Code("UnhookKeys(shared)");
                InputMgr.KeyChangedExclusive = null;
            }
        }

        // OpenTK hands every key event the same arguments object: each key is read as it comes.
        [Fact]
        public void KeysInOneBurstArriveInOrder()
        {
            Script("burst.lua", @"
                burst = ''
                burstHook = HookKeys(function(k, c, pressed) if pressed then burst = burst .. c end end, false)");
            try
            {
                TestEnv.Xdo("key --delay 0 a b c");
                Assert.True(TestEnv.Wait(() => ((string)Global("burst")).Length == 3), (string)Global("burst"));
                Assert.Equal("abc", Global("burst"));
            }
            finally
            {
                Code("UnhookKeys(burstHook)");
            }
        }
    }
}
