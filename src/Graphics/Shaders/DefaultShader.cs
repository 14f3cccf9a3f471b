/*
 * Builds the shader set named Default and sets lightDir to a fixed vector on each UpdateData.
 */
namespace SollaLin.Graphics.Shaders
{
  public class DefaultShader : ShaderProgram
  {
    public DefaultShader() : base(Shader.BuildShaders("Default")) {}

    public override void UpdateData()
    {
      this["lightDir"] = new OpenTK.Vector3(0.5f, 0.5f, 1.0f);
    }
  }
}
