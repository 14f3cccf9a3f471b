/*
 * A living game object that starts flagged OnGround and draws nothing; scripts create one through
 * the registered "player" function.
 */
using SollaLin.Graphics.Rendering;
using SollaLin.Graphics.Models;
using SollaLin.Core;
using OpenTK;

using SollaLin.Scripting;

namespace SollaLin.Game.Objects
{
	public class GamePlayer : GameLiving
	{
		public GamePlayer()
			: base( ObjectFlags.OnGround ) {
		}

		public override void Render( Model m ) {
		}

		[Script( "player", "Creates a new player" )]
		static GamePlayer LuaPlayer() {
			return new GamePlayer();
		}
	}
}
