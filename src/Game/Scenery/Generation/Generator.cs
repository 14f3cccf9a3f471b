/*
 * Configures and runs world generation. Generate makes a new World of Size and passes it through
 * the terrain, clima and vegetation stages in that order, skipping any stage whose flag is false.
 * It then names the world. Only the terrain stage receives the seed. The three stage objects are
 * created once in the constructor and reused by every Generate call.
 */
using System.ComponentModel;
using SollaLin.Core;
using SollaLin.Game.Scenery.Generation.Stages;

namespace SollaLin.Game.Scenery.Generation
{
    public class Generator
    {
        /// <summary>
        /// Description and Category are System.ComponentModel attributes, used by property editors
        /// to label and group these settings.
        /// </summary>
        [Description("Size in Submeshes"), Category("General")]
        public int Size { get; set; }

        [Category("General"), Description("Name of the World")]
        public string Name { get; set; }

        [Description("Generate Terrain?"), Category("Generators")]
        public bool GenerateTerrain { get; set; }

        [Category("Generators"), Description("Generate Clima?")]
        public bool GenerateClima { get; set; }

        [Category("Generators"), Description("Generate Vegetation")]
        public bool GenerateVegetation { get; set; }

        public TerrainGenerator TerrainGenerator { get; private set; }

        public ClimaGenerator ClimaGenerator { get; private set; }

        public VegetationGenerator VegetationGenerator { get; private set; }

        public Generator()
        {
            // Defaults produce a size-6 world with every stage enabled and an empty name, so
            // Generate picks the name.
            Size = 6;
            Name = "";
            GenerateTerrain = true;
            GenerateClima = true;
            GenerateVegetation = true;
            TerrainGenerator = new TerrainGenerator();
            ClimaGenerator = new ClimaGenerator();
            VegetationGenerator = new VegetationGenerator();
        }

        public World Generate(int seed)
        {
            Log.Message("Generating world with seed " + seed);
            var world = new World(Size);
            Log.Message("World size: " + world.Tiles);
            if (GenerateTerrain)
                TerrainGenerator.Generate(world, seed);
            if (GenerateClima)
                ClimaGenerator.Generate(world);
            if (GenerateVegetation)
                VegetationGenerator.Generate(world);
            // The name is set after all stages run; a null or empty Name falls back to
            // GenerateName.
            world.Name = string.IsNullOrEmpty(Name) ? GenerateName() : Name;
            return world;
        }

        public World Generate()
        {
            // The seed is Engine.Ticks cast to int.
            return Generate((int) Engine.Ticks);
        }

        private string GenerateName()
        {
            return "todo: namegen";
        }

        /// <summary>
        /// Generation runs at once on the calling thread; only the Mgr.Load call is queued through
        /// TaskMgr.
        /// </summary>
        public static void TaskGenerateWorld()
        {
            var w = new Generator().Generate();
            TaskMgr.AddTask(() => Mgr.Load(w));
        }
    }
}
