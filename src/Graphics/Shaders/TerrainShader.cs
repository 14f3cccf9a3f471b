/*
 * Builds the "Terrain" program and sets a fixed light direction, a light intensity of 0.75 and
 * texFilter 2 on every UpdateData.
 */
using System.Drawing;
using OpenTK;
using OpenTK.Graphics;

namespace SollaLin.Graphics.Shaders
{
    public class TerrainShader : ShaderProgram
    {
        public TerrainShader()
            : base(Shader.BuildShaders("Terrain"))
        { }

        public override void UpdateData()
        {
            this["lightDir"] = new OpenTK.Vector3(0.5f, 0.5f, 1.0f);
            this["lightIntensity"] = 0.75f;
            this["texFilter"] = 2;
        }
    }
}
