/*
 * Tests game objects against the shared loaded world. Scripts create static, dynamic and player
 * objects through Lua, TestEnv.RunTasks runs the main thread's queue, and the tests read the
 * objects back as Lua globals. Visibility goes through InView, which renders the world's quad tree
 * into per-model lists for a camera at a given eye. Position setters must snap Z to ground or
 * water by flags, and the player test drives real key presses with xdotool.
 */
using System;
using System.Linq;
using System.Threading;

using OpenTK;

using SollaLin.Game;
using SollaLin.Game.Objects;
using SollaLin.Game.Scenery;
using SollaLin.Graphics.Geometry;
using SollaLin.Graphics.Models;
using SollaLin.Graphics.QuadTree;

using Xunit;

namespace SollaLin.Tests
{
    [Collection("Engine")]
    public class ObjectTests
    {
        readonly World m_World;

        public ObjectTests()
        {
            // Loads the world and makes sure pyramid.md2 exists before any script asks for it.
            m_World = TestEnv.World();
            ModelTests.Pyramid();
        }

        /// <summary>
        /// Each script is prefixed with this so it can build OpenTK Vector3 values.
        /// </summary>
        const string Prelude = @"
            luanet.load_assembly('OpenTK')
            Vector3 = luanet.import_type('OpenTK.Vector3')
            ";

        /// <summary>
        /// Builds a first-person camera with Z up at eye, takes its frustum and asks the world's
        /// quad tree for what lies inside; true if o is in any model's group.
        /// </summary>
        bool InView(GameStatic o, Vector3 eye)
        {
            var cam = new Camera { Mode = CameraMode.FirstPerson, Up = Vector3.UnitZ, Eye = eye };
            cam.UpdateMatrix();
            var f = new Frustum();
            f.FromCamera(cam);
            // Objects are grouped by their Model, so each group is searched.
            var lists = new RenderLists<Model, GameStatic>(s => s.Model);
            m_World.RenderQTree(f, lists);
            foreach (Model m in lists)
                if (lists.GetObjects(m).Contains(o)) return true;
            return false;
        }

