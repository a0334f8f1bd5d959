// A stand-in for the ANTLR 2 C# runtime (antlr.runtime), written from its callers: the lexers,
// parsers and tree parsers that ANTLR 2 generated for this project.
namespace antlr
{
	/// <summary>
	/// A token that holds only its type, and the token type numbers every grammar shares: the
	/// generated constants start user types at 4.
	/// </summary>
	public class Token : IToken
	{
		public const int INVALID_TYPE = 0;
		public const int EOF_TYPE = 1;
		public const int NULL_TREE_LOOKAHEAD = 3;
		public const int MIN_USER_TYPE = 4;

		/// <summary>A lexer rule that sets its type to SKIP returns no token.</summary>
		public const int SKIP = -1;

		protected int type_ = INVALID_TYPE;

		public Token()
		{
		}

		public int Type
		{
			get { return type_; }
			set { type_ = value; }
		}

		public virtual int getLine()
		{
			return 0;
		}

		public virtual void setLine(int l)
		{
		}

		public virtual int getColumn()
		{
			return 0;
		}

		public virtual void setColumn(int c)
		{
		}

		public virtual string getText()
		{
			return "<no text>";
		}

		public virtual void setText(string t)
		{
		}

		public virtual string getFilename()
		{
			return null;
		}

		public virtual void setFilename(string name)
		{
		}

		public override string ToString()
		{
			return "[\"" + getText() + "\",<" + type_ + ">]";
		}
	}
}
