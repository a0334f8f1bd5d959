using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using log4net;
using ScintillaNET;
using Elteno.Dxp.Application.SyntaxHighlight;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Scintilla
{
	/// <summary>
	/// A textbox with support for markup and fancy features.
	/// This class hides the platform dependent code so that there is a common interface to
	/// the same functionality regardless of the windowing system.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class ScintillaTextBox : Control
	{
		/// <summary>
		/// This enum represent the different languages that we have support for
		/// </summary>
		public enum Language
		{
			/// <summary>
			/// Plain text
			/// </summary>
			None = 0,
			/// <summary>
			/// Elteno calculations language
			/// </summary>
			Ncfe,
			/// <summary>
			/// Html (No IntelliSense or snippets)
			/// </summary>
			Html,
			/// <summary>
			/// Python (No IntelliSense or snippets)
			/// </summary>
			Python,
			/// <summary>
			/// JavaScript (No IntelliSense or snippets)
			/// </summary>
			JavaScript,
			/// <summary>
			/// Custom Lexer (No IntelliSense or snippets)
			/// </summary>
			Custom,
			/// <summary>
			/// Stylesheet CSS
			/// </summary>
			StyleSheet,
			/// <summary>
			/// R code
			/// </summary>
			R
		}

		private readonly ContextMenuStrip contextMenuStrip;
		private readonly ScintillaNET.Scintilla scintilla;
		private Language language;
		private NcfeLexer ncfeLexer;
		private StyleSheetLexer styleSheetLexer;
		private CustomLexer customLexer;
		private RLexer customRLexer;
		private bool showLineNumbers;

		private readonly IContainer components = new Container();

		/// <summary>
		/// Constructs a ScintillaTextBox object.
		/// </summary>
		public ScintillaTextBox()
		{
			// A Win32Exception while creating the native editor is swallowed, leaving scintilla
			// null. That is why every member below checks for null and falls back to a neutral
			// value.
			try
			{
				scintilla = new ScintillaNET.Scintilla
				{
					Dock = DockStyle.Fill,
					MatchBraces = true,
					IsBraceMatching = true,
					BorderStyle = BorderStyle.None
				};
				
				// The editor must be both a child control to be shown and in components so Dispose
				// releases it with the context menu.
				Controls.Add(scintilla);
				components.Add(scintilla);

				// Add a context menu to the textbox
				contextMenuStrip = new ContextMenuStrip(components);
				// Items are rebuilt each time the menu opens, so enabled states reflect the
				// current undo, clipboard and selection.
				contextMenuStrip.Opening += ContextMenuStripOpening;
				scintilla.ContextMenuStrip = contextMenuStrip;
				
				// Line numbers
				ShowLineNumbers = false;
				// Marker margin
				ShowMarkerMargin = false;
				// Fold margin
				ShowFoldMargin = false;
				
				// Text changes are coalesced and raised later through BeginInvoke; see
				// ScintillaOnTextChanged.
				scintilla.TextChanged += ScintillaOnTextChanged;

				scintilla.KeyDown += ScintillaOnKeyDown;
			}
			catch (Win32Exception)
			{
			}
		}

		/// <summary>Occurs when a key is pressed while the control has focus.</summary>
		public event KeyEventHandler KeyDown
		{
			// The event is forwarded straight to the editor, so handlers see its key events,
			// including Ctrl+P before it is suppressed.
			add { if (scintilla != null) scintilla.KeyDown += value; }
			remove { if (scintilla != null) scintilla.KeyDown -= value; }
		}

		/// <summary>
		/// Event that allows custom items to be added to the context menu.
		/// </summary>
		public event EventHandler<CancelEventArgs> PopulateContextMenu;

		/// <summary>
		/// Event that is fired once the context menu has been populated.
		/// </summary>
		public event EventHandler<CancelEventArgs> ContextMenuPopulated;

		/// <summary>
		/// Returns the underlying Scintilla object.
		/// </summary>
		public ScintillaNET.Scintilla Scintilla
		{
			get { return scintilla; }
		}

		/// <summary>Returns true if the control is configured to accept the Return key.</summary>
		[Browsable(false)]
		public bool AcceptsReturn
		{
			get { return scintilla?.AcceptsReturn ?? true; }
			set
			{
				if (scintilla != null)
				{
					scintilla.AcceptsReturn = value;
				}
			}
		}

		/// <summary>Returns true if the control is configured to accept the Tab key.</summary>
		[Browsable(false)]
		public bool AcceptsTab
		{
			get { return scintilla?.AcceptsTab ?? true; }
			set 
			{
				if (scintilla != null)
				{
					scintilla.AcceptsTab = value;
				}
			}
		}
		
		/// <summary>Represents the border style for this control.</summary>
		[Browsable(false)]
		public BorderStyle BorderStyle
		{
			get { return scintilla?.BorderStyle ?? BorderStyle.None; }
			set 
			{
				if (scintilla != null)
				{
					scintilla.BorderStyle = value;
				}
			}
		}

		/// <summary>
		/// Gets the position where the caret is (see Scintilla documentation).
		/// </summary>
		[Browsable(false)]
		public int CurrentPos
		{
			get
			{
				if (scintilla == null) return 0;
				int currentPos = scintilla.CurrentPos;
				// Scintilla positions are byte offsets in the document encoding, while callers of
				// this property count characters. The getter decodes the raw bytes before the
				// caret to count them; with UTF-8, "aé" and the caret after it gives 3 bytes but 2
				// chars.
				return currentPos == 0
					? 0
					: scintilla.Encoding.GetCharCount(scintilla.RawText, 0, currentPos);
			}

			set
			{
				if (scintilla == null) return;
				if (value == 0)
				{
					// Position 0 is the same in bytes and characters, so no conversion is needed.
					scintilla.CurrentPos = 0;
					return;
				}
				string text = scintilla.Text;
				// Clamp to the text length so Substring cannot throw when a caller passes a
				// position past the end.
				int mCurrentPos = Math.Min(value, text.Length);
				// Convert the character count back to a byte offset by encoding the prefix; "aé"
				// (2 chars) becomes 3 in UTF-8.
				int byteCount = scintilla.Encoding.GetByteCount(text.Substring(0, mCurrentPos));
				scintilla.CurrentPos = byteCount;
			}
		}

		/// <summary>
		/// Used to find out which character encoding this control uses.
		/// </summary>
		[Browsable(false)]
		public Encoding Encoding => scintilla != null ? scintilla.Encoding : Encoding.Default;
		
		/// <summary>Gets a value indicating whether the control has input focus.</summary>
		public override bool Focused => (scintilla == null ? false : scintilla.Focused);

		/// <summary>Gets or sets the font of the text displayed by the control.</summary>
		public override Font Font
		{
			get
			{
				return base.Font;
			}
			set
			{
				if (scintilla == null)
				{
					return;
				}

				scintilla.Font = value;

				if (ncfeLexer != null)
				{
					ncfeLexer.SetFont(value);
				}
			
				if (customLexer != null)
				{
					customLexer.SetFont(value);
				}

				if (customRLexer != null)
				{
					customRLexer.SetFont(value);
				}
			}
		}

		/// <summary>
		/// Returns how the ScintilaTextBox object will handle the selection when it loses focus.
		/// </summary>
		[Browsable(false)]
		public bool HideSelection
		{
			get { return scintilla?.Selection.HideSelection ?? false; }
			set 
			{
				if (scintilla != null)
				{
					scintilla.Selection.HideSelection = value;
				}
			}
		}

		/// <summary>
		/// Indicate if the AutoCompletion list is visible or not.
		/// </summary>
		[Browsable(false)]
		public bool IsAutoCompleteActive => scintilla?.AutoComplete.IsActive ?? false;

		/// <summary>
		/// The NcfeLexer object of the ScintillatTextBox object.
		/// </summary>
		[Browsable(false)]
		public NcfeLexer NcfeLexer => ncfeLexer;

		/// <summary>
		/// The CustomLexer object of the ScintillatTextBox object.
		/// </summary>
		[Browsable(false)]
		public CustomLexer CustomLexer => customLexer;

		/// <summary>Represents the scroll bars that are visible on the control.</summary>
		[Browsable(false)]
		public ScrollBars ScrollBars
		{
			get { return scintilla?.Scrolling.ScrollBars ?? ScrollBars.None; }
			set 
			{
				if (scintilla != null)
				{
					scintilla.Scrolling.ScrollBars = value;
				}
			}
		}

		/// <summary>Represents the text that is selected in the text box.</summary>
		public string SelectedText => scintilla?.Selection.Text ?? string.Empty;

		/// <summary>Represents the background color of a selection.</summary>
		[Browsable(false)]
		public Color SelectionBackColor
		{
			get { return scintilla?.Selection.BackColor ?? Color.Empty; }
			set 
			{
				if (scintilla != null)
				{
					scintilla.Selection.BackColor = value;
				}
			}
		}

		/// <summary>Represents the foreground color of a selection.</summary>
		[Browsable(false)]
		public Color SelectionForeColor
		{
			get { return scintilla?.Selection.ForeColor ?? Color.Empty; }
			set 
			{
				if (scintilla != null)
				{
					scintilla.Selection.ForeColor = value;
				}
			}
		}

		/// <summary>Gets or sets a value indicating the number of characters selected in the text box.</summary>
		[Browsable(false)]
		public int SelectionLength
		{
			get { return scintilla?.Selection.Length ?? 0; }
			set 
			{
				if (scintilla != null)
				{
					scintilla.Selection.Length = value;
				}
			}
		}

		/// <summary>Gets or sets the starting point of text selected in the text box.</summary>
		[Browsable(false)]
		public int SelectionStart
		{
			get { return scintilla?.Selection.Start ?? 0; }
			set 
			{
				if (scintilla != null)
				{
					scintilla.Selection.Start = value;
				}
			}
		}

		/// <summary>Gets or sets whether the fold margin is visible.</summary>
		[Browsable(false)]
		public bool ShowFoldMargin
		{
			get { return scintilla != null && scintilla.Margins.Margin2.Width != 0; }
			set 
			{
				if (scintilla != null)
				{
					// Margin 2 is the fold margin; a width of 0 hides it and any non-zero width
					// counts as shown.
					scintilla.Margins.Margin2.Width = value ? 16 : 0;
				}
			}
		}

		/// <summary>Returns whether line numbers should be shown or not.</summary>
		[Browsable(false)]
		public bool ShowLineNumbers
		{
			get { return showLineNumbers; }
			set
			{
				showLineNumbers = value;
				UpdateLineNumbersMargin();
			}
		}

		/// <summary>Gets or sets whether the marker margin is visible.</summary>
		[Browsable(false)]
		public bool ShowMarkerMargin
		{
			get { return scintilla != null && scintilla.Margins.Margin1.Width != 0; }
			set 
			{
				if (scintilla != null)
				{
					// Margin 1 is the marker margin, with the same 0 = hidden rule.
					scintilla.Margins.Margin1.Width = value ? 16 : 0;
				}
			}
		}

		// internally used to set the appearance of the text.
		[Browsable(false)]
		public StyleCollection ScintillaStyles => scintilla?.Styles;

		/// <summary>
		/// Scintilla indicators that provide a single particular way of marking up text
		/// </summary>
		[Browsable(false)]
		public IndicatorCollection Scintillaindicators => scintilla?.Indicators;

		/// <summary>
		/// Property for seting the syntax highlighting language
		/// </summary>
		[Browsable(true)]
		public Language SyntaxHighlightLanguage
		{
			get
			{
				return language;
			}

			set
			{
				// The language can be set only once. Lexers hook into the editor when created, and
				// a second value would leave the first lexer's setup in place.
				if (language != Language.None)
				{
					throw ExceptionHelper.InvalidOperation("Attempt to set language twice.");
				}

				language = value;

				// The language is still recorded without an editor, so the getter reports it and a
				// later set still throws.
				if (scintilla == null)
				{
					return;
				}

				switch (language)
				{
					case Language.Ncfe:
						{
							// The Ncfe lexer gets this control as well as the editor, while the
							// other lexers get only the editor.
							ncfeLexer = new NcfeLexer(scintilla, this);
							ncfeLexer.Init();
							break;
						}
					case Language.StyleSheet:
						{
							styleSheetLexer = new StyleSheetLexer(scintilla);
							styleSheetLexer.Init();
							break;
						}
					case Language.Html:
						{
							scintilla.ConfigurationManager.Language = "html";
							break;
						}
					case Language.Python:
						{
							scintilla.ConfigurationManager.Language = "python";
							break;
						}
					case Language.JavaScript:
						{
							scintilla.ConfigurationManager.Language = "js";
							break;
						}
					case Language.Custom:
						{
							// Unlike the other lexers, the custom lexer gets no Init call here.
							customLexer = new CustomLexer(scintilla);
							break;
						}
					case Language.R:
						customRLexer = new RLexer(scintilla);
						customRLexer.Init();
						break;
				}
			}
		}

		/// <summary>
		/// Gets or sets the text. If you use \r\n, this will be the EndOfLine property on Scintilla.
		/// </summary>
		[Browsable(false)]
		public string Text
		{
			get { return scintilla?.Text ?? string.Empty; }
			set 
			{
				if (scintilla != null)
				{
					scintilla.Text = value;
				}
			}
		}

		/// <summary>
		/// Word wrap is enabled if true.
		/// </summary>
		[Browsable(false)]
		public bool WordWrap
		{
			get { return scintilla != null && scintilla.LineWrapping.Mode == LineWrappingMode.Word; }
			set
			{
				if (scintilla != null)
				{
					scintilla.LineWrapping.Mode = value ? LineWrappingMode.Word : LineWrappingMode.None;
				}
			}
		}

		/// <summary>
		/// The StyleSheetLexer object of the ScintillaTextBox object.
		/// </summary>
		public StyleSheetLexer StyleSheetLexer => styleSheetLexer;

		/// <summary>Gets a value indicating whether the text in the TextBox control is read-only.</summary>
		public bool IsReadOnly
		{
			get { return scintilla?.IsReadOnly ?? false; }
			set
			{
				if (scintilla != null)
				{
					scintilla.IsReadOnly = value;
				}
			}
		}

		/// <summary>
		/// Colorizes all text
		/// </summary>
		public void Colorize()
		{
			if (scintilla != null)
			{
				scintilla.Lexing.Colorize();
			}
		}
		
		/// <summary>
		/// Set the text without events being sent when this method has returned.
		/// </summary>
		/// <param name="text">Text to replace the text in the textbox</param>
		public void SetTextWithoutEvents(string text)
		{
			if (scintilla == null)
			{
				return;
			}

			// A counter rather than a flag, so nested calls stay suppressed until the outermost
			// one returns. The finally block keeps it balanced if setting the text throws.
			textChangedSupressionCount++;
			try
			{
				Text = text;
			}
			finally
			{
				textChangedSupressionCount--;
			}
		}

		/// <summary>
		/// Removes all annotations.
		/// </summary>
		public void ClearAnnotations()
		{
			if (scintilla == null)
			{
				return;
			}

			scintilla.Annotations.ClearAll();
		}

		/// <summary>
		/// Removes all indicators of a certain index
		/// </summary>
		/// <param name="indicatorIndex">The indicator to clear all occurances of</param>
		public void ClearIndicators(int indicatorIndex)
		{
			if (scintilla == null)
			{
				return;
			}

			// Clears one line at a time across the whole document, so every occurrence of this
			// indicator goes away.
			for (int i = 0; i < scintilla.Lines.Count; i++)
			{
				scintilla.Lines[i].Range.ClearIndicator(indicatorIndex);
			}
		}

        /// <summary>
        /// Adds an annotation to a line in the ScintillaTextBox.
        /// </summary>
        /// <param name="lineIndex">Index of line to add annotation to</param>
        /// <param name="message">Comment in the annotation</param>
        /// <param name="styleIndex">Style to use to display the annotation</param>
		public void AddAnnotation(int lineIndex, string message, int styleIndex)
		{
			if (scintilla == null)
			{
				return;
			}

			// Annotations are hidden until visibility is switched on, so it is set on every add.
			scintilla.Annotations.Visibility = AnnotationsVisibility.Standard;
			Annotation annotation = scintilla.Annotations[lineIndex];
			string oldMessage = annotation.Text;
			// Several messages for one line are stacked, one per line, rather than replacing each
			// other.
			if (!string.IsNullOrEmpty(oldMessage))
			{
				message = oldMessage + Environment.NewLine + message;
			}

			annotation.Text = message;
			annotation.Style = styleIndex;
		}

		/// <summary>Sets the indicator.</summary>
		/// <param name="lineIndex">0-based index of line.</param>
		/// <param name="charIndexInLine">0-based index of char relative to line start.</param>
		/// <param name="length">Number of chars to affect.</param>
		/// <param name="indicatorIndex"></param>
		public void AddIndicator(int lineIndex, int charIndexInLine, int length, int indicatorIndex)
		{
			if (scintilla == null)
			{
				return;
			}

			Line line = scintilla.Lines[lineIndex];
			string lineText = line.Text;

			// Line.StartPosition is a byte offset, so the character offset within the line must be
			// converted to bytes before it is added.
			int numBytes = 0;
			if (charIndexInLine > 0)
			{
				// An index at or past the end is pulled back to the last character. An empty line
				// gives 0 here.
				if (charIndexInLine >= lineText.Length)
				{
					// this may occur when the document is changed and the line numbers are off to some extent.
					// when the next recompile occurs the markers will have been properly updated.
					// however, to be stable we now just mark the end of the line.
					charIndexInLine = Math.Max(lineText.Length - 1, 0);
				}
				numBytes = scintilla.Encoding.GetByteCount(lineText.Substring(0, charIndexInLine));
			}
			// The length is cut to what is left of the line. With lineText "abc", charIndexInLine
			// 1 and length 5, numChars is 2.
			int numChars = length + charIndexInLine > lineText.Length ? lineText.Length - charIndexInLine ://what's left of the line
				length;
			int numBytesToPut = scintilla.Encoding.GetByteCount(lineText.Substring(charIndexInLine, numChars));
			int startPos = line.StartPosition + numBytes;

			// The range is in bytes: startPos plus the byte length of the marked characters.
			scintilla.GetRange(startPos, startPos + numBytesToPut).SetIndicator(indicatorIndex);
		}

		/// <summary>
		/// Clears the selection.
		/// </summary>
		public void DeselectAll()
		{
			if (scintilla == null)
			{
				return;
			}

			scintilla.Selection.SelectNone();
		}

		/// <summary>
		/// Enables word wrap.
		/// </summary>
		public void EnableWordWrap()
		{
			if (scintilla == null)
			{
				return;
			}

			scintilla.LineWrapping.Mode = LineWrappingMode.Word;
		}

		/// <summary>
		/// Formats and pastes text at the caret or replaces the selection.
		/// </summary>
        /// <param name="format">Format string</param>
        /// <param name="args">Arguments to format on a culture invariant basis</param>
		public void PasteFormat(String format, params object[] args)
		{
			string s = Localization.FormatInvariant(format, args);
			Paste(s);
		}

		/// <summary>
		/// Pastes text at the caret or replaces the selection.
		/// </summary>
		/// <param name="text"></param>
		public void Paste(String text)
		{
			if (scintilla == null)
			{
				return;
			}

			if (scintilla.Selection.Length > 0)
			{
				scintilla.Selection.Range.Text = text;
			}
			else
			{
				scintilla.InsertText(text);
			}
		}

		/// <summary>Scrolls the content of the text box to the current caret position.</summary>
		public void ScrollToCaret()
		{
			if (scintilla == null)
			{
				return;
			}

			scintilla.Scrolling.ScrollToCaret();
		}

		/// <summary>
		/// Selects all the text.
		/// </summary>
		public void SelectAll()
		{
			if (scintilla == null)
			{
				return;
			}

			scintilla.Selection.SelectAll();
		}

		/// <summary>
		/// Sets the context to use while editing text.
		/// </summary>
		public void SetNcfeContext(IDataTable dataTable, QualifiedTypeCheckContext typeCheckContext, LicensedMethodRegistry globalLicensedMethodRegistry,
			bool allowPreprocessorSyntax, Func<IPublicMethod, bool> additionalFilterPredicate = null)
		{
			var lexer = NcfeLexer;
			if (lexer != null)
			{
				lexer.SetNcfeContext(dataTable, typeCheckContext, globalLicensedMethodRegistry, allowPreprocessorSyntax, additionalFilterPredicate);

				// Needed to update the variable highlighting.
				Colorize();
			}
		}

		/// <summary>
		/// Set caret position in textbox.
		/// </summary>
		/// <param name="line">Line in which to position the caret.</param>
		/// <param name="column">Column in which to position the caret.</param>
		public void SetPosition(int line, int column)
		{
			// Moves to the line start first, so the column is added to the caret's offset there.
			// The column counts raw positions, not characters, and there is no null check here.
			scintilla.GoTo.Line(line);
			scintilla.GoTo.Position(scintilla.Caret.Position + column);
		}

		/// <summary>Styles custom lexer text if the language is R.</summary>
		internal void StyleScintillaCustomLexerText()
		{
			// Styles the whole document with the R lexer, and only when R is the active language.
			if (scintilla != null &&customRLexer != null && SyntaxHighlightLanguage == Language.R)
			{
				customRLexer.StyleNeeded(scintilla.GetRange());
			}
		}

		/// <summary>
		/// Releases the unmanaged resources used by the object and optionally releases the managed resources.</summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Raises the <see cref="E:System.Windows.Forms.Control.GotFocus"></see> event.
		/// </summary>
		/// <param name="e">A 
		/// <see cref="T:System.EventArgs"></see> that contains the event data.
		/// </param>
		protected override void OnGotFocus(EventArgs e)
		{
			if (scintilla == null)
			{
				return;
			}

			scintilla.Focus();
		}

		/// <summary>
		/// Removing the commands from the context menu that are already there in the RightClickMenu strip '
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ContextMenuStripOpening(object sender, CancelEventArgs e)
		{
			ScintillaNET.Scintilla textBox = scintilla;
			if (textBox == null)
			{
				return;
			}

			// Cancel is reset so handlers start from "show the menu". A handler that sets it only
			// leaves out the default items; the menu still opens.
			e.Cancel = false;

			// Setup the context menu
			contextMenuStrip.SuspendLayout();
			// The menu is cleared and rebuilt on each opening, so the click handlers added below
			// never build up.
			contextMenuStrip.Items.Clear();
			{
				EventHandler<CancelEventArgs> eventHandler = PopulateContextMenu;
				if (eventHandler != null)
				{
					// Custom items are added before the default items so they appear above them.
					eventHandler(sender, e);
				}
			}

			// Add default actions
			if (!e.Cancel)
			{
				ToolStripItem undoItem = contextMenuStrip.Items.Add(Forms.Properties.Resources.ScintillaTextBoxUndo);
				undoItem.Image = Forms.Properties.Resources.Undo;
				undoItem.Enabled = textBox.UndoRedo.CanUndo;
				undoItem.Click += (o, args) => textBox.UndoRedo.Undo();

				ToolStripItem redoItem = contextMenuStrip.Items.Add(Forms.Properties.Resources.ScintillaTextBoxRedo);
				redoItem.Image = Forms.Properties.Resources.Redo;
				redoItem.Enabled = textBox.UndoRedo.CanRedo;
				redoItem.Click += (o, args) => textBox.UndoRedo.Redo();

				contextMenuStrip.Items.Add(new ToolStripSeparator());

				ToolStripItem cutItem = contextMenuStrip.Items.Add(Forms.Properties.Resources.ScintillaTextBoxCut);
				cutItem.Image = Forms.Properties.Resources.Cut;
				cutItem.Enabled = textBox.Clipboard.CanCut;
				cutItem.Click += (o, args) => textBox.Clipboard.Cut();

				ToolStripItem copyItem = contextMenuStrip.Items.Add(Forms.Properties.Resources.ScintillaTextBoxCopy);
				copyItem.Image = Forms.Properties.Resources.Copy;
				copyItem.Enabled = textBox.Clipboard.CanCopy;
				copyItem.Click += (o, args) => textBox.Clipboard.Copy();

				ToolStripItem pasteItem = contextMenuStrip.Items.Add(Forms.Properties.Resources.ScintillaTextBoxPaste);
				pasteItem.Image = Forms.Properties.Resources.Paste;
				pasteItem.Enabled = textBox.Clipboard.CanPaste;
				pasteItem.Click += (o, args) => textBox.Clipboard.Paste();

				ToolStripItem deleteItem = contextMenuStrip.Items.Add(Forms.Properties.Resources.ScintillaTextBoxDelete);
				deleteItem.Enabled = textBox.Selection.Length > 0;
				deleteItem.Click += (o, args) => textBox.Selection.Clear();

				contextMenuStrip.Items.Add(new ToolStripSeparator());

				ToolStripItem selectAllItem = contextMenuStrip.Items.Add(Forms.Properties.Resources.ScintillaTextBoxSelectAll);
				selectAllItem.Click += (o, args) => textBox.Selection.SelectAll();
			}

			// Fire event allowing other editors to add items to the menu
			{
				// Raised after the defaults, with the same Cancel value, so handlers can add items
				// at the end.
				EventHandler<CancelEventArgs> eventHandler = ContextMenuPopulated;
				if (eventHandler != null)
				{
					eventHandler(sender, e);
				}
			}

			contextMenuStrip.ResumeLayout();
		}

		private void ScintillaOnKeyDown(object sender, KeyEventArgs e)
		{
			// Ctrl+P is swallowed so the editor does not insert or act on it.
			if (e.Control && e.KeyCode == Keys.P)
			{
				e.SuppressKeyPress = true;
			}
		}

		private bool textChangedEventPending;
		private int textChangedSupressionCount;

		private void ScintillaOnTextChanged(object sender, EventArgs eventArgs)
		{
			// Enqueue event
			if (textChangedEventPending)
			{
				return;
			}

			textChangedEventPending = true;
			// Suppression is read now, not when the queued action runs, so SetTextWithoutEvents is
			// honoured after its counter has dropped back. Later changes merged into this pending
			// action do not raise an event either.
			bool sendEvent = textChangedSupressionCount == 0;
			Action onTextChanged = () =>
			{
				if (sendEvent) { OnTextChanged(EventArgs.Empty); }
				textChangedEventPending = false;
				// The line-number margin is resized after each batch of edits, since the line
				// count may have changed digit width.
				UpdateLineNumbersMargin();
			};
			// Without a window handle BeginInvoke would throw, so the action runs at once.
			if (IsHandleCreated)
				BeginInvoke(onTextChanged);
			else
				onTextChanged();
		}

		private void UpdateLineNumbersMargin()
		{
			if (scintilla == null)
			{
				return;
			}

			int currentWidth = scintilla.Margins.Margin0.Width;
			int neededWidth = 0;

			if (ShowLineNumbers)
			{
				// Width is 10 px per digit of the line count, with at least one digit: 999 lines
				// gives 30, 1000 lines gives 40.
				neededWidth = Math.Max(scintilla.Lines.Count, 1).ToString(CultureInfo.InvariantCulture).Length * 10; // adjust for 10px font size '
			}

			// The margin is written only when the width changes, which avoids needless relayout on
			// every edit.
			if (currentWidth != neededWidth)
			{
				scintilla.Margins.Margin0.Width = neededWidth;
			}
		}
	}
}
