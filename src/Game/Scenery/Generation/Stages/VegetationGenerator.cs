/*
 * Vegetation stage, which Generator runs last, after terrain and clima.
 */
namespace SollaLin.Game.Scenery.Generation.Stages
{
    public class VegetationGenerator
    {
        public void Generate(World w)
        {
            
        }
    }
}
