/*
 * A renderable mesh combining a vertex buffer object, a texture, animations and a bounding box.
 * Rendering goes Begin, then Render any number of times, then End. Animation code reads the
 * CPU-side vertex and normal arrays with GetBuffers and pushes them to the VBO with SetBuffers.
 */
using OpenTK;

using SollaLin.Graphics.Rendering;
using SollaLin.Graphics.Geometry;

namespace SollaLin.Graphics.Models
{
	public class Model : IRenderable
	{
		private readonly Vector3[] m_Vertices;
		private readonly Vector3[] m_Normals;

		private readonly VBO m_VBO;
		private readonly Texture m_Texture;

		public Model( VBO vbo, Animation[] anims, Texture tex, AABox aabb ) {
			m_VBO = vbo;
			Animations = anims;
			// A null texture becomes Texture.Null, whose Begin and End do nothing.
			m_Texture = tex ?? Texture.Null;
			m_Vertices = vbo.CreateCompatible();
			m_Normals = vbo.CreateCompatible();
			BoundingBox = aabb;
		}

		public Animation[] Animations { get; private set; }
		public AABox BoundingBox { get; private set; }

		public void GetBuffers( out Vector3[] verts, out Vector3[] norms ) {
			// Hands out the model's own arrays, so the caller's writes change the model's buffers.
			verts = m_Vertices;
			norms = m_Normals;
		}
		public void SetBuffers( ref Vector3[] verts, ref Vector3[] norms ) {
			m_VBO.UploadNormalBuffer( norms );
			m_VBO.UploadVertexBuffer( verts );
		}

		public void Dispose() {
			m_VBO.Dispose();
		}


		public void Begin() {
			//Apply the texture and begin the ibo
			m_Texture.Begin();
			m_VBO.Begin();
		}
		/// <summary>
		/// Render the model. Begin() must be called before this method.
		/// </summary>
		public void Render() {
			m_VBO.Render();
		}
		/// <summary>
		/// Uses full rendering cycle. Slow!
		/// </summary>
		public void RenderImmediate() {
			Begin();
			Render();
			End();
		}
		public void End() {
			m_VBO.End();
			m_Texture.End();
		}
	}
}
