/*
 * Named sequence of keyframes; FrameCount is fixed from the array's length when constructed.
 */
namespace SollaLin.Graphics.Models
{
	public class Animation
	{
		public string Name { get; private set; }

		public int FrameCount { get; private set; }

		public Frame[] Frames { get; private set; }

		public Animation(string name, Frame[] frames)
		{
			Name = name;
			FrameCount = frames.Length;
			Frames = frames;
		}
	}
}
