/*
 * Builds the bytes of an MD2 file in memory and can save them among the test models under
 * TestEnv.Dir. The layout follows the MD2 header, and all offsets are fixed because the model
 * never changes.
 */
using System;
using System.IO;
using System.Text;

namespace SollaLin.Tests
{
    /// <summary>
    /// Writes a small MD2 model: a pyramid of 5 vertices and 6 triangles, one frame per name,
    /// frame i lifted by i * 100 units; each vertex byte is scaled by 4 and moved by -510 in X and Y.
    /// </summary>
    static class Md2
    {
        public const int OFFSET_TRIS = 88;
        public const int OFFSET_FRAMES = 160;

        public static byte[] Build(params string[] frames)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            // Header of 17 ints (68 bytes): version 8, 64 by 64 skin, 60-byte frames, no skins or
            // GL commands, and 5 vertices, 5 texture coordinates and 6 triangles. The offsets
            // follow from it: 68 + 5 × 4 = 88 for triangles, and 88 + 6 × 12 = 160 for frames.
            int[] header = { 0x32504449, 8, 64, 64, 60, 0, 5, 5, 6, 0, frames.Length, 68, 68, OFFSET_TRIS, OFFSET_FRAMES, 0, OFFSET_FRAMES + 60 * frames.Length };
            foreach (int i in header) w.Write(i);
            short[] st = { 0, 0, 64, 0, 64, 64, 0, 64, 32, 32 };
            foreach (short s in st) w.Write(s);
            ushort[] tris = { 0, 1, 4, 1, 2, 4, 2, 3, 4, 3, 0, 4, 0, 3, 2, 0, 2, 1 };
            for (int t = 0; t < 6; t++)
            {
                for (int k = 0; k < 3; k++) w.Write(tris[t * 3 + k]);
                // The vertex indices are written again as texture-coordinate indices, one
                // coordinate per vertex.
                for (int k = 0; k < 3; k++) w.Write(tris[t * 3 + k]);
            }
            byte[,] verts = { { 0, 0, 0 }, { 255, 0, 0 }, { 255, 255, 0 }, { 0, 255, 0 }, { 128, 128, 255 } };
            for (int f = 0; f < frames.Length; f++)
            {
                // 60 bytes per frame: scale, translate, a 16-byte name and 5 four-byte vertices. X
                // 255 maps to 255 × 4 − 510 = 510, and the apex rises to 1020 + f × 100.
                foreach (float v in new float[] { 4, 4, 4, -510, -510, f * 100 }) w.Write(v);
                var name = new byte[16];
                // The name is zero-padded; one longer than 16 bytes makes CopyTo throw.
                Encoding.ASCII.GetBytes(frames[f]).CopyTo(name, 0);
                w.Write(name);
                for (int v = 0; v < 5; v++)
                {
                    w.Write(verts[v, 0]);
                    w.Write(verts[v, 1]);
                    w.Write(verts[v, 2]);
                    // The fourth byte of each vertex is its normal index.
                    w.Write((byte)5);
                }
            }
            return ms.ToArray();
        }

        public static void Save(string name, byte[] data)
        {
            File.WriteAllBytes(Path.Combine(TestEnv.Dir, "base/models", name), data);
        }
    }
}
