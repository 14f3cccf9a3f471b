/*
 * Tests the generic quad tree directly with plain Thing objects. At makes boxes on the ground,
 * LookingNorthFrom builds a frustum from a first-person camera, and Visible collects every name
 * the tree returns for a frustum. The root square spans -32768 to 32768 on both axes. Insert
 * reports the branches an object went into, Remove takes the object out, and RetrieveObjects must
 * list an object once even when it sits in several branches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using OpenTK;

using SollaLin.Graphics.Geometry;
using SollaLin.Graphics.QuadTree;

using Xunit;

namespace SollaLin.Tests
{
    [Collection("Engine")]
    public class QuadTreeTests
    {
        /// <summary>
        /// Equality is by reference, so two Things with the same name and box stay apart.
        /// </summary>
        class Thing : IEquatable<Thing>, IBoundable
        {
            public string Name;
            public IBounding Bounding { get; set; }
            public bool Equals(Thing other) { return other == this; }
        }

        static Thing At(string name, float x, float y, float size = 100)
        {
            // The box stands on Z 0 and is as tall as it is wide.
            return new Thing { Name = name, Bounding = new AABox(x, y, 0, x + size, y + size, size) };
        }

        /// <summary>
        /// A camera at height 50 at (x, y), looking along +Y.
        /// </summary>
        static Frustum LookingNorthFrom(float x, float y)
        {
            var cam = new Camera { Mode = CameraMode.FirstPerson, Up = Vector3.UnitZ, Eye = new Vector3(x, y, 50) };
            cam.UpdateMatrix();
            var f = new Frustum();
            f.FromCamera(cam);
            return f;
        }

        static List<string> Visible(QTreeBranch<Thing> tree, Frustum f)
        {
            // One key for every object, so the result is the flat list of returned names, with any
            // duplicates kept.
            var lists = new RenderLists<string, Thing>(t => "all");
            tree.RetrieveObjects(f, lists);
            var res = new List<string>();
            foreach (string key in lists)
                res.AddRange(lists.GetObjects(key).Select(t => t.Name));
            return res;
        }

        [Fact]
        public void ObjectsAreFoundInTheFrustumOnceEach()
        {
            TestEnv.Game();
            // Starting at -32768 with side 65536, the root covers the whole space centred on zero.
            var tree = new QTreeBranch<Thing>(-32768, -32768, 65536);
            var ahead = At("ahead", -50, 2000);
            var border = At("border", -500, 8000, 1000);
            var behind = At("behind", -50, -2000);
            var branches = new List<QTreeBranch<Thing>>();
            tree.Insert(ahead, branches);
            Assert.NotEmpty(branches);
            Assert.All(branches, b => Assert.True(b.Area.Intersects((Rect)ahead.Bounding)));
            branches.Clear();
            tree.Insert(border, branches);
            // border spans X -500 to 500, across the root's middle at X 0, so it lands in more
            // than one branch.
            Assert.True(branches.Count > 1);
            tree.Insert(behind, new List<QTreeBranch<Thing>>());

            // border sits in several branches yet is named once; behind, 2000 south of the eye, is
            // left out.
            Assert.Equal(new[] { "ahead", "border" }, Visible(tree, LookingNorthFrom(0, 0)).OrderBy(n => n));
        }

        // A box also needs Z to overlap another box; a plain rectangle spans every Z and can be
        // tested against a frustum.
        [Fact]
        public void BoundsOverlapOnEveryAxisTheyHave()
        {
            TestEnv.Game();
            var box = new AABox(0, 0, 0, 100, 100, 100);
            Assert.True(box.Intersects((IBounding)new AABox(50, 50, 50, 150, 150, 150)));
            // X and Y overlap, but Z 0 to 100 and Z 200 to 300 do not touch.
            Assert.False(box.Intersects((IBounding)new AABox(50, 50, 200, 150, 150, 300)));
            // A Rect has no Z, so only X and Y count.
            Assert.True(box.Intersects((IBounding)new Rect(50, 50, 150, 150)));

            Frustum f = LookingNorthFrom(0, 0);
            Assert.True(new Rect(-50, 2000, 50, 2100).Intersects(f));
            // Both call directions are tested: rect.Intersects(frustum) and
            // frustum.Intersects(rect).
            Assert.False(f.Intersects(new Rect(-50, -2100, 50, -2000)));
        }

        [Fact]
        public void ObjectsMoveAndLeaveTheTree()
        {
            TestEnv.Game();
            var tree = new QTreeBranch<Thing>(-32768, -32768, 65536);
            var thing = At("thing", -50, 2000);
            tree.Insert(thing, new List<QTreeBranch<Thing>>());
            Frustum north = LookingNorthFrom(0, 0);
            Frustum far = LookingNorthFrom(20000, -30000);

            tree.Remove(thing);
            // Moved to X 19950..20050 and Y -18000..-17900, which is 12000 north of the far eye at
            // (20000, -30000).
            thing.Bounding = ((AABox)thing.Bounding).Translate(new Vector3(20000, -20000, 0));
            tree.Insert(thing, new List<QTreeBranch<Thing>>());
            Assert.Empty(Visible(tree, north));
            Assert.Equal(new[] { "thing" }, Visible(tree, far));

            tree.Remove(thing);
            Assert.Empty(Visible(tree, far));

            // A Thing without a Bounding goes into no branch, and removing it must not throw.
            var none = new Thing { Name = "none" };
            var list = new List<QTreeBranch<Thing>>();
            tree.Insert(none, list);
            Assert.Empty(list);
            tree.Remove(none);
        }
    }
}
