// A stand-in for ScintillaNET's setting objects (lexing, styles, indicators, margins, folding,
// indentation, key bindings, annotations, wrapping, scrolling, caret, undo, clipboard), written from
// their callers in Elteno.Dxp.Forms. Settings the text box can't show are kept as values.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ScintillaNET
{
	/// <summary>Lexers.</summary>
	public enum Lexer { Null = 1, Container = 0, Python = 2, Cpp = 3, Html = 4, Css = 38 }

	/// <summary>Lexer settings.</summary>
	public class Lexing
	{
		private readonly Scintilla scintilla;
		internal Lexing(Scintilla scintilla) { this.scintilla = scintilla; }
		/// <summary>Lexer name.</summary>
		public string LexerName { get; set; }
		/// <summary>Lexer.</summary>
		public Lexer Lexer { get; set; } = Lexer.Null;
		/// <summary>Styles the whole text again (a container lexer gets StyleNeeded).</summary>
		public void Colorize()
		{
			if (Lexer == Lexer.Container)
			{
				scintilla.OnStyleNeeded(scintilla.GetRange());
			}
		}
	}

	/// <summary>A text style.</summary>
	public class Style
	{
		/// <summary>Index of the default style.</summary>
		public const int Default = 32;
		/// <summary>Text color.</summary>
		public Color ForeColor { get; set; } = Color.Black;
		/// <summary>Background color.</summary>
		public Color BackColor { get; set; } = Color.White;
		/// <summary>Bold.</summary>
		public bool Bold { get; set; }
		/// <summary>Italic.</summary>
		public bool Italic { get; set; }
		/// <summary>Underlined.</summary>
		public bool Underline { get; set; }
		/// <summary>Font.</summary>
		public Font Font { get; set; }
	}

	/// <summary>The style table, created on first use of an index.</summary>
	public class StyleCollection
	{
		private readonly Dictionary<int, Style> styles = new Dictionary<int, Style>();
		/// <summary>A style by index.</summary>
		public Style this[int index] => styles.TryGetValue(index, out Style s) ? s : styles[index] = new Style();
	}

	/// <summary>Indicator looks.</summary>
	public enum IndicatorStyle { Plain = 0, Squiggle = 1, TT = 2, Diagonal = 3, Strike = 4, Hidden = 5, Box = 6, RoundBox = 7 }

	/// <summary>An indicator and the ranges it marks.</summary>
	public class Indicator
	{
		/// <summary>Color.</summary>
		public Color Color { get; set; }
		/// <summary>Look.</summary>
		public IndicatorStyle Style { get; set; }
		/// <summary>Marked byte ranges (start, end).</summary>
		internal List<Tuple<int, int>> Ranges { get; } = new List<Tuple<int, int>>();
	}

	/// <summary>The indicator table.</summary>
	public class IndicatorCollection
	{
		private readonly Dictionary<int, Indicator> indicators = new Dictionary<int, Indicator>();
		/// <summary>An indicator by index.</summary>
		public Indicator this[int index] => indicators.TryGetValue(index, out Indicator i) ? i : indicators[index] = new Indicator();
	}

	/// <summary>Margin kinds.</summary>
	public enum MarginType { Symbol = 0, Number = 1, Back = 2, Fore = 3, Text = 4, RightText = 5 }

	/// <summary>One margin.</summary>
	public class Margin
	{
		internal Margin(int number) { Number = number; }
		/// <summary>Index of the margin.</summary>
		public int Number { get; }
		/// <summary>Width in pixels.</summary>
		public int Width { get; set; }
		/// <summary>Kind.</summary>
		public MarginType Type { get; set; }
		/// <summary>Marker mask.</summary>
		public int Mask { get; set; }
		/// <summary>Shows folds.</summary>
		public bool IsFoldMargin { get; set; }
		/// <summary>Raises MarginClick.</summary>
		public bool IsClickable { get; set; }
	}

	/// <summary>The margins.</summary>
	public class MarginCollection
	{
		/// <summary>Line number margin.</summary>
		public Margin Margin0 { get; } = new Margin(0);
		/// <summary>Marker margin.</summary>
		public Margin Margin1 { get; } = new Margin(1);
		/// <summary>Fold margin.</summary>
		public Margin Margin2 { get; } = new Margin(2);
		/// <summary>Fold margin color.</summary>
		public Color FoldMarginColor { get; set; }
	}

	/// <summary>Markers.</summary>
	public static class Marker
	{
		/// <summary>Mask of the fold markers.</summary>
		public const int MaskFolders = unchecked((int)0xFE000000);
	}

	/// <summary>Fold marker looks.</summary>
	public enum FoldMarkerScheme { PlusMinus, BoxPlusMinus, CirclePlusMinus, Arrow, Custom }

	/// <summary>Folding settings and fold state by line.</summary>
	public class Folding
	{
		/// <summary>Folding on.</summary>
		public bool IsEnabled { get; set; }
		/// <summary>Compact folding.</summary>
		public bool UseCompactFolding { get; set; }
		/// <summary>Marker look.</summary>
		public FoldMarkerScheme MarkerScheme { get; set; }
		internal HashSet<int> FoldPoints { get; } = new HashSet<int>();
		internal HashSet<int> Collapsed { get; } = new HashSet<int>();
		internal Dictionary<int, int> Levels { get; } = new Dictionary<int, int>();
	}

	/// <summary>Automatic indentation kinds.</summary>
	public enum SmartIndent { None, CPP, CPP2, Simple }

	/// <summary>Indentation settings.</summary>
	public class Indentation
	{
		/// <summary>Automatic indentation.</summary>
		public SmartIndent SmartIndentType { get; set; }
		/// <summary>Tab indents.</summary>
		public bool TabIndents { get; set; }
		/// <summary>Backspace unindents.</summary>
		public bool BackspaceUnindents { get; set; }
		/// <summary>Indent with tabs.</summary>
		public bool UseTabs { get; set; }
		/// <summary>Tab width.</summary>
		public int TabWidth { get; set; } = 8;
	}

	/// <summary>Commands that keys can be bound to.</summary>
	public enum BindableCommand { LineIndent, IncrementalSearch, Undo, Redo, Cut, Copy, Paste, SelectAll }

	/// <summary>Key bindings.</summary>
	public class Commands
	{
		private readonly HashSet<Tuple<Keys, Keys, BindableCommand>> removed = new HashSet<Tuple<Keys, Keys, BindableCommand>>();
		/// <summary>Removes the binding of a key with modifiers to a command.</summary>
		public void RemoveBinding(Keys key, Keys modifiers, BindableCommand command) => removed.Add(Tuple.Create(key, modifiers, command));
		/// <summary>Removes every binding of a key with modifiers.</summary>
		public void RemoveBinding(Keys key, Keys modifiers)
		{
			foreach (BindableCommand command in Enum.GetValues(typeof(BindableCommand)))
			{
				RemoveBinding(key, modifiers, command);
			}
		}
	}

	/// <summary>How annotations are shown.</summary>
	public enum AnnotationsVisibility { Hidden, Standard, Boxed }

	/// <summary>Annotation of one line.</summary>
	public class Annotation
	{
		/// <summary>Text.</summary>
		public string Text { get; set; }
		/// <summary>Style index.</summary>
		public int Style { get; set; }
	}

	/// <summary>Annotations by line.</summary>
	public class AnnotationCollection
	{
		private readonly Dictionary<int, Annotation> annotations = new Dictionary<int, Annotation>();
		internal AnnotationCollection(Scintilla scintilla) { }
		/// <summary>Visibility.</summary>
		public AnnotationsVisibility Visibility { get; set; }
		/// <summary>The annotation of a line.</summary>
		public Annotation this[int line] => annotations.TryGetValue(line, out Annotation a) ? a : annotations[line] = new Annotation();
		/// <summary>Removes all annotations.</summary>
		public void ClearAll() => annotations.Clear();
	}

	/// <summary>Wrapping modes.</summary>
	public enum LineWrappingMode { None, Word, Char }

	/// <summary>Line wrapping.</summary>
	public class LineWrapping
	{
		private readonly Scintilla scintilla;
		internal LineWrapping(Scintilla scintilla) { this.scintilla = scintilla; }
		/// <summary>Mode; Word and Char wrap the text box.</summary>
		public LineWrappingMode Mode
		{
			get => scintilla.WordWrap ? LineWrappingMode.Word : LineWrappingMode.None;
			set => scintilla.WordWrap = value != LineWrappingMode.None;
		}
	}

	/// <summary>Scrolling.</summary>
	public class Scrolling
	{
		private readonly Scintilla scintilla;
		internal Scrolling(Scintilla scintilla) { this.scintilla = scintilla; }
		/// <summary>Scroll bars shown.</summary>
		public ScrollBars ScrollBars { get => scintilla.ScrollBars; set => scintilla.ScrollBars = value; }
		/// <summary>Scrolls the caret into view.</summary>
		public void ScrollToCaret() => scintilla.ScrollToCaret();
	}

	/// <summary>Caret moves.</summary>
	public class GoTo
	{
		private readonly Scintilla scintilla;
		internal GoTo(Scintilla scintilla) { this.scintilla = scintilla; }
		/// <summary>Moves the caret to the start of a line.</summary>
		public void Line(int number) => scintilla.CurrentPos = scintilla.Lines[Math.Max(0, Math.Min(number, scintilla.Lines.Count - 1))].StartPosition;
		/// <summary>Moves the caret to a byte position.</summary>
		public void Position(int position) => scintilla.CurrentPos = position;
	}

	/// <summary>The caret.</summary>
	public class CaretInfo
	{
		private readonly Scintilla scintilla;
		internal CaretInfo(Scintilla scintilla) { this.scintilla = scintilla; }
		/// <summary>Caret byte position.</summary>
		public int Position { get => scintilla.CurrentPos; set => scintilla.CurrentPos = value; }
		/// <summary>Byte position of the selection's other end; setting it to Position empties the selection.</summary>
		public int Anchor
		{
			get => scintilla.ToBytePosition(scintilla.SelectionStart);
			set
			{
				int caret = scintilla.SelectionStart + scintilla.SelectionLength;
				int anchor = scintilla.ToCharIndex(value);
				scintilla.Select(Math.Min(anchor, caret), Math.Abs(caret - anchor));
			}
		}
	}

	/// <summary>Undo and redo (the text box keeps one step).</summary>
	public class UndoRedo
	{
		private readonly Scintilla scintilla;
		private bool undone;
		internal UndoRedo(Scintilla scintilla) { this.scintilla = scintilla; }
		/// <summary>Whether there is something to undo.</summary>
		public bool CanUndo => scintilla.CanUndo && !undone;
		/// <summary>Whether an undo can be redone.</summary>
		public bool CanRedo => scintilla.CanUndo && undone;
		/// <summary>Undoes the last edit.</summary>
		public void Undo() { scintilla.Undo(); undone = true; }
		/// <summary>Redoes the undone edit (a text box undo toggles).</summary>
		public void Redo() { scintilla.Undo(); undone = false; }
	}

	/// <summary>Clipboard commands.</summary>
	public class ClipboardCommands
	{
		private readonly Scintilla scintilla;
		internal ClipboardCommands(Scintilla scintilla) { this.scintilla = scintilla; }
		/// <summary>Whether there is a selection to cut.</summary>
		public bool CanCut => scintilla.SelectionLength > 0 && !scintilla.ReadOnly;
		/// <summary>Whether there is a selection to copy.</summary>
		public bool CanCopy => scintilla.SelectionLength > 0;
		/// <summary>Whether the clipboard holds text.</summary>
		public bool CanPaste => !scintilla.ReadOnly && System.Windows.Forms.Clipboard.ContainsText();
		/// <summary>Cuts the selection.</summary>
		public void Cut() => scintilla.Cut();
		/// <summary>Copies the selection.</summary>
		public void Copy() => scintilla.Copy();
		/// <summary>Pastes text.</summary>
		public void Paste() => scintilla.Paste();
	}

	/// <summary>Built-in language configuration.</summary>
	public class ConfigurationManager
	{
		/// <summary>Language name (html, python, js).</summary>
		public string Language { get; set; }
	}
}
