/*
 * Plays a model's vertex animations by blending between stored keyframes. Frame holds a fractional
 * position in the current animation, and Advance moves it. UpdateMesh fetches the model's buffers,
 * fills them by linear interpolation in Calculate, and uploads them back.
 */
using OpenTK;

namespace SollaLin.Graphics.Models
{
	public class AnimationController
	{
		public AnimationController( Model m ) {
			Model = m;
			// The model must have at least one animation.
			Current = m.Animations[0];
		}

		public Model Model { get; private set; }
		public Animation Current { get; set; }
		public float Frame { get; set; }

		public void Calculate( ref Vector3[] vecs, ref Vector3[] norms ) {
			// Frame may still count frames of an animation that was current before.
			Frame start = Current.Frames[(int)Frame % Current.FrameCount];
			Frame end = Current.Frames[(int)( Frame + 1 ) % Current.FrameCount];
			// Example: Frame 3.25 in a four-frame animation blends frame 3 toward frame 0 at 0.25.
			float percent = Frame % 1f;

			//Interpolate the frame buffers
			LERP( start.Vertices, end.Vertices, vecs, percent );
			LERP( start.Normals, end.Normals, norms, percent );
		}

		public void Advance( float time ) {
			Frame = ( Frame + time ) % Current.FrameCount;
		}

		public void UpdateMesh() {
			//Get Buffers
			Vector3[] vecs, norms;
			Model.GetBuffers( out vecs, out norms );

			//Calculate buffers
			Calculate( ref vecs, ref norms );

			//Upload Buffers
			Model.SetBuffers( ref vecs, ref norms );
		}

		private static void LERP( Vector3[] a, Vector3[] b, Vector3[] res, float perc ) {
			for ( int i = 0; i < a.Length; i++ )
				Vector3.Lerp( ref a[i], ref b[i], perc, out res[i] );
		}
	}
}
