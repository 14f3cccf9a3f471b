/*
 * Loader contract: builds a Model from a file of a supported format.
 */
namespace SollaLin.Graphics.Models
{
	public interface IModelLoader
	{
		string[] SupportedFormats { get; }

		Model Load( string filename );
	}
}
