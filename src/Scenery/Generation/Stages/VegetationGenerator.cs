/*
 * Generate has an empty body, so calling it leaves the world unchanged.
 */
using SollaLin.Core;
using OpenTK;
using SollaLin.Scenery;
using OpenTK.Graphics;
using SollaLin.Graphics;

namespace SollaLin.Scenery.Generation.Stages
{
    public class VegetationGenerator
    {
        public void Generate(World w)
        {
        }
    }
}
