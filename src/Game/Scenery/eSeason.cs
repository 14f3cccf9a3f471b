/*
 * The four seasons, numbered 0 through 3 in yearly order.
 */
using System;

namespace SollaLin.Game.Scenery
{
	[Serializable]
	public enum eSeason
	{
		Spring = 0,
		Summer = 1,
		Fall = 2,
		Winter = 3,
	}
}
