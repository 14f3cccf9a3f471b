/*
 * Links shaders into an OpenGL program and sets its uniforms by name. Built from no shaders, the
 * program stays empty: Shaders is null, Handle is 0 and Begin, End, Dispose and uniform setting do
 * nothing. Begin makes the program current and then calls UpdateData; Setup runs after the shaders
 * are attached and before linking, so subclasses can hook into both points. Static helpers convert
 * between version strings and two-digit version numbers.
 */
using System;
using System.Collections.Generic;
using OpenTK.Graphics.OpenGL;
using System.Drawing;
using OpenTK;
using OpenTK.Graphics;
using SollaLin.Core;

#pragma warning disable 1591
namespace SollaLin.Graphics.Shaders
{
    public class ShaderProgram : IDisposable
    {
        private readonly Dictionary<string, int> m_Variables = new Dictionary<string, int>();
        #region Properties

        public int Handle { get; private set; }

        public Shader[] Shaders { get; private set; }

        public bool Empty { get { return Shaders == null; } }

        public object this[String @var]
        {
            // Uniform calls act on the program currently in use, so values reach this program only
            // while it is current, such as between Begin and End.
            set
            {
                if (Shaders == null) return;
                int location;

                // Each name's location is looked up once and cached, including -1 for a name GL
                // does not find; GL ignores uniform calls at -1.
                if (!m_Variables.ContainsKey(@var))
                {
                    location = GL.GetUniformLocation(Handle, @var);
                    Log.Debug("Found Shader Parameter '{0}' at {1}", @var, location);
                    m_Variables.Add(@var, location);
                }
                var i = m_Variables[@var];

                if (value is int)          GL.Uniform1(i, (int)value);
                else if (value is bool)    GL.Uniform1(i, ((bool)value)?1:0);
                else if (value is float)   GL.Uniform1(i, (float)value);
                else if (value is Vector2) GL.Uniform2(i, (Vector2)value);
                else if (value is Vector3) GL.Uniform3(i, (Vector3)value);
                else if (value is Vector4) GL.Uniform4(i, (Vector4)value);
                else if (value is Color)   GL.Uniform4(i, new Color4((Color)value));
                else throw new ArgumentException("Unknown Value Type", "value");
            }
        }
        #endregion

        #region Construction, Disposing

        public ShaderProgram(params Shader[] shaders)
        {
            if (shaders.Length == 0)
                return; // no shader to compile

            Log.Debug("Building Shaderprogram with " + shaders.Length + " shader(s)!");
            Handle = GL.CreateProgram();
            Shaders = shaders;

            foreach (Shader s in shaders) GL.AttachShader(Handle, s.Handle);
            // Called before LinkProgram, so settings that must precede linking take effect.
            Setup();
            GL.LinkProgram(Handle);

            // check error
            int result = 0;
            GL.GetProgram(Handle, GetProgramParameterName.LinkStatus, out result);
            var info = GL.GetProgramInfoLog(Handle);

            // A link status other than 1 (GL true) deletes the program and throws with the GL info
            // log.
            if (result != 1)
            {
                // Only the program is deleted; the Shader objects are left to the caller.
                GL.DeleteProgram(Handle);
                throw new ArgumentException("Shader program with [" + shaders.Length + "] linked with error " + result + ": \r\n" + info);
            }
        }

        public void Dispose()
        {
            // Only the program is deleted; the Shader objects are not disposed here.
            if (Shaders != null)
                GL.DeleteProgram(Handle);
        }

        #endregion
        #region Methods

        #region Build

        public static ShaderProgram Build(String file/*without extension!*/)
        {
            // A missing file gives an empty shader array and so an empty program rather than an
            // exception; link failures still throw.
            return new ShaderProgram(Shader.BuildShaders(file));
        }

        #endregion
        #region Control

        public void Begin()
        {
            if (Shaders == null) return;

            GL.UseProgram(Handle);
            UpdateData();
        }

        public void End()
        {
            if (Shaders == null) return;

            GL.UseProgram(0);
        }
        #endregion
        #region Events

        public virtual void Setup() { }
   
        public virtual void UpdateData() { }

        #endregion
        #region Static Version

        public static int GetVersion(String ver)
        {
            // Reads only the first and third characters: "3.30" gives 3*10 + 3 = 33, so both parts
            // must be single digits.
            return (int.Parse(ver[0].ToString()) * 10) + int.Parse(ver[2].ToString());
        }

        public static String GetVersionString(int ver)
        {
            // Reverses GetVersion, so 33 gives "3.3"; 0 and int.MaxValue map to fixed labels
            // instead.
            if (ver == 0)
                return "Disabled";
            else if (ver == int.MaxValue)
                return "Highest";
            else
                return (ver / 10) + "." + (ver % 10);
        }

        #endregion
        #endregion
    }
}
#pragma warning restore 1591
