/*
 * Checks MD2 model loading and animation on the shared engine. Pyramid writes a generated
 * three-frame pyramid file once and loads it through ModelMgr. The loading test then checks
 * caching, animation grouping and bounds. The header test feeds byte-corrupted copies straight to
 * MD2Loader on the GL thread, and the animation test steps an AnimationController over the
 * two-frame stand animation and then the one-frame run animation.
 */
using System;
using System.Linq;

using OpenTK;

using SollaLin.Graphics.Models;
using SollaLin.Graphics.Models.Loaders;

using Xunit;

namespace SollaLin.Tests
{
    [Collection("Engine")]
    public class ModelTests
    {
        public ModelTests()
        {
            // Every test here needs the window and the game thread, which TestEnv starts only once
            // for the whole run.
            TestEnv.Game();
        }

        /// <summary>
        /// Loads the pyramid with frames stand01, stand02 and run01 through ModelMgr, as model() does.
        /// </summary>
        internal static Model Pyramid()
        {
            // The file is written only when absent, so later calls load the existing file.
            if (!System.IO.File.Exists(System.IO.Path.Combine(TestEnv.Dir, "base/models/pyramid.md2")))
                Md2.Save("pyramid.md2", Md2.Build("stand01", "stand02", "run01"));
            return ModelMgr.Load("pyramid.md2");
        }

        // Loaded off the GL thread through the GL queue, cached by name, frames grouped into
        // animations, the bounding box over all frames.
        [Fact]
        public void MD2LoadsFromAnotherThreadIntoAnimations()
        {
            Model m = Pyramid();

            Assert.NotNull(m);
            Assert.Same(m, ModelMgr.Load("pyramid.md2"));
            Assert.Equal(new[] { "stand", "run" }, m.Animations.Select(a => a.Name));
            // stand01 and stand02 make one animation of two frames, and run01 makes another of one
            // frame.
            Assert.Equal(new[] { 2, 1 }, m.Animations.Select(a => a.FrameCount));
            Assert.Equal(new Vector3(-510, -510, 0), m.BoundingBox.Min);
            Assert.Equal(new Vector3(510, 510, 1220), m.BoundingBox.Max);
            Assert.Equal(new Vector3(2, 2, 1120), m.Animations[0].Frames[1].Vertices[4]);
        }

        [Fact]
        public void MD2HeaderAndIndicesAreChecked()
        {
            byte[] magic = Md2.Build("a01");
            magic[0] = 0;
            byte[] version = Md2.Build("a01");
            version[4] = 7;
            byte[] triangle = Md2.Build("a01");
            // Each copy has one byte changed from a valid build, so each load fails on a single
            // check, and the message names that check.
            triangle[Md2.OFFSET_TRIS] = 5;
            byte[] normal = Md2.Build("a01");
            normal[Md2.OFFSET_FRAMES + 40 + 3] = 200;

            TestEnv.GL(() =>
            {
                Assert.Contains("Magic", LoadError("magic.md2", magic));
                Assert.Contains("Version", LoadError("version.md2", version));
                Assert.Contains("Triangle index", LoadError("triangle.md2", triangle));
                Assert.Contains("Normal index", LoadError("normal.md2", normal));
                // A file that was never written gives ArgumentNullException, not the
                // ArgumentException of a bad file.
                Assert.Throws<ArgumentNullException>(() => new MD2Loader().Load("missing.md2"));
            });
        }

        static string LoadError(string name, byte[] md2)
        {
            Md2.Save(name, md2);
            // Writes the bytes under the name and returns the message of the ArgumentException the
            // loader throws for them.
            return Assert.Throws<ArgumentException>(() => new MD2Loader().Load(name)).Message;
        }

        [Fact]
        public void AnimationInterpolatesAndWrapsAround()
        {
            var anim = new AnimationController(Pyramid());
            var verts = new Vector3[5];
            var norms = new Vector3[5];

            anim.Frame = 0.25f;
            anim.Calculate(ref verts, ref norms);
            // Frame 1's vertex 4 has Z 1120 (see the loading test), so 1045 a quarter of the way
            // means frame 0's Z is 1020: 1020 + 0.25 * 100 = 1045.
            Assert.Equal(1045f, verts[4].Z, 2);

            anim.Advance(1.25f);
            Assert.Equal(1.5f, anim.Frame, 3);
            anim.Calculate(ref verts, ref norms);
            // 1.5 lies halfway from frame 1 back to frame 0, as the two-frame animation wraps:
            // (1120 + 1020) / 2 = 1070.
            Assert.Equal(1070f, verts[4].Z, 2);

            anim.Advance(1f);
            // 1.5 + 1 = 2.5, which wraps by the frame count 2 to 0.5.
            Assert.Equal(0.5f, anim.Frame, 3);

            // Switched at frame 1.5 to the one frame "run", lifted by 200.
            anim.Advance(1f);
            anim.Current = anim.Model.Animations[1];
            anim.Calculate(ref verts, ref norms);
            // With one frame there is nothing to blend, so the result is run01's own Z of 1220,
            // whatever the fraction.
            Assert.Equal(1220f, verts[4].Z, 2);
        }
    }
}
