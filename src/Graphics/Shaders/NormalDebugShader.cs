/*
 * Builds the "NormalDebug" program. Setup configures its geometry stage to take triangles and emit
 * line strips of at most six vertices. UpdateData sets the nLength uniform to 128.
 */
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;

namespace SollaLin.Graphics.Shaders
{
    public class NormalDebugShader : ShaderProgram
    {
        public NormalDebugShader()
            : base(Shader.BuildShaders("NormalDebug"))
        { }

        public override void Setup()
        {
            GL.Arb.ProgramParameter(Handle, ArbGeometryShader4.GeometryInputTypeArb, (int)BeginMode.Triangles);
            GL.Arb.ProgramParameter(Handle, ArbGeometryShader4.GeometryOutputTypeArb, (int)BeginMode.LineStrip);
            GL.Arb.ProgramParameter(Handle, ArbGeometryShader4.GeometryVerticesOutArb, 6);
        }

        public override void UpdateData()
        {
            this["nLength"] = 128f;
        }
    }
}
