/*
 * Bit flags describing screen state, such as being underwater.
 */
using System;

namespace SollaLin.Graphics
{
	[Flags]
	public enum eScreenFlags
	{
		None = 0,
		Underwater = 1 << 0,
	}
}
