/*
 * Wraps another formatter and makes its output fit into delimited spreadsheet text: results that
 * contain a double quote, '\n', '\r' or the column separator are enclosed in quotes, with inner
 * quotes doubled and '\r' dropped, while other results pass through unchanged; parsing is not
 * supported.
 */
using System.Text;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Formatters
{
	internal class ExcelFormatter : IDataFormatter
	{
		private static readonly char[] Specials = { Quote, NewLine, LineFeed };
		private readonly IDataFormatter formatter;
		private const char Quote = '"';
		private readonly char columnSeparator;
		private const char NewLine = '\n';
		private const char LineFeed = '\r';

		public ExcelFormatter(IDataFormatter formatter, char columnSeparator)
		{
			this.formatter = formatter;
			this.columnSeparator = columnSeparator;
		}

		public string Format(object o)
		{
			return this.ExcelFormat(this.formatter.Format(o));
		}

		public string FormatInvalid(string error)
		{
			return this.ExcelFormat(this.formatter.FormatInvalid(error));
		}

		public object Parse(string s)
		{
			throw new System.NotSupportedException();
		}

		public bool TryParse(string s, out object result)
		{
			throw new System.NotSupportedException();
		}

		internal string ExcelFormat(string s)
		{
			// A null result from the wrapped formatter becomes an empty field.
			if (s == null)
			{
				return string.Empty;
			}

			bool containsSpecialsToQuote = s.IndexOfAny(Specials) >= 0;
			bool containsColumnSeparator = s.IndexOfOrdinal(this.columnSeparator) != -1;

			if (!(containsSpecialsToQuote || containsColumnSeparator))
			{
				return s;
			}

			// The capacity covers the two enclosing quotes plus one doubled quote; further
			// doubling grows the builder.
			var newStringBuilder = new StringBuilder(s.Length + 3);
			newStringBuilder.Append(Quote);
			for (int i = 0, max = s.Length; i < max; i++)
			{
				// Doubling keeps inner quotes literal, so a"b becomes "a""b".
				if (s[i] == Quote)
				{
					newStringBuilder.Append(Quote);
				}
				// Carriage returns are dropped, so "x\r\ny" becomes a quoted field containing only
				// "\n".
				if (s[i] != LineFeed)
				{
					newStringBuilder.Append(s[i]);
				}
			}
			newStringBuilder.Append(Quote);
			return newStringBuilder.ToString();
		}
	}
}
