/*
 * Collects vertex attributes and indices for one primitive mode, then turns them into a VBO or a
 * compiled display list. Callers fill the lists directly or through the Add and Auto helpers.
 * Every attribute list is looked up by the same vertex index, so any non-empty attribute list must
 * hold an entry for the highest index used. ToDisplayList replays the indices in immediate mode
 * inside a DisplayList's compile bracket, so it needs a current GL context.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using OpenTK;				// Required for Vector(2|3)
using OpenTK.Graphics;		// All visual manipulation/display lists, VBO's, shaders

namespace SollaLin.Graphics
{
        public class MeshBuilder : IDisposable
        {
                public List<ushort> Indices {get; private set;}
                public List<Vector3> Vertices {get; private set;}
                public List<Vector3> Normals {get; private set;}
                public List<Vector2> TexCoords {get; private set;}
                public List<Color> Colors {get; private set;}
                /// <summary>
                /// Primitive mode passed both to the VBO and to GL.Begin in ToDisplayList.
                /// </summary>
                public BeginMode VertexType {get; private set;}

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
                        // Empty optional attribute lists are passed as null rather than as
                        // zero-length arrays; indices and vertices are always passed as arrays.
                        return new VBO(VertexType, Indices.ToArray(), Vertices.ToArray(),
                        TexCoords.Count > 0 ? TexCoords.ToArray() : null,
                        Colors.Count > 0 ? Colors.ToArray() : null,
                        Normals.Count > 0 ? Normals.ToArray() : null);
                }

                public DisplayList ToDisplayList()
                {
                        DisplayList dlist = new DisplayList();
                        dlist.BeginBuffering();

                        GL.Begin(VertexType);

                        // Each index is looked up in every non-empty attribute list. Attributes
                        // are set before Vertex3 because GL attaches the current texture
                        // coordinate, colour and normal to the vertex call.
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

                /// <summary>
                /// Adds an index, a vertex and a colour together, so the three lists stay aligned
                /// when only AutoVC is used.
                /// </summary>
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

                /// <summary>
                /// Appends one more than the last index, or 0 for the first; e.g. indices [0,1,2]
                /// gain 3. It continues from the last value even after AddI, and the ushort cast
                /// turns 65536 into 0.
                /// </summary>
                public void AutoIndex()
                {
                        Indices.Add((ushort)(Indices.Count > 0 ? Indices[Indices.Count - 1] + 1 : 0));
                }
        }
}
