// A stand-in for ScintillaNET.Scintilla, written from its callers (Elteno.Dxp.Forms'
// ScintillaTextBox, ScintillaWrapper and lexers): the editor is a multiline Windows Forms TextBox.
// Positions are byte offsets in Encoding (UTF-8), as in Scintilla.
using System;
using System.Text;
using System.Windows.Forms;

namespace ScintillaNET
{
	/// <summary>The editing control.</summary>
	public class Scintilla : TextBox, INativeScintilla
	{
		private int styleStart;

		/// <summary>Creates an empty editor.</summary>
		public Scintilla()
		{
			Multiline = true;
			WordWrap = false;
			ScrollBars = System.Windows.Forms.ScrollBars.Both;
			Lexing = new Lexing(this);
			Styles = new StyleCollection();
			Indicators = new IndicatorCollection();
			AutoComplete = new AutoComplete(this);
			Selection = new Selection(this);
			Margins = new MarginCollection();
			Folding = new Folding();
			Indentation = new Indentation();
			Commands = new Commands();
			Annotations = new AnnotationCollection(this);
			LineWrapping = new LineWrapping(this);
			Scrolling = new Scrolling(this);
			GoTo = new GoTo(this);
			Caret = new CaretInfo(this);
			UndoRedo = new UndoRedo(this);
			Clipboard = new ClipboardCommands(this);
			ConfigurationManager = new ConfigurationManager();
		}

		/// <summary>Raised when a range of text needs styling by a container lexer.</summary>
		public event EventHandler<StyleNeededEventArgs> StyleNeeded;
		/// <summary>Raised after the user typed a character into the text.</summary>
		public event EventHandler<CharAddedEventArgs> CharAdded;
		/// <summary>Raised when an entry of the completion list is accepted.</summary>
		public event EventHandler<AutoCompleteAcceptedEventArgs> AutoCompleteAccepted;
		/// <summary>Raised when a clickable margin is clicked (never, margins are not drawn).</summary>
		public event EventHandler<MarginClickEventArgs> MarginClick;

		/// <summary>Encoding of the byte positions.</summary>
		public Encoding Encoding => Encoding.UTF8;
		/// <summary>Whether braces are matched.</summary>
		public bool MatchBraces { get; set; }
		/// <summary>Whether brace matching is on.</summary>
		public bool IsBraceMatching { get; set; }
		/// <summary>Whether the text can't be edited.</summary>
		public bool IsReadOnly { get => ReadOnly; set => ReadOnly = value; }
		/// <summary>The text as bytes in Encoding.</summary>
		public byte[] RawText => Encoding.GetBytes(Text);
		/// <summary>Length of the text in bytes.</summary>
		public int TextLength => Encoding.GetByteCount(Text);

		/// <summary>Caret position in bytes.</summary>
		public int CurrentPos
		{
			get => ToBytePosition(SelectionStart + SelectionLength);
			set { int c = ToCharIndex(value); Select(c, 0); }
		}

		/// <summary>The container lexer's settings.</summary>
		public Lexing Lexing { get; }
		/// <summary>The style table.</summary>
		public StyleCollection Styles { get; }
		/// <summary>The indicator table.</summary>
		public IndicatorCollection Indicators { get; }
		/// <summary>The completion list.</summary>
		public AutoComplete AutoComplete { get; }
		/// <summary>The selection.</summary>
		public Selection Selection { get; }
		/// <summary>The margins.</summary>
		public MarginCollection Margins { get; }
		/// <summary>Folding settings.</summary>
		public Folding Folding { get; }
		/// <summary>Indentation settings.</summary>
		public Indentation Indentation { get; }
		/// <summary>Key bindings.</summary>
		public Commands Commands { get; }
		/// <summary>Line annotations.</summary>
		public AnnotationCollection Annotations { get; }
		/// <summary>Line wrapping.</summary>
		public LineWrapping LineWrapping { get; }
		/// <summary>Scrolling.</summary>
		public Scrolling Scrolling { get; }
		/// <summary>Caret moves.</summary>
		public GoTo GoTo { get; }
		/// <summary>The caret.</summary>
		public CaretInfo Caret { get; }
		/// <summary>Undo and redo.</summary>
		public UndoRedo UndoRedo { get; }
		/// <summary>Clipboard commands.</summary>
		public ClipboardCommands Clipboard { get; }
		/// <summary>Built-in language configuration.</summary>
		public ConfigurationManager ConfigurationManager { get; }
		/// <summary>The lines of the text.</summary>
		public new LineCollection Lines => new LineCollection(this);

