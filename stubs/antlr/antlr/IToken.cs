// A stand-in for the ANTLR 2 C# runtime (antlr.runtime), written from its callers: the lexers,
// parsers and tree parsers that ANTLR 2 generated for this project.
namespace antlr
{
	/// <summary>A token: its type, text and where it starts in the input.</summary>
	public interface IToken
	{
		int Type { get; set; }

		int getLine();

		void setLine(int l);

		int getColumn();

		void setColumn(int c);

		string getText();

		void setText(string t);

		string getFilename();

		void setFilename(string name);
	}
}
