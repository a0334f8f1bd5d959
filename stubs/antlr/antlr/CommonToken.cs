// A stand-in for the ANTLR 2 C# runtime (antlr.runtime), written from its callers: the lexers,
// parsers and tree parsers that ANTLR 2 generated for this project.
namespace antlr
{
	/// <summary>The token a lexer makes by default: type, text, line, column and file name.</summary>
	public class CommonToken : Token
	{
		/// <summary>Makes the plain tokens a lexer returns unless it is given another creator.</summary>
		public static readonly TokenCreator Creator = new CommonTokenCreator();

		protected int line;
		protected int col;
		protected string text;
		protected string filename;

		public CommonToken()
		{
		}

		public override int getLine()
		{
			return line;
		}

		public override void setLine(int l)
		{
			line = l;
		}

		public override int getColumn()
		{
			return col;
		}

		public override void setColumn(int c)
		{
			col = c;
		}

		public override string getText()
		{
			return text;
		}

		public override void setText(string t)
		{
			text = t;
		}

		public override string getFilename()
		{
			return filename;
		}

		public override void setFilename(string name)
		{
			filename = name;
		}

		public override string ToString()
		{
			return "[\"" + text + "\",<" + type_ + ">,line=" + line + ",col=" + col + "]";
		}

		private sealed class CommonTokenCreator : TokenCreator
		{
			public override string TokenTypeName
			{
				get { return typeof(CommonToken).FullName; }
			}

			public override IToken Create()
			{
				return new CommonToken();
			}
		}
	}
}
