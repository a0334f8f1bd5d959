using System.Text;
using ScintillaNET;
using Elteno.Dxp.Application.SyntaxHighlight;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Scintilla
{ 
	/// <summary>
	/// Allows us to use Scintilla without making references to specific controls in the lexer code
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ScintillaWrapper : IScintilla
	{
		private readonly ScintillaNET.Scintilla scintilla;

		/// <summary>
		/// Creates a wrapper of the Scintilla control
		/// </summary>
		/// <param name="scintilla">ScintillaNET.Scintilla control to wrap</param>
		public ScintillaWrapper(ScintillaNET.Scintilla scintilla)
		{
			this.scintilla = scintilla;
		}

		/// <summary>
		/// Gets the encoding of the underlying Scintilla
		/// </summary>
		public Encoding Encoding => scintilla.Encoding;

		/// <summary>
		/// Wrapper providing the CharAt method from the Scintilla control
		/// </summary>
		/// <param name="position"></param>
		/// <returns></returns>
		public char CharAt(int position)
		{
			return scintilla.CharAt(position);
		}

		/// <summary>
		/// Wrapper providing the Scintilla GetCurrentLine method, but with the line obtained from the line collection.
		/// </summary>
		public string GetCurrentLine(out int caretPositionInBytesRelative, out int startPositionInBytesAbsolute, out int lineNumber)
		{
			// The caret offset comes from the native call and the start and number from
			// Lines.Current, so both describe the caret's line.
			string line = scintilla.GetCurrentLine(out caretPositionInBytesRelative);
			Line currentLine = scintilla.Lines.Current;
			startPositionInBytesAbsolute = currentLine.StartPosition;
			lineNumber = currentLine.Number;
			return line;
		}

		/// <summary>
		/// Wrapper providing the Scintilla line retrieval method.
		/// </summary>
		public string GetLine(int lineNumber)
		{
			// Past the last line this returns empty text instead of throwing. Negative numbers are
			// not checked.
			if (lineNumber >= scintilla.Lines.Count)
			{
				return string.Empty;
			}

			return scintilla.Lines[lineNumber].Text;
		}

		/// <summary>
		/// Wrapper providing the Scintilla method.
		/// </summary>
		/// <param name="lengthInBytes"></param>
		/// <param name="style"></param>
		public void SetStyling(int lengthInBytes, int style)
		{
			((INativeScintilla)scintilla).SetStyling(lengthInBytes, style);
		}

		/// <summary>
		/// Wrapper providing the Scintilla StartStyling method.
		/// </summary>
		/// <param name="position"></param>
		/// <param name="mask"></param>
		public void StartStyling(int position, int mask)
		{
			((INativeScintilla)scintilla).StartStyling(position, mask);
		}	
	}
}