		/// <summary>The character at a byte position.</summary>
		public char CharAt(int position)
		{
			int index = ToCharIndex(position);
			return index < Text.Length ? Text[index] : '\0';
		}

		/// <summary>Text of the caret's line, with the caret's byte offset in it.</summary>
		public string GetCurrentLine(out int caretPosition)
		{
			Line line = Lines.Current;
			caretPosition = CurrentPos - line.StartPosition;
			return line.Text;
		}

		/// <summary>Inserts text at the caret and moves the caret after it.</summary>
		public void InsertText(string text)
		{
			int c = SelectionStart;
			Text = Text.Insert(c, text);
			Select(c + text.Length, 0);
		}

		/// <summary>Inserts text at a byte position; the caret keeps its place in the text before.</summary>
		public void InsertText(int position, string text)
		{
			int caret = SelectionStart;
			int c = ToCharIndex(position);
			Text = Text.Insert(c, text);
			Select(caret > c ? caret + text.Length : caret, 0);
		}

		/// <summary>The range between two byte positions.</summary>
		public Range GetRange(int start, int end) => new Range(start, end, this);

		/// <summary>The whole text.</summary>
		public Range GetRange() => new Range(0, TextLength, this);

		void INativeScintilla.StartStyling(int position, int mask)
		{
			styleStart = position;
		}

		void INativeScintilla.SetStyling(int length, int style)
		{
			// Styles are not drawn by a text box: only the styling position advances.
			styleStart += length;
		}

		/// <summary>Byte position of a character index.</summary>
		internal int ToBytePosition(int charIndex)
		{
			string text = Text;
			charIndex = Math.Max(0, Math.Min(charIndex, text.Length));
			return Encoding.GetByteCount(text.Substring(0, charIndex));
		}

		/// <summary>Character index of a byte position.</summary>
		internal int ToCharIndex(int position)
		{
			string text = Text;
			int bytes = 0;
			for (int i = 0; i < text.Length; i++)
			{
				if (bytes >= position)
				{
					return i;
				}
				bytes += Encoding.GetByteCount(text.Substring(i, char.IsHighSurrogate(text[i]) && i + 1 < text.Length ? 2 : 1));
				if (char.IsHighSurrogate(text[i]))
				{
					i++;
				}
			}
			return text.Length;
		}

		/// <summary>Asks the container lexer to style a range.</summary>
		internal void OnStyleNeeded(Range range) => StyleNeeded?.Invoke(this, new StyleNeededEventArgs(range));

		/// <summary>Raises AutoCompleteAccepted.</summary>
		internal void OnAutoCompleteAccepted(AutoCompleteAcceptedEventArgs e) => AutoCompleteAccepted?.Invoke(this, e);

		/// <inheritdoc />
		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			base.OnKeyPress(e);
			if (!e.Handled && !char.IsControl(e.KeyChar))
			{
				// CharAdded follows once the TextBox has inserted the character.
				char ch = e.KeyChar;
				BeginInvoke((Action)(() => CharAdded?.Invoke(this, new CharAddedEventArgs(ch))));
			}
		}

		/// <inheritdoc />
		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			if (Lexing.Lexer == Lexer.Container)
			{
				OnStyleNeeded(GetRange());
			}
		}

		/// <summary>Raises MarginClick.</summary>
		protected virtual void OnMarginClick(MarginClickEventArgs e) => MarginClick?.Invoke(this, e);
	}

	/// <summary>The direct (native) interface of the control.</summary>
	public interface INativeScintilla
	{
		/// <summary>Sets the position where styling starts.</summary>
		void StartStyling(int position, int mask);
		/// <summary>Styles the next length bytes.</summary>
		void SetStyling(int length, int style);
	}
}
