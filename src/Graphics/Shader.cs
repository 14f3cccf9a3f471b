/*
 * Wraps one compiled OpenGL shader object. The source comes either as a string or from a file
 * under the shaders folder, read through DataMgr. The constructor creates, compiles and checks the
 * shader and logs the driver's info log on success; Dispose deletes the handle.
 */
using System;
using System.IO;
using OpenTK.Graphics;
using SollaLin.Core;

namespace SollaLin.Graphics
{
    public class Shader : IDisposable
    {
        #region Constructors

        /// <summary>
        /// The file name also serves as the shader's name in log and error messages, and the file
        /// is read before the object is built.
        /// </summary>
        public Shader(ShaderType typ, string file) : this(typ, file, GetShaderCode(file)) { }

        public Shader(ShaderType typ, string name, string code)
        {
            Type = typ;
            Handle = GL.CreateShader(typ);                        // create shader
            GL.ShaderSource(Handle, code);                        // set source
            GL.CompileShader(Handle);                             // compile it

            int success;
            string info;
            // CompileStatus reads 1 when compilation succeeded.
            GL.GetShader(Handle, ShaderParameter.CompileStatus, out success);
            info = GL.GetShaderInfoLog(Handle);                   // get info log
            // A failed compile deletes the created handle and throws with the driver's info log.
            if (success != 1)
            {
                GL.DeleteShader(Handle);
                throw new ArgumentException("Shader '" + name + "' invalid: \r\n" + info);
            }
            Log.Debug("Shader '{0}' ({1}) loaded: {2}", name, typ, info);
        }

        #endregion

        #region Properties

        public int Handle { get; private set; }

        public ShaderType Type { get; private set; }

        #endregion

        #region Methods

        #region IDisposable Members

        public void Dispose() { GL.DeleteShader(Handle); }

        #endregion

        public static string GetShaderCode(string file)
        {
            // For file basic.vert this opens shaders\basic.vert on Windows. Disposing the reader
            // also closes the stream.
            using (StreamReader reader = new StreamReader(DataMgr.GetFile("shaders" + Path.DirectorySeparatorChar + file)))
            {
                return reader.ReadToEnd();
            }
        }
        #endregion

    }
}
