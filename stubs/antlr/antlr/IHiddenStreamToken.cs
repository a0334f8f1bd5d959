// A stand-in for the ANTLR 2 C# runtime (antlr.runtime), written from its callers: the lexers,
// parsers and tree parsers that ANTLR 2 generated for this project.
namespace antlr
{
	/// <summary>
	/// A token that keeps the hidden tokens (whitespace, comments) found before and after it, as
	/// TokenStreamHiddenTokenFilter links them.
	/// </summary>
	public interface IHiddenStreamToken : IToken
	{
		IHiddenStreamToken getHiddenAfter();

		void setHiddenAfter(IHiddenStreamToken t);

		IHiddenStreamToken getHiddenBefore();

		void setHiddenBefore(IHiddenStreamToken t);
	}
}
