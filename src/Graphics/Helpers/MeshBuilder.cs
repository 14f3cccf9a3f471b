/*
 * Collects vertex attributes and an index list for one primitive type, then bakes them into a VBO
 * or a compiled DisplayList. The attribute lists run in parallel: an index i selects Vertices[i]
 * and also TexCoords[i], Colors[i] and Normals[i] for each of those lists that is not empty. Any
 * attribute list in use must therefore cover every indexed vertex. The Auto helpers append the
 * next index along with each vertex, for the common case where the n-th index points at the n-th
 * vertex.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using SollaLin.Graphics.Rendering;
using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace SollaLin.Graphics.Helpers
{
    public class MeshBuilder : IDisposable
    {
        public List<ushort> Indices { get; private set; }
        public List<Vector3> Vertices { get; private set; }
        public List<Vector3> Normals { get; private set; }
        public List<Vector2> TexCoords { get; private set; }
        public List<Color> Colors { get; private set; }
        public BeginMode VertexType { get; private set; }
        public bool Dynamic { get; set; }

        public MeshBuilder(BeginMode vertexType)
        {
            VertexType = vertexType;
            Indices = new List<ushort>();
            Vertices = new List<Vector3>();
            Normals = new List<Vector3>();
            TexCoords = new List<Vector2>();
            Colors = new List<Color>();
        }

        public void Dispose()
        {
            Indices.Clear();
            Vertices.Clear();
            Normals.Clear();
            TexCoords.Clear();
        }

        public VBO ToVBO()
        {
            // An attribute list left empty is passed as null instead of an empty array.
            return new VBO(
                VertexType,
                Indices.ToArray(),
                Vertices.ToArray(),
                TexCoords.Count > 0 ? TexCoords.ToArray() : null,
                Colors.Count > 0 ? Colors.ToArray() : null,
                Normals.Count > 0 ? Normals.ToArray() : null, Dynamic);
        }

        public DisplayList ToDisplayList()
        {
            DisplayList dlist = new DisplayList();
            dlist.BeginBuffering();
            GL.Begin(VertexType);
            // Replays the mesh in immediate mode while the list compiles. For each index the
            // texcoord, color and normal are set before GL.Vertex3, because a vertex takes the
            // current attribute values.
            foreach (int i in Indices)
            {
                if (TexCoords.Count > 0)
                    GL.TexCoord2(TexCoords[i]);
                if (Colors.Count > 0)
                    GL.Color4(Colors[i]);
                if (Normals.Count > 0)
                    GL.Normal3(Normals[i]);
                GL.Vertex3(Vertices[i]);
            }
            GL.End();
            dlist.EndBuffering();
            return dlist;
        }

        public void AddV(float x, float y, float z)
        {
            Vertices.Add(new Vector3(x, y, z));
        }

        public void AddT(float u, float v)
        {
            TexCoords.Add(new Vector2(u, v));
        }

        public void SetT(int index, float u, float v)
        {
            // Pads with zero coordinates up to index, so a texcoord can be set out of order; for
            // example, SetT(3, …) on an empty list adds four entries and overwrites the last.
            while (index >= TexCoords.Count)
                TexCoords.Add(Vector2.Zero);
            TexCoords[index] = new Vector2(u, v);
        }

        public void AddN(float x, float y, float z)
        {
            Normals.Add(new Vector3(x, y, z));
        }

        public void AddC(Color c)
        {
            Colors.Add(c);
        }

        public void AddI(ushort i)
        {
            Indices.Add(i);
        }

        public void AutoVC(float x, float y, float z, Color c)
        {
            AutoIndex();
            AddV(x, y, z);
            AddC(c);
        }

        public void AutoV(float x, float y, float z)
        {
            AutoIndex();
            AddV(x, y, z);
        }

        public void AutoIndex()
        {
            // The new index is one past the last index, not the vertex count: after AddI(5) it
            // adds 6, and on an empty list it adds 0. Past 65535 the ushort cast wraps to 0.
            Indices.Add((ushort) (Indices.Count > 0 ? Indices[Indices.Count - 1] + 1 : 0));
        }
    }
}
