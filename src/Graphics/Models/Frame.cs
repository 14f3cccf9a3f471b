/*
 * One keyframe of a model: its vertex positions and normals, kept as the arrays passed in.
 */
using OpenTK;

namespace SollaLin.Graphics.Models
{
	public class Frame
	{
		public Vector3[] Vertices { get; private set; }

		public Vector3[] Normals { get; private set; }

		public Frame(Vector3[] verts, Vector3[] norms)
		{
			Vertices = verts;
			Normals = norms;
		}
	}
}
