/*
 * Reads characters and lines from an editor and applies style numbers to ranges; several positions
 * and lengths are counted in bytes, so they depend on Encoding.
 */
using System.Text;

namespace Elteno.Dxp.Application.SyntaxHighlight
{
    internal interface IScintilla
    {
        Encoding Encoding { get; }
        void SetStyling(int lengthInBytes, int style);
        char CharAt(int position);
        void StartStyling(int position, int mask);
        string GetCurrentLine(out int caretPositionInBytesRelative, out int startPositionInBytesAbsolute, out int lineNumber);
        string GetLine(int lineNumber);
    }
}
