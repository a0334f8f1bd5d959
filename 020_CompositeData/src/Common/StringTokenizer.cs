/*
 * Splits a string into tokens once, at construction, and hands them out in order through
 * nextToken, while hasMoreTokens and countTokens report how many are left.
 */
using System;
using System.Runtime.CompilerServices;

namespace Composite.Data.Common
{
	using Composite.Data;

	internal class StringTokenizer
	{
		private static readonly ADONetMessages rb = ResourceBundle.getBundle("cs.ADONet.driver.resources.ADONetMessages");
		private string data;
		private string delimiter;

		private string[] tokens;
		/// <summary>
		/// Index of the next token; only nextToken moves it, and never past tokens.Length.
		/// </summary>
		private int index;


		public StringTokenizer(string dataLine)
		{
			init(dataLine, " ");
		}

		public StringTokenizer(string dataLine, string delim)
		{
			init(dataLine, delim);
		}

		private void init(string dataLine, string delim)
		{
			data = dataLine;
			delimiter = delim;
			// Every character of delimiter is a separator and empty pieces are dropped, so "a,,b,"
			// with "," gives just a and b.
			tokens = data.Split(delimiter.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
			index = 0;
		}

		public bool hasMoreTokens()
		{
			return index < tokens.Length;
		}

		public int countTokens()
		{
			return tokens.Length - index;
		}

		public string nextToken()
		{
			// Past the last token, this throws IndexOutOfBoundsException with the current index in
			// the message.
			if (index < tokens.Length)
				return tokens[index++];
			else
				throw new IndexOutOfBoundsException(rb.msg(ADONetMessageKeysFields.IndexOutofRange, index.ToString()));
		}


	}
}
