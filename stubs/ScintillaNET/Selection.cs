// A stand-in for ScintillaNET's Selection and AutoComplete, written from their callers in
// Elteno.Dxp.Forms (ScintillaTextBox and the lexers): byte positions over the text box's
// selection; the completion list is kept and accepted into the text (no popup is drawn).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace ScintillaNET
{
	/// <summary>The selection, in byte positions.</summary>
	public class Selection
	{
		private readonly Scintilla scintilla;
		internal Selection(Scintilla scintilla) { this.scintilla = scintilla; }

		/// <summary>Start byte position.</summary>
		public int Start
		{
			get => scintilla.ToBytePosition(scintilla.SelectionStart);
			set
			{
				int end = Math.Max(value, End);
				int s = scintilla.ToCharIndex(value);
				scintilla.Select(s, scintilla.ToCharIndex(end) - s);
			}
		}

		/// <summary>End byte position.</summary>
		public int End
		{
			get => scintilla.ToBytePosition(scintilla.SelectionStart + scintilla.SelectionLength);
			set
			{
				int s = scintilla.SelectionStart;
				int e = scintilla.ToCharIndex(value);
				if (e < s)
				{
					s = e;
				}
				scintilla.Select(s, e - s);
			}
		}

		/// <summary>Length in bytes.</summary>
		public int Length
		{
			get => End - Start;
			set => End = Start + value;
		}

		/// <summary>Selected text; setting it replaces the selection.</summary>
		public string Text
		{
			get => scintilla.SelectedText;
			set => Range.Text = value;
		}

		/// <summary>The selection as a range.</summary>
		public Range Range => new Range(Start, End, scintilla);
		/// <summary>Hide the selection when the control has no focus.</summary>
		public bool HideSelection { get => scintilla.HideSelection; set => scintilla.HideSelection = value; }
		/// <summary>Selection background color.</summary>
		public Color BackColor { get; set; } = SystemColors.Highlight;
		/// <summary>Selection text color.</summary>
		public Color ForeColor { get; set; } = SystemColors.HighlightText;
		/// <summary>Selects nothing, leaving the caret.</summary>
		public void SelectNone() => scintilla.Select(scintilla.SelectionStart + scintilla.SelectionLength, 0);
		/// <summary>Selects all text.</summary>
		public void SelectAll() => scintilla.SelectAll();
		/// <summary>Deletes the selected text.</summary>
		public void Clear() => Text = string.Empty;
	}

	/// <summary>The completion list.</summary>
	public class AutoComplete
	{
		private readonly Scintilla scintilla;
		private int lengthEntered;

		internal AutoComplete(Scintilla scintilla) { this.scintilla = scintilla; }

		/// <summary>Entries.</summary>
		public List<string> List { get; set; } = new List<string>();
		/// <summary>Separator of the entries.</summary>
		public char ListSeparator { get; set; } = ' ';
		/// <summary>Case sensitive matching.</summary>
		public bool IsCaseSensitive { get; set; }
		/// <summary>Accepting removes the rest of the word after the caret.</summary>
		public bool DropRestOfWord { get; set; }
		/// <summary>Rows shown.</summary>
		public int MaxHeight { get; set; } = 5;
		/// <summary>Hides when nothing matches.</summary>
		public bool AutoHide { get; set; } = true;
		/// <summary>Cancels when the caret moves before the start.</summary>
		public bool CancelAtStart { get; set; } = true;
		/// <summary>Selected entry.</summary>
		public int SelectedIndex { get; set; }
		/// <summary>Whether the list is shown.</summary>
		public bool IsActive { get; private set; }
		/// <summary>Byte position where the list was shown.</summary>
		public int LastStartPosition { get; private set; }

		/// <summary>Shows the list for the word before the caret.</summary>
		public void Show() => Show(0);

		/// <summary>Shows the list; lengthEntered bytes before the caret are the typed part.</summary>
		public void Show(int lengthEntered)
		{
			this.lengthEntered = lengthEntered;
			LastStartPosition = scintilla.CurrentPos;
			SelectedIndex = FirstMatch();
			IsActive = List.Count > 0;
		}

		/// <summary>Shows a user list of entries.</summary>
		public void ShowUserList(int listType, IEnumerable<string> list)
		{
			List = list.ToList();
			Show(0);
		}

		/// <summary>Hides the list.</summary>
		public void Cancel() => IsActive = false;

		/// <summary>Puts the selected entry in place of the typed part and raises AutoCompleteAccepted.</summary>
		public void Accept()
		{
			if (!IsActive || SelectedIndex < 0 || SelectedIndex >= List.Count)
			{
				IsActive = false;
				return;
			}
			IsActive = false;
			string text = List[SelectedIndex];
			int wordStart = Math.Max(0, LastStartPosition - lengthEntered);
			var args = new AutoCompleteAcceptedEventArgs(text, wordStart);
			scintilla.OnAutoCompleteAccepted(args);
			if (args.Cancel)
			{
				return;
			}
			int end = scintilla.CurrentPos;
			if (DropRestOfWord)
			{
				while (end < scintilla.TextLength && (char.IsLetterOrDigit(scintilla.CharAt(end)) || scintilla.CharAt(end) == '_'))
				{
					end++;
				}
			}
			scintilla.GetRange(wordStart, end).Text = text;
		}

		private int FirstMatch()
		{
			if (lengthEntered <= 0)
			{
				return 0;
			}
			string typed = scintilla.GetRange(Math.Max(0, scintilla.CurrentPos - lengthEntered), scintilla.CurrentPos).Text;
			StringComparison comparison = IsCaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
			int index = List.FindIndex(item => item.StartsWith(typed, comparison));
			return Math.Max(0, index);
		}
	}

	/// <summary>Data of StyleNeeded.</summary>
	public class StyleNeededEventArgs : EventArgs
	{
		/// <summary>Creates the data.</summary>
		public StyleNeededEventArgs(Range range) { Range = range; }
		/// <summary>The range to style.</summary>
		public Range Range { get; }
	}

	/// <summary>Data of CharAdded.</summary>
	public class CharAddedEventArgs : EventArgs
	{
		/// <summary>Creates the data.</summary>
		public CharAddedEventArgs(char ch) { Ch = ch; }
		/// <summary>The character typed.</summary>
		public char Ch { get; }
	}

	/// <summary>Data of AutoCompleteAccepted.</summary>
	public class AutoCompleteAcceptedEventArgs : EventArgs
	{
		/// <summary>Creates the data.</summary>
		public AutoCompleteAcceptedEventArgs(string text, int wordStartPosition) { Text = text; WordStartPosition = wordStartPosition; }
		/// <summary>The accepted entry.</summary>
		public string Text { get; }
		/// <summary>Byte position of the word start.</summary>
		public int WordStartPosition { get; }
		/// <summary>Set to stop the entry from being inserted.</summary>
		public bool Cancel { get; set; }
	}

	/// <summary>Data of MarginClick.</summary>
	public class MarginClickEventArgs : EventArgs
	{
		/// <summary>Creates the data.</summary>
		public MarginClickEventArgs(Margin margin, Line line) { Margin = margin; Line = line; }
		/// <summary>The margin clicked.</summary>
		public Margin Margin { get; }
		/// <summary>The line beside the click.</summary>
		public Line Line { get; }
	}
}
