// A stand-in for the ANTLR 2 C# runtime (antlr.runtime), written from its callers: the lexers,
// parsers and tree parsers that ANTLR 2 generated for this project.
namespace antlr
{
	using System;

	/// <summary>Input the grammar does not accept, with the file, line and column where it was found.</summary>
	[Serializable]
	public class RecognitionException : ANTLRException
	{
		public string fileName;
		public int line = -1;
		public int column = -1;

		public RecognitionException(string s) : base(s)
		{
		}

		public RecognitionException(string s, string fileName_, int line_, int column_) : base(s)
		{
			fileName = fileName_;
			line = line_;
			column = column_;
		}

		public virtual string getFilename()
		{
			return fileName;
		}

		public virtual int getLine()
		{
			return line;
		}

		public virtual int getColumn()
		{
			return column;
		}

		/// <summary>The message prefixed with where it happened: "file:line:column: message".</summary>
		public override string ToString()
		{
			string where = fileName ?? "";
			if (line != -1)
			{
				where += (where.Length > 0 ? ":" : "line ") + line;
				if (column != -1)
				{
					where += ":" + column;
				}
			}
			return where.Length > 0 ? where + ": " + Message : Message;
		}
	}
}
