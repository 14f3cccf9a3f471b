/*
 * Bit flags for object placement; values combine with bitwise OR.
 */
using System;

namespace SollaLin.Game.Objects
{
	[Flags]
	public enum ObjectFlags
	{
		None = 0,

		OnGround = 1,
		AboveWater = 2,
	}
}
