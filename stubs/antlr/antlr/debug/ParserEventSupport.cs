// A stand-in for the ANTLR 2 C# runtime (antlr.runtime), written from its callers: the lexers,
// parsers and tree parsers that ANTLR 2 generated for this project.
namespace antlr.debug
{
	/// <summary>
	/// The parsers import antlr.debug but call nothing in it; C# only accepts the import when the
	/// namespace holds a type, so this empty holder is all there is of the debugging support.
	/// </summary>
	internal static class ParserEventSupport
	{
	}
}
