/*
 * Loads an MD2 model file from the "models" content area and turns it into a Model with a mesh,
 * its animations, an optional texture and a bounding box. Load copies the file into memory, then
 * reads the header with Objects.ReadStruct and checks the magic key and version 8. It reads the
 * skin, texture coordinate and triangle tables at the header's offsets and builds an indexed
 * triangle mesh from them. It then decodes every frame into positions and normals, grouping
 * consecutive frames whose names share a prefix into Animation objects. The first frame of the
 * first animation is uploaded as the mesh's starting pose. The private structs mirror the binary
 * records and are filled field by field in declaration order by the marshaler.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;

using OpenTK;
using OpenTK.Graphics.OpenGL;

using SollaLin.Core;
using SollaLin.Graphics.Geometry;
using SollaLin.Graphics.Rendering;
using SollaLin.Graphics.Helpers;

namespace SollaLin.Graphics.Models.Loaders {
    /// <summary>
    /// importer class for MD2 models
    /// </summary>
    public class MD2Loader : IModelLoader {
        #region members

        /// <summary>
        /// Lookup table of normal vectors, one x, y, z row per entry. Each vertex's normalIndex
        /// byte selects a row, and frame decoding rejects any index at or past GetLength(0) before
        /// it reads the row.
        /// </summary>
        private readonly static float[,] NORMALS = {
                                              { -0.525731f, 0.000000f, 0.850651f },
                                              { -0.442863f, 0.238856f, 0.864188f },
                                              { -0.295242f, 0.000000f, 0.955423f },
                                              { -0.309017f, 0.500000f, 0.809017f },
                                              { -0.162460f, 0.262866f, 0.951056f },
                                              { 0.000000f, 0.000000f, 1.000000f },
                                              { 0.000000f, 0.850651f, 0.525731f },
                                              { -0.147621f, 0.716567f, 0.681718f },
                                              { 0.147621f, 0.716567f, 0.681718f },
                                              { 0.000000f, 0.525731f, 0.850651f },
                                              { 0.309017f, 0.500000f, 0.809017f },
                                              { 0.525731f, 0.000000f, 0.850651f },
                                              { 0.295242f, 0.000000f, 0.955423f },
                                              { 0.442863f, 0.238856f, 0.864188f },
                                              { 0.162460f, 0.262866f, 0.951056f },
                                              { -0.681718f, 0.147621f, 0.716567f },
                                              { -0.809017f, 0.309017f, 0.500000f },
                                              { -0.587785f, 0.425325f, 0.688191f },
                                              { -0.850651f, 0.525731f, 0.000000f },
                                              { -0.864188f, 0.442863f, 0.238856f },
                                              { -0.716567f, 0.681718f, 0.147621f },
                                              { -0.688191f, 0.587785f, 0.425325f },
                                              { -0.500000f, 0.809017f, 0.309017f },
                                              { -0.238856f, 0.864188f, 0.442863f },
                                              { -0.425325f, 0.688191f, 0.587785f },
                                              { -0.716567f, 0.681718f, -0.147621f },
                                              { -0.500000f, 0.809017f, -0.309017f },
                                              { -0.525731f, 0.850651f, 0.000000f },
                                              { 0.000000f, 0.850651f, -0.525731f },
                                              { -0.238856f, 0.864188f, -0.442863f },
                                              { 0.000000f, 0.955423f, -0.295242f },
                                              { -0.262866f, 0.951056f, -0.162460f },
                                              { 0.000000f, 1.000000f, 0.000000f },
                                              { 0.000000f, 0.955423f, 0.295242f },
                                              { -0.262866f, 0.951056f, 0.162460f },
                                              { 0.238856f, 0.864188f, 0.442863f },
                                              { 0.262866f, 0.951056f, 0.162460f },
                                              { 0.500000f, 0.809017f, 0.309017f },
                                              { 0.238856f, 0.864188f, -0.442863f },
                                              { 0.262866f, 0.951056f, -0.162460f },
                                              { 0.500000f, 0.809017f, -0.309017f },
                                              { 0.850651f, 0.525731f, 0.000000f },
                                              { 0.716567f, 0.681718f, 0.147621f },
                                              { 0.716567f, 0.681718f, -0.147621f },
                                              { 0.525731f, 0.850651f, 0.000000f },
                                              { 0.425325f, 0.688191f, 0.587785f },
                                              { 0.864188f, 0.442863f, 0.238856f },
                                              { 0.688191f, 0.587785f, 0.425325f },
                                              { 0.809017f, 0.309017f, 0.500000f },
                                              { 0.681718f, 0.147621f, 0.716567f },
                                              { 0.587785f, 0.425325f, 0.688191f },
                                              { 0.955423f, 0.295242f, 0.000000f },
                                              { 1.000000f, 0.000000f, 0.000000f },
                                              { 0.951056f, 0.162460f, 0.262866f },
                                              { 0.850651f, -0.525731f, 0.000000f },
                                              { 0.955423f, -0.295242f, 0.000000f },
                                              { 0.864188f, -0.442863f, 0.238856f },
                                              { 0.951056f, -0.162460f, 0.262866f },
                                              { 0.809017f, -0.309017f, 0.500000f },
                                              { 0.681718f, -0.147621f, 0.716567f },
                                              { 0.850651f, 0.000000f, 0.525731f },
                                              { 0.864188f, 0.442863f, -0.238856f },
                                              { 0.809017f, 0.309017f, -0.500000f },
                                              { 0.951056f, 0.162460f, -0.262866f },
                                              { 0.525731f, 0.000000f, -0.850651f },
                                              { 0.681718f, 0.147621f, -0.716567f },
                                              { 0.681718f, -0.147621f, -0.716567f },
                                              { 0.850651f, 0.000000f, -0.525731f },
                                              { 0.809017f, -0.309017f, -0.500000f },
                                              { 0.864188f, -0.442863f, -0.238856f },
                                              { 0.951056f, -0.162460f, -0.262866f },
                                              { 0.147621f, 0.716567f, -0.681718f },
                                              { 0.309017f, 0.500000f, -0.809017f },
                                              { 0.425325f, 0.688191f, -0.587785f },
                                              { 0.442863f, 0.238856f, -0.864188f },
                                              { 0.587785f, 0.425325f, -0.688191f },
                                              { 0.688191f, 0.587785f, -0.425325f },
                                              { -0.147621f, 0.716567f, -0.681718f },
                                              { -0.309017f, 0.500000f, -0.809017f },
                                              { 0.000000f, 0.525731f, -0.850651f },
                                              { -0.525731f, 0.000000f, -0.850651f },
                                              { -0.442863f, 0.238856f, -0.864188f },
                                              { -0.295242f, 0.000000f, -0.955423f },
                                              { -0.162460f, 0.262866f, -0.951056f },
                                              { 0.000000f, 0.000000f, -1.000000f },
                                              { 0.295242f, 0.000000f, -0.955423f },
                                              { 0.162460f, 0.262866f, -0.951056f },
                                              { -0.442863f, -0.238856f, -0.864188f },
                                              { -0.309017f, -0.500000f, -0.809017f },
                                              { -0.162460f, -0.262866f, -0.951056f },
                                              { 0.000000f, -0.850651f, -0.525731f },
                                              { -0.147621f, -0.716567f, -0.681718f },
                                              { 0.147621f, -0.716567f, -0.681718f },
                                              { 0.000000f, -0.525731f, -0.850651f },
                                              { 0.309017f, -0.500000f, -0.809017f },
                                              { 0.442863f, -0.238856f, -0.864188f },
                                              { 0.162460f, -0.262866f, -0.951056f },
                                              { 0.238856f, -0.864188f, -0.442863f },
                                              { 0.500000f, -0.809017f, -0.309017f },
                                              { 0.425325f, -0.688191f, -0.587785f },
                                              { 0.716567f, -0.681718f, -0.147621f },
                                              { 0.688191f, -0.587785f, -0.425325f },
                                              { 0.587785f, -0.425325f, -0.688191f },
                                              { 0.000000f, -0.955423f, -0.295242f },
                                              { 0.000000f, -1.000000f, 0.000000f },
                                              { 0.262866f, -0.951056f, -0.162460f },
                                              { 0.000000f, -0.850651f, 0.525731f },
                                              { 0.000000f, -0.955423f, 0.295242f },
                                              { 0.238856f, -0.864188f, 0.442863f },
                                              { 0.262866f, -0.951056f, 0.162460f },
                                              { 0.500000f, -0.809017f, 0.309017f },
                                              { 0.716567f, -0.681718f, 0.147621f },
                                              { 0.525731f, -0.850651f, 0.000000f },
                                              { -0.238856f, -0.864188f, -0.442863f },
                                              { -0.500000f, -0.809017f, -0.309017f },
                                              { -0.262866f, -0.951056f, -0.162460f },
                                              { -0.850651f, -0.525731f, 0.000000f },
                                              { -0.716567f, -0.681718f, -0.147621f },
                                              { -0.716567f, -0.681718f, 0.147621f },
                                              { -0.525731f, -0.850651f, 0.000000f },
                                              { -0.500000f, -0.809017f, 0.309017f },
                                              { -0.238856f, -0.864188f, 0.442863f },
                                              { -0.262866f, -0.951056f, 0.162460f },
                                              { -0.864188f, -0.442863f, 0.238856f },
                                              { -0.809017f, -0.309017f, 0.500000f },
                                              { -0.688191f, -0.587785f, 0.425325f },
                                              { -0.681718f, -0.147621f, 0.716567f },
                                              { -0.442863f, -0.238856f, 0.864188f },
                                              { -0.587785f, -0.425325f, 0.688191f },
                                              { -0.309017f, -0.500000f, 0.809017f },
                                              { -0.147621f, -0.716567f, 0.681718f },
                                              { -0.425325f, -0.688191f, 0.587785f },
                                              { -0.162460f, -0.262866f, 0.951056f },
                                              { 0.442863f, -0.238856f, 0.864188f },
                                              { 0.162460f, -0.262866f, 0.951056f },
                                              { 0.309017f, -0.500000f, 0.809017f },
                                              { 0.147621f, -0.716567f, 0.681718f },
                                              { 0.000000f, -0.525731f, 0.850651f },
                                              { 0.425325f, -0.688191f, 0.587785f },
                                              { 0.587785f, -0.425325f, 0.688191f },
                                              { 0.688191f, -0.587785f, 0.425325f },
                                              { -0.955423f, 0.295242f, 0.000000f },
                                              { -0.951056f, 0.162460f, 0.262866f },
                                              { -1.000000f, 0.000000f, 0.000000f },
                                              { -0.850651f, 0.000000f, 0.525731f },
                                              { -0.955423f, -0.295242f, 0.000000f },
                                              { -0.951056f, -0.162460f, 0.262866f },
                                              { -0.864188f, 0.442863f, -0.238856f },
                                              { -0.951056f, 0.162460f, -0.262866f },
                                              { -0.809017f, 0.309017f, -0.500000f },
                                              { -0.864188f, -0.442863f, -0.238856f },
                                              { -0.951056f, -0.162460f, -0.262866f },
                                              { -0.809017f, -0.309017f, -0.500000f },
                                              { -0.681718f, 0.147621f, -0.716567f },
                                              { -0.681718f, -0.147621f, -0.716567f },
                                              { -0.850651f, 0.000000f, -0.525731f },
                                              { -0.688191f, 0.587785f, -0.425325f },
                                              { -0.587785f, 0.425325f, -0.688191f },
                                              { -0.425325f, 0.688191f, -0.587785f },
                                              { -0.425325f, -0.688191f, -0.587785f },
                                              { -0.587785f, -0.425325f, -0.688191f },
                                              { -0.688191f, -0.587785f, -0.425325f }
                                          };

        /// <summary>
        /// magic header key
        /// </summary>
        private const int MAGIC_KEY = 0x32504449;
        #endregion

        #region properties
        /// <summary>
        /// gets the supported formats
        /// </summary>
        public string[] SupportedFormats { get { return new string[] { ".md2" }; } }
        #endregion

        #region methods
        /// <summary>
        /// Loads the model.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <returns>Model instance</returns>
        /// <exception cref="System.ArgumentNullException">stream not found; filename</exception>
        public Model Load(string filename) {
            // try to get the file;
            Stream s = ContentMgr.GetFile("models", filename);
            // ContentMgr.GetFile returns null when nothing is found, and that is reported here
            // with the requested name as the message.
            if (s == null) throw new ArgumentNullException("filename", filename);
            // The file is copied into memory and closed at once, so no handle stays open whether
            // Load returns or throws.
            using (Stream file = s) {
                // The using block's variable still holds the original file, so s can be rebound to
                // the in-memory copy. A MemoryStream is seekable, so every later ReadStructs call
                // checks its bounds and throws EndOfStreamException before reading past the end.
                s = new MemoryStream();
                file.CopyTo(s);
                // CopyTo leaves the copy positioned at its end. Rewinding is needed because the
                // header is read from the current position, and the offsets used later count from
                // the start of the file.
                s.Position = 0;
            }

            // read header
            md2_header h = Objects.ReadStruct<md2_header>(s);

            // check for magic key
            if (h.ident != MAGIC_KEY) throw new ArgumentException("Magic Key mismatch!");

            // check version
            if (h.version != 8) throw new ArgumentException("Unknown Version: " + h.version);

            // load skin, texcoords and triangles
            md2_skin[] skins = Objects.ReadStructs<md2_skin>(s, h.offset_skins, h.num_skins);
            // Each table is read at an absolute offset with its count from the header. A negative
            // count throws ArgumentOutOfRangeException, and a table that runs past the end throws
            // EndOfStreamException.
            md2_texCoord[] texCoords = Objects.ReadStructs<md2_texCoord>(s, h.offset_st, h.num_st);
            // Triangles are validated below against num_vertices and the length of this texCoords
            // array, not against each other.
            md2_triangle[] triangles = Objects.ReadStructs<md2_triangle>(s, h.offset_tris, h.num_tris);

            // Assigned inside the using block so the VBO outlives the MeshBuilder, which is
            // disposed right after ToVBO.
            VBO mesh;

            // create the mesh based on the first frame
            using (MeshBuilder mb = new MeshBuilder(BeginMode.Triangles)) {
                // The mesh is marked dynamic because its vertex and normal buffers are written
                // again after building, here with the first frame.
                mb.Dynamic = true;

                // Each triangle adds three indices, three vertices and three normals. An empty
                // triangle table builds a mesh with none of them.
                foreach (md2_triangle t in triangles) {
                    // indices have to reference existing vertices and texcoords
                    for (int k = 0; k < 3; k++) {
                        // The indices are unsigned 16-bit values, so only the upper bound needs
                        // checking. For example, with num_vertices = 50, a vertex index of 50
                        // throws, while 49 passes.
                        if (t.vertex[k] >= h.num_vertices || t.st[k] >= texCoords.Length)
                            throw new ArgumentException("Triangle index out of range!");
                    }

                    // add indicies
                    mb.AddI(t.vertex[2]);
                    // Indices are added in the order 2, 1, 0, which reverses each triangle's
                    // winding relative to the file.
                    mb.AddI(t.vertex[1]);
                    mb.AddI(t.vertex[0]);

                    // add vertices and normals
                    mb.AddV(0, 0, 0);
                    // These are zero placeholders. The real positions and normals come later from
                    // UploadVertexBuffer and UploadNormalBuffer.
                    mb.AddV(0, 0, 0);
                    mb.AddV(0, 0, 0);

                    mb.AddN(0, 0, 0);
                    mb.AddN(0, 0, 0);
                    mb.AddN(0, 0, 0);

                    // texcoords, set by vertex index
                    md2_texCoord st1 = texCoords[t.st[0]];
                    // Corner k pairs t.vertex[k] with t.st[k], so texture coordinates are set per
                    // referenced vertex and do not follow the reversed index order.
                    md2_texCoord st2 = texCoords[t.st[1]];
                    md2_texCoord st3 = texCoords[t.st[2]];
                    // Integer texel coordinates are divided by the skin size in float arithmetic.
                    // For example, s = 128 with skinwidth = 256 gives 0.5. A skin size of zero
                    // yields infinity or NaN rather than an exception.
                    mb.SetT(t.vertex[0], (float)st1.s / (float)h.skinwidth, (float)st1.t / (float)h.skinheight);
                    mb.SetT(t.vertex[1], (float)st2.s / (float)h.skinwidth, (float)st2.t / (float)h.skinheight);
                    mb.SetT(t.vertex[2], (float)st3.s / (float)h.skinwidth, (float)st3.t / (float)h.skinheight);
                }

                // convert object to drawable mesh
                mesh = mb.ToVBO();
            }

            // look for a skin
            Texture tex = null;
            // Lookup order: the first skin's stored name, then that name with its extension
            // replaced by .png, then the model's own base name with .png. For example, model
            // "knight.md2" with skin "knight.pcx" tries knight.pcx, then knight.png. The ??
            // operator moves on only when GetFile returns null.
            Stream texStream = null;
            if (skins.Length > 0) texStream = 
                ContentMgr.GetFile("models", skins[0].name) ?? 
                ContentMgr.GetFile("models", Path.GetFileNameWithoutExtension(skins[0].name) + ".png");

            // no skin? let's take the model's name
            if (texStream == null) texStream = ContentMgr.GetFile("models", Path.GetFileNameWithoutExtension(filename) + ".png");

            // any stream found? load texture
            // Texture disposes the bitmap; the stream is closed after it.
            if (texStream != null) using (texStream) tex = new Texture((Bitmap)Bitmap.FromStream(texStream), TextureWrapMode.Repeat);

            // let's try to create the animation frames now
            Vector3 boxMin = Vector3.One * float.MaxValue;
            // float.MinValue is the most negative float, not the smallest positive one, so the
            // first decoded vertex sets every component of both corners. The box spans all
            // vertices of all frames, not just the first.
            Vector3 boxMax = Vector3.One * float.MinValue;

            // Collects one Animation per run of consecutive frames that share a name prefix, in
            // file order.
            List<Animation> anims = new List<Animation>();
            // Starting group key. On the first frame curFrames is still empty, so switching away
            // from this key adds no empty animation.
            string currentAnimation = "-1";
            // Reused for every group. ToArray copies the frames out before Clear empties the list.
            List<Frame> curFrames = new List<Frame>();

            // move to frame offset
            s.Position = h.offset_frames;
            // Frames are read back to back from offset_frames, each one a frame header followed by
            // num_vertices vertex records. A frame name shorter than two characters makes the
            // Substring below throw ArgumentOutOfRangeException.
            for (int i = 0; i < h.num_frames; i++) {
                // read header
                md2_frame f = Objects.ReadStruct<md2_frame>(s);

                // names end with a two digit frame number, like walk01, walk02, walk03 ...
                string thisAnimation = f.name.Substring(0, f.name.Length - 2);

                // check for new animation
                if (currentAnimation != thisAnimation) {
                    // A change of prefix closes the previous group. For example, stand01, stand02,
                    // run01 yields "stand" with two frames and then "run" with one. A prefix that
                    // returns later, such as stand03 after run01, starts a separate Animation with
                    // the same name.
                    if (curFrames.Count > 0) {
                        anims.Add(new Animation(currentAnimation, curFrames.ToArray()));
                        curFrames.Clear();
                    }

                    // update animation
                    currentAnimation = thisAnimation;
                }

                // read vertices and normals
                md2_vertex[] verts = Objects.ReadStructs<md2_vertex>(s, h.num_vertices);
                // Both arrays have num_vertices entries, so every frame holds the same number of
                // positions and normals as the header declares.
                Vector3[] meshVertices = new Vector3[verts.Length];
                Vector3[] meshNormals = new Vector3[verts.Length];

                // prepare vertices and normals
                for (int j = 0; j < verts.Length; j++) {
                    // mv.v is the marshaled three-byte array, so each coordinate is a value from 0
                    // to 255 before scaling.
                    md2_vertex mv = verts[j];
                    // Each byte coordinate is scaled and offset by its frame's values. For
                    // example, scale.X = 0.5, translate.X = -10 and byte 40 give 0.5 * 40 - 10 =
                    // 10.
                    Vector3 v = new Vector3(
                        f.scale.X * mv.v[0] + f.translate.X,
                        f.scale.Y * mv.v[1] + f.translate.Y,
                        f.scale.Z * mv.v[2] + f.translate.Z);

                    // Widen the running minimum corner on each axis independently.
                    if (v.X < boxMin.X) boxMin.X = v.X;
                    if (v.Y < boxMin.Y) boxMin.Y = v.Y;
                    if (v.Z < boxMin.Z) boxMin.Z = v.Z;

                    // Widen the running maximum corner on each axis independently.
                    if (v.X > boxMax.X) boxMax.X = v.X;
                    if (v.Y > boxMax.Y) boxMax.Y = v.Y;
                    if (v.Z > boxMax.Z) boxMax.Z = v.Z;

                    // normal index has to reference the normal table
                    if (mv.normalIndex >= NORMALS.GetLength(0)) throw new ArgumentException("Normal index out of range: " + mv.normalIndex);

                    // store vertices
                    meshVertices[j] = v;
                    // Each normal is copied out of the shared table rather than decoded, so
                    // vertices with the same index get equal vectors.
                    meshNormals[j] = new Vector3(
                        NORMALS[mv.normalIndex, 0],
                        NORMALS[mv.normalIndex, 1],
                        NORMALS[mv.normalIndex, 2]
                        );
                }

                // add frame
                curFrames.Add(new Frame(meshVertices, meshNormals));
            }

            // add rest animation data
            if (curFrames.Count > 0) anims.Add(new Animation(currentAnimation, curFrames.ToArray()));

            // error when there are no animations found
            if (anims.Count < 1) throw new ArgumentException("No Animation found!");

            // get first animation and check frame count
            Animation ani = anims[0];
            // Frames[0] is read next, so an animation without frames must not get that far.
            if (ani.FrameCount < 1) throw new ArgumentException("No frame within animation found");

            // upload first frame of the first animation
            Frame frame = ani.Frames[0];
            // Puts the first frame of the first animation into the placeholder buffers built
            // above, giving the model its initial pose.
            mesh.UploadNormalBuffer(frame.Normals);
            mesh.UploadVertexBuffer(frame.Vertices);

            // tex stays null when none of the three image lookups found a stream. The animations
            // are passed in the order their frame groups appear in the file.
            return new Model(mesh, anims.ToArray(), tex, new AABox(boxMin, boxMax));
        }

        #region md2 structs
        /// <summary>
        /// Describes frame data
        /// </summary>
        private struct md2_frame {
            /// <summary>
            /// OpenTK's Vector3 marshals as three consecutive floats, so scale and translate take
            /// 12 bytes each.
            /// </summary>
            public Vector3 scale;
            public Vector3 translate;
            /// <summary>
            /// Sixteen ANSI characters, so 16 bytes, making the frame header 40 bytes. The
            /// marshaler ends the string at the first null byte.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)] public readonly string name;
        };

        /// <summary>
        /// glCmd struct
        /// </summary>
        private struct md2_glcmd {
            /// <summary>
            /// Three 4-byte fields in order, 12 bytes per record when marshaled.
            /// </summary>
            public float s;
            public float t;
            public int index;
        };

        /// <summary>
        /// md2 header struct
        /// </summary>
        private struct md2_header {
            /// <summary>
            /// Seventeen 4-byte integers, 68 bytes, read in this order and in the machine's byte
            /// order. The order must match the file layout exactly.
            /// </summary>
            public int ident;
            /// <summary>
            /// Load accepts only version 8.
            /// </summary>
            public int version;
            /// <summary>
            /// skinwidth and skinheight are the divisors that turn texel coordinates into the 0 to
            /// 1 range.
            /// </summary>
            public int skinwidth;
            public int skinheight;
            public int framesize;
            public int num_skins;
            /// <summary>
            /// Serves as the upper bound for triangle vertex indices and as the per-frame vertex
            /// count.
            /// </summary>
            public int num_vertices;
            public int num_st;
            public int num_tris;
            public int num_glcmds;
            public int num_frames;
            /// <summary>
            /// Offsets count from the start of the file, because the in-memory copy begins at
            /// position 0.
            /// </summary>
            public int offset_skins;
            public int offset_st;
            public int offset_tris;
            /// <summary>
            /// Frame decoding starts here and reads num_frames frames in sequence.
            /// </summary>
            public int offset_frames;
            public int offset_glcmds;
            public int offset_end;
        };

        /// <summary>
        /// skin struct
        /// </summary>
        private struct md2_skin {
            /// <summary>
            /// A fixed 64-byte name field. The text ends at the first null byte, and this name is
            /// passed straight to ContentMgr.GetFile.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string name;
        };

        /// <summary>
        /// texture coordinates struct
        /// </summary>
        private struct md2_texCoord {
            /// <summary>
            /// Signed 16-bit texel coordinates, 4 bytes per record. Negative values give negative
            /// texture coordinates after division.
            /// </summary>
            public Int16 s;
            public Int16 t;
        };

        /// <summary>
        /// triangle struct
        /// </summary>
        private struct md2_triangle {
            /// <summary>
            /// The marshaler allocates two three-element arrays per triangle, filled from 12 bytes:
            /// three vertex indices, then three texture coordinate indices.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public UInt16[] vertex;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public UInt16[] st;
        };

        /// <summary>
        /// vector struct
        /// </summary>
        private struct md2_vector {
            /// <summary>
            /// Three floats, 12 bytes when marshaled.
            /// </summary>
            public float x;
            public float y;
            public float z;
        };

        /// <summary>
        /// vertex struct
        /// </summary>
        private struct md2_vertex {
            /// <summary>
            /// Three byte coordinates followed by the normal index, 4 bytes per vertex record.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public byte[] v;
            /// <summary>
            /// A row index into NORMALS. It is checked against the table's length before use.
            /// </summary>
            public byte normalIndex;
        };
        #endregion
        #endregion
    }
}
