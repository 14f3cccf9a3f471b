/*
 * Shader program built from the "SimpleWater" shaders, whose UpdateData sets nothing.
 */
namespace SollaLin.Graphics.Shaders
{
	public class SimpleWaterShader : ShaderProgram
	{
		public SimpleWaterShader() : base(Shader.BuildShaders("SimpleWater"))
		{
		}

		public override void UpdateData()
		{
		}
	}
}
