/*
 * ClimaGenerator stage; its Generate method receives a World and has an empty body.
 */
namespace SollaLin.Game.Scenery.Generation.Stages
{
        public class ClimaGenerator
        {
                public void Generate(World w)
                {
                }
        }
}
