namespace SollaLin.Graphics.Shaders
{
	/// <summary>
	/// Builds its program from the "ComplexWater" shader sources; its samplers read the water
	/// FBO's textures: the reflection on unit 0, the refraction on unit 1.
	/// </summary>
	public class ComplexWaterShader : ShaderProgram
	{
		public ComplexWaterShader() : base(Shader.BuildShaders("ComplexWater"))
		{
		}

		public override void UpdateData()
		{
			this["reflection"] = 0;
			this["refraction"] = 1;
		}
	}
}