        // Objects made and spawned from Lua stand on the ground, sit in the world's tree and
        // move in it when relocated.
        [Fact]
        public void SpawnedObjectsStandOnTheGroundAndMoveInTheTree()
        {
            ScriptTests.Script("objects.lua", Prelude + @"
                rock = static(ObjectFlags.OnGround)
                rock.Model = model('pyramid.md2')
                rock.Scale = 1
                rock.Position = Vector3(100, 200, 0)
                spawn(rock)
                mover = dynamic(ObjectFlags.OnGround)
                mover.Model = model('pyramid.md2')
                mover.Scale = 2
                mover.Position = Vector3(-3000, 200, 0)
                spawn(mover)");
            // Runs the main thread's queue, as the program's loop would, before the lists are
            // checked.
            TestEnv.RunTasks();
            var rock = (GameStatic)ScriptTests.Global("rock");
            var mover = (GameDynamic)ScriptTests.Global("mover");

            Assert.Contains(rock, m_World.ObjectList);
            Assert.Contains(mover, m_World.DynamicList);
            // rock's given Z of 0 was replaced by the ground height at its X and Y.
            Assert.Equal(m_World.GetHeightInterpolated(100, 200), rock.Position.Z);
            Assert.NotEmpty(rock.Branches);
            // With the camera set up as in QuadTreeTests' LookingNorthFrom, which looks along +Y,
            // rock lies 3200 ahead of this eye and 500 below it.
            Assert.True(InView(rock, new Vector3(100, -3000, rock.Position.Z + 500)));
            Assert.True(InView(mover, new Vector3(-3000, -3000, mover.Position.Z + 500)));

            // After the move, relocate updates the tree: the old eye sees nothing, while an eye
            // 3000 south of the new place sees the mover.
            ScriptTests.Code("mover.Position = Vector3(6000, -6000, 0) relocate(mover)");
            TestEnv.RunTasks();
            Assert.False(InView(mover, new Vector3(-3000, -3000, mover.Position.Z + 500)));
            Assert.True(InView(mover, new Vector3(6000, -9000, mover.Position.Z + 500)));
        }

        // A dynamic object with a hooked tick walks at random over the ground and plays its
        // first animation, at its model's size; a script's own tick handler is called instead.
        [Fact]
        public void HookedDynamicWalksAndAnimates()
        {
            ScriptTests.Script("walker.lua", Prelude + @"
                walker = dynamic(ObjectFlags.OnGround)
                walker.Model = model('pyramid.md2')
                walker.Position = Vector3(0, 0, 0)
                spawn(walker)
                hookTick(walker, nil)
                counted = 0
                counter = dynamic(ObjectFlags.None)
                counter.Model = model('pyramid.md2')
                spawn(counter)
                hookTick(counter, function(o, total, tick) counted = counted + 1 end)");
            TestEnv.RunTasks();
            var walker = (GameDynamic)ScriptTests.Global("walker");
            var counter = (GameDynamic)ScriptTests.Global("counter");
            Vector3 start = walker.Position;

            Assert.Equal("stand", walker.Animation.Current.Name);
            // counter's own handler runs instead, counting ticks.
            Assert.True(TestEnv.Wait(() => Convert.ToDouble(ScriptTests.Global("counted")) > 0));
            // counter has no flags and a script handler, so it stays at its default position of
            // zero rather than walking.
            Assert.Equal(Vector3.Zero, counter.Position);
            // No Scale is set, so its box equals the model's.
            Assert.Equal(counter.Model.BoundingBox.Max, ((AABox)counter.Bounding).Max);
            // The walk is random but must cover more than 300 units within Wait's default ten
            // seconds.
            Assert.True(TestEnv.Wait(() => (walker.Position - start).Length > 300));
            Vector3 now = walker.Position;
            // OnGround keeps Z on the interpolated ground while walking, to whole units.
            Assert.Equal(m_World.GetHeightInterpolated(now.X, now.Y), now.Z, 0);
            float frame = walker.Animation.Frame;
            Assert.True(TestEnv.Wait(() => walker.Animation.Frame != frame));
        }

        [Fact]
        public void FlagsSnapToGroundAndWater()
        {
            // Near the world's edge, where the ground is under water.
            var pos = new Vector3(-m_World.Space / 2f + 300, -m_World.Space / 2f + 300, 123);
            float ground = m_World.GetHeightInterpolated(pos.X, pos.Y);
            Assert.True(ground < m_World.WaterLevel);

            // Without flags, Z stays as given.
            Assert.Equal(123f, new GameStatic(ObjectFlags.None) { Position = pos }.Position.Z);
            Assert.Equal(ground, new GameStatic(ObjectFlags.OnGround) { Position = pos }.Position.Z);
            // With both flags the water level wins here, as the ground lies below it.
            Assert.Equal(m_World.WaterLevel, new GameStatic(ObjectFlags.OnGround | ObjectFlags.AboveWater) { Position = pos }.Position.Z);
            var floating = new GameStatic(ObjectFlags.None) { Position = pos };
            // Setting Flags after Position snaps Z too, not only the Position setter.
            floating.Flags = ObjectFlags.AboveWater;
            Assert.Equal(m_World.WaterLevel, floating.Position.Z);
        }

        // The player is not drawn, walks over the ground with W/A/S/D and carries the camera.
        [Fact]
        public void PlayerWalksWithTheCamera()
        {
            ScriptTests.Script("player.lua", "me = player() spawn(me)");
            TestEnv.RunTasks();
            var me = (GamePlayer)ScriptTests.Global("me");
            try
            {
                Assert.Same(me, Mgr.Player);
                // No branches: the player is never put in the quad tree, so it is not drawn.
                Assert.Empty(me.Branches);
                GraphicsTests.SetCamera(CameraMode.FirstPerson, new Vector3(0, 0, 32767.5f), 0);
                Vector3 start = me.Position;

                // Xdo focuses the window before the key goes down; the keyup goes through Run
                // directly while the window still has the focus.
                TestEnv.Xdo("keydown d");
                Thread.Sleep(500);
                TestEnv.Run("xdotool", "keyup d");

                Vector3 now = me.Position;
                // Half a second of walking must cover more than 200 units in X and Y.
                Assert.True((now.Xy - start.Xy).Length > 200, "walked to " + now);
                Assert.Equal(m_World.GetHeightInterpolated(now.X, now.Y), now.Z, 0);
                // The first-person eye rides about three tiles of 256 above the player.
                Assert.InRange(Camera.I.Eye.Z - now.Z, 256 * 2.9f, 256 * 3.1f);

                // Opposite keys held together cancel out: far less than one key's 1536 a second.
                TestEnv.Xdo("keydown --delay 0 a d");
                Thread.Sleep(600);
                TestEnv.Run("xdotool", "keyup --delay 0 a d");
                // 600 ms at 1536 a second would be about 920 units, so under 300 shows the keys
                // cancelled out.
                Assert.True((me.Position - now).Length < 300, "walked to " + me.Position);
            }
            finally
            {
                // Cleared so later tests run with no player.
                Mgr.Player = null;
            }
        }
    }
}
