// A stand-in for ScintillaNET's Range and Line collections, written from their callers
// (Elteno.Dxp.Forms' ScintillaTextBox and lexers): byte ranges over the text box's text.
using System;
using System.Collections;
using System.Collections.Generic;

namespace ScintillaNET
{
	/// <summary>A range of the text between two byte positions.</summary>
	public class Range
	{
		private readonly Scintilla scintilla;

		internal Range(int start, int end, Scintilla scintilla)
		{
			Start = start;
			End = end;
			this.scintilla = scintilla;
		}

		/// <summary>Start byte position.</summary>
		public int Start { get; }
		/// <summary>End byte position.</summary>
		public int End { get; }
		/// <summary>Length in bytes.</summary>
		public int Length => End - Start;
		/// <summary>The line holding Start.</summary>
		public Line StartingLine => scintilla.Lines.FromPosition(Start);
		/// <summary>The line holding End.</summary>
		public Line EndingLine => scintilla.Lines.FromPosition(End);

		/// <summary>Text of the range; setting it replaces the range.</summary>
		public string Text
		{
			get
			{
				int s = scintilla.ToCharIndex(Start);
				int e = scintilla.ToCharIndex(End);
				return e > s ? scintilla.Text.Substring(s, e - s) : string.Empty;
			}
			set
			{
				int s = scintilla.ToCharIndex(Start);
				int e = scintilla.ToCharIndex(End);
				scintilla.Text = scintilla.Text.Substring(0, s) + (value ?? string.Empty) + scintilla.Text.Substring(e);
				scintilla.Select(s + (value ?? string.Empty).Length, 0);
			}
		}

		/// <summary>Marks the range with an indicator.</summary>
		public void SetIndicator(int indicator) => scintilla.Indicators[indicator].Ranges.Add(Tuple.Create(Start, End));

		/// <summary>Removes an indicator from the range.</summary>
		public void ClearIndicator(int indicator) =>
			scintilla.Indicators[indicator].Ranges.RemoveAll(r => r.Item1 < End && r.Item2 > Start || r.Item1 == Start && r.Item2 == End);
	}

	/// <summary>One line of the text.</summary>
	public class Line
	{
		private readonly Scintilla scintilla;

		internal Line(Scintilla scintilla, int number)
		{
			this.scintilla = scintilla;
			Number = number;
		}

		/// <summary>0-based line number.</summary>
		public int Number { get; }

		/// <summary>Byte position of the line's start.</summary>
		public int StartPosition => scintilla.ToBytePosition(scintilla.GetFirstCharIndexFromLine(Number));

		/// <summary>Text of the line with its line end.</summary>
		public string Text
		{
			get
			{
				string text = scintilla.Text;
				int s = scintilla.GetFirstCharIndexFromLine(Number);
				if (s < 0)
				{
					return string.Empty;
				}
				int e = text.IndexOf('\n', s);
				return e < 0 ? text.Substring(s) : text.Substring(s, e + 1 - s);
			}
		}

		/// <summary>Length of the line in bytes, line end included.</summary>
		public int Length => scintilla.Encoding.GetByteCount(Text);
		/// <summary>The line as a range.</summary>
		public Range Range => new Range(StartPosition, StartPosition + Length, scintilla);
		/// <summary>The line before, or this line when it is the first.</summary>
		public Line Previous => new Line(scintilla, Math.Max(0, Number - 1));

		/// <summary>Whether the line starts a fold.</summary>
		public bool IsFoldPoint { get => scintilla.Folding.FoldPoints.Contains(Number); set { if (value) scintilla.Folding.FoldPoints.Add(Number); else scintilla.Folding.FoldPoints.Remove(Number); } }
		/// <summary>Whether the line's fold is expanded.</summary>
		public bool FoldExpanded { get => !scintilla.Folding.Collapsed.Contains(Number); set { if (value) scintilla.Folding.Collapsed.Remove(Number); else scintilla.Folding.Collapsed.Add(Number); } }
		/// <summary>Fold level of the line.</summary>
		public int FoldLevel { get => scintilla.Folding.Levels.TryGetValue(Number, out int level) ? level : 0x400; set => scintilla.Folding.Levels[Number] = value; }
		/// <summary>Toggles the fold (folds are not drawn by the text box).</summary>
		public void ToggleFoldExpanded() => FoldExpanded = !FoldExpanded;
	}

	/// <summary>The lines of the text.</summary>
	public class LineCollection : IEnumerable<Line>
	{
		private readonly Scintilla scintilla;

		internal LineCollection(Scintilla scintilla)
		{
			this.scintilla = scintilla;
		}

		/// <summary>Number of lines (at least one).</summary>
		public int Count
		{
			get
			{
				int count = 1;
				foreach (char c in scintilla.Text)
				{
					if (c == '\n')
					{
						count++;
					}
				}
				return count;
			}
		}

		/// <summary>A line by number.</summary>
		public Line this[int index] => new Line(scintilla, index);
		/// <summary>The caret's line.</summary>
		public Line Current => FromPosition(scintilla.CurrentPos);

		/// <summary>The lines shown (all of them: the text box does not fold).</summary>
		public Line[] VisibleLines
		{
			get
			{
				var lines = new Line[Count];
				for (int i = 0; i < lines.Length; i++)
				{
					lines[i] = this[i];
				}
				return lines;
			}
		}

		/// <summary>The line holding a byte position.</summary>
		public Line FromPosition(int position)
		{
			int charIndex = scintilla.ToCharIndex(position);
			string text = scintilla.Text;
			int number = 0;
			for (int i = 0; i < charIndex && i < text.Length; i++)
			{
				if (text[i] == '\n')
				{
					number++;
				}
			}
			return this[number];
		}

		/// <inheritdoc />
		public IEnumerator<Line> GetEnumerator() => ((IEnumerable<Line>)VisibleLines).GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
