/*
 * Compiles one OpenGL shader object from source and deletes it again if compilation fails.
 * BuildShaders picks the highest-numbered variant of a shader file that exists, splits it into
 * sections at lines starting with "### shader", compiles each section as its own shader and
 * returns those that compiled.
 */
using System;
using System.Collections.Generic;
using OpenTK.Graphics.OpenGL;
using System.IO;
using SollaLin.Core;
using System.Text;

#pragma warning disable 1591
namespace SollaLin.Graphics.Shaders
{
    public class Shader :IDisposable
    {
        #region Properties

        public int Handle { get; private set; }

        public ShaderType Type { get; private set; }

        #endregion

        #region Construction, Disposal

        public Shader(ShaderType typ, String name, String code)
        {
            Type = typ;
            Handle = GL.CreateShader(typ);
            GL.ShaderSource(Handle, code);
            GL.CompileShader(Handle);

            // query error
            int result;
            // A status of 1 (GL true) means success; otherwise the handle is deleted and the info
            // log is thrown.
            GL.GetShader(Handle, ShaderParameter.CompileStatus, out result);
            string info = GL.GetShaderInfoLog(Handle);

            // check error
            if (result != 1)
            {
                GL.DeleteShader(Handle);
                throw new ArgumentException("Shader '" + name + "' invalid: \r\n" + info);
            }

            Log.Debug("Shader '{0}' ({1}) loaded: {2}", name, typ, info);
        }

        public void Dispose()
        {
            GL.DeleteShader(Handle);
        }
        
        #endregion
        #region Methods

        public static Shader[] BuildShaders(String file/*without extension!*/)
        {
            String finalfile = null;
            // With GLSLVersion 33 this tries name_v33.glsl down to name_v1.glsl and then
            // name.glsl; the first file that exists wins.
            for (int j = GraphicsMgr.GLSLVersion; j >= 0; j--)
            {
                var tryfile = String.Format("{0}_v{1}.glsl", file, j);
                if (j == 0)
                    tryfile = file + ".glsl";

                if (ContentMgr.Exists("shaders", tryfile))
                {
                    finalfile = tryfile;
                    break;
                }
            }

            Log.Message("Loading shader '{0}' -> {1}", file, finalfile ?? "(null)");

            // No matching file yields an empty array.
            if (finalfile == null) return new Shader[0];

            List<Shader> shaders = new List<Shader>();

            String content;
            using (var reader = new StreamReader(ContentMgr.GetFile("shaders", finalfile)))
                content = reader.ReadToEnd();

            ShaderType type = ShaderType.VertexShader; // default
            StringBuilder code = new StringBuilder();

            // The appended marker flushes the last section. Splitting on both \n and \r with empty
            // entries removed drops blank lines.
            foreach (var line in (content + "\n### SHADER end").Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (line.StartsWith("###"))
                {
                    // Only "###" lines whose rest begins with "shader " change sections; other
                    // "###" lines are dropped.
                    var dline = line.Substring(3).Trim().ToLower();

                    if (dline.StartsWith("shader "))
                    {
                        // Each marker flushes the code gathered before it, so code before the
                        // first marker compiles as a vertex shader; sections of 5 characters or
                        // fewer are skipped.
                        if (code.Length > 5)
                        {
                            try
                            {
                                shaders.Add(new Shader(type, finalfile, code.ToString()));
                            }
                            catch (Exception e)
                            {
                                // A failed section is logged and left out, so the array may hold
                                // fewer shaders than the file has sections.
                                Log.Error("Shader error: " + e, new string[0]);
                            }
                        }

                        code = new StringBuilder();
                        // A marker naming no known type keeps the previous section's type.
                        if (dline.Contains("vertex"))
                            type = ShaderType.VertexShader;
                        else if (dline.Contains("fragment"))
                            type = ShaderType.FragmentShader;
                        else if (dline.Contains("geometry"))
                            type = ShaderType.GeometryShader;
                    }
                }
                else
                    code.AppendLine(line);
            }

            return shaders.ToArray();
        }
        #endregion
    }
}
#pragma warning restore 1591
