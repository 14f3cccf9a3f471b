/*
 * Builds a World from options that carry Description and Category attributes. Generate creates a
 * world sized in submeshes and then runs the terrain, clima and vegetation stages in that order,
 * each only when enabled. Only terrain receives the seed. After the stages, the world is given a
 * name. TaskGenerateWorld generates a world with the default settings on the calling thread and
 * queues loading it through TaskMgr.
 */
using System;
using System.ComponentModel;

using SollaLin.Core;
using SollaLin.Scenery.Generation.Stages;

namespace SollaLin.Scenery.Generation
{
    public class Generator
    {        
        [Description("Width in Submeshes")]
        [Category("General")]
        public int Width { get; set; }
        [Category("General")]
        [Description("Height in Submeshes")]
        public int Height { get; set; }
        [Category("General")]
        [Description("Name of the World")]
        public string Name { get; set; }
        
        [Description("Generate Terrain?")]
        [Category("Generators")]
        public bool GenerateTerrain { get; set; }
        [Category("Generators")]
        [Description("Generate Clima?")]
        public bool GenerateClima { get; set; }
        [Description("Generate Vegetation")]
        [Category("Generators")]
        public bool GenerateVegetation { get; set; }
        
        public TerrainGenerator TerrainGenerator
        {
            get;
            private set;
        }
        public ClimaGenerator ClimaGenerator
        {
            get;
            private set;
        }
        public VegetationGenerator VegetationGenerator
        {
            get;
            private set;
        }
        
        /// <summary>
        /// Defaults are 10x10 submeshes, an empty name and all three stages enabled.
        /// </summary>
        public Generator()
        {
            //Defaults
            Width = 10;
            Height = 10;
            Name = "";
            GenerateTerrain = true;
            GenerateClima = true;
            GenerateVegetation = true;
            // Sub Generators
            TerrainGenerator = new TerrainGenerator();
            ClimaGenerator = new ClimaGenerator();
            VegetationGenerator = new VegetationGenerator();
        }
        
        public World Generate(Int32 seed)        
        {
            Log.Message("Generating world with seed "+seed);
            World w = new World(Width,Height);                                                
            // World derives its tile dimensions from the submesh counts it was given.
            Log.Message("World is "+w.TileWidth+"x"+w.TileHeight);

            if (GenerateTerrain) TerrainGenerator.Generate(w,seed);
            if (GenerateClima) ClimaGenerator.Generate(w);
            if (GenerateVegetation) VegetationGenerator.Generate(w);

            // A null or empty Name falls back to GenerateName.
            w.Name = String.IsNullOrEmpty(Name) ? GenerateName() : Name;
            return w;
        }

        public World Generate()
        {
            // The seed is the engine tick count cast to 32 bits, so only the low bits vary it.
            return Generate((Int32)Engine.Ticks);
        }

        private String GenerateName()
        {            
            return "todo: namegen";
        }

        public static void TaskGenerateWorld()
        {
            World w = new Generator().Generate();
            // Generation has already finished on this thread; only the WorldMgr.Load call is
            // deferred to TaskMgr.
            TaskMgr.AddTask(delegate
            {                
                WorldMgr.Load(w);
            });            
        }
    }
}
