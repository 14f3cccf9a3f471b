/*
 * Living kind of dynamic game object; it only passes its flags to GameDynamic.
 */
namespace SollaLin.Game.Objects
{
    public class GameLiving : GameDynamic
    {
        public GameLiving(ObjectFlags flags) : base(flags)
        {
        }
    }
}
