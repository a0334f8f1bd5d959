/*
 * Holds the symbol schemes being edited as two lists that run parallel to the combo box. The first
 * entries are read-only standard schemes, and the user-defined schemes follow them. Every handler
 * turns a combo index into a backing list through GetCorrectSymbolList. UpdateControls rebuilds
 * the symbol view from the sorted backing list, so view rows and list positions line up for the
 * edit and remove handlers. GetAllSchemes turns the user-defined lists back into schemes paired
 * with their combo names.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;

namespace Elteno.Dxp.Forms.Application.UserPreferences {
	/// <summary>
	/// A dialog for editing symbol schemes.
	/// <para>
	/// It also provides functionality for removing and adding new symbol schemes as
	/// well as adding, editing and removing symbols to each symbol scheme.
	/// </para>
	/// </summary>
	[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
	internal partial class EditSymbolSchemeDialog : Form {
		/// <summary>
		/// User-defined symbol lists; entry i belongs to combo item i +
		/// standardSymbolSchemes.Count.
		/// </summary>
		private List<List<ShortFormattingSymbol>> currentSymbolSchemes;
		/// <summary>
		/// Copies of the standard schemes, shown first in the combo and never editable.
		/// </summary>
		private List<List<ShortFormattingSymbol>> standardSymbolSchemes;

        /// <summary>
		/// Creates a new <see cref="EditSymbolSchemeDialog"/>.
		/// </summary>
		public EditSymbolSchemeDialog() {
            InitializeComponent();
		}

		/// <summary>
		/// Creates a new <see cref="EditSymbolSchemeDialog"/>. 
		/// The specified list of symbol schemes will be the symbol schemes that is to be edited
		/// by this dialog.
		/// </summary>
        /// <param name="availableSymbolSchemes">All the available symbol schemes on the client.</param>
        public EditSymbolSchemeDialog(List<ShortFormattingSymbolScheme> availableSymbolSchemes) : this() {
			// The standard scheme goes in first, so it takes combo index 0 and user schemes start
			// at index 1.
			standardSymbolSchemes = new List<List<ShortFormattingSymbol>>();
			symbolSchemesComboBox.Items.Add(ShortFormattingSymbolScheme.Standard.Name);
			standardSymbolSchemes.Add(ShortFormattingSymbolScheme.Standard.WritableListCopy);
			currentSymbolSchemes = new List<List<ShortFormattingSymbol>>();
			if (availableSymbolSchemes != null) {
				foreach (ShortFormattingSymbolScheme scheme in availableSymbolSchemes) {
					symbolSchemesComboBox.Items.Add(scheme.Name);
					currentSymbolSchemes.Add(scheme.WritableListCopy);
				}
			}
			// Setting the index fires SelectedIndexChanged, which fills the view through
			// UpdateControls.
			symbolSchemesComboBox.SelectedIndex = 0;
		}

		/// <summary>
		/// Retrieves a list of the current symbol sets as defined by this <see cref="EditSymbolSchemeDialog"/>.
		/// </summary>
		/// <returns>The current symbol sets as a list.</returns>
		public List<ShortFormattingSymbolScheme> GetAllSchemes() {
			List<ShortFormattingSymbolScheme> returnSchemes = new List<ShortFormattingSymbolScheme>();
			// Skips the standard entries. With items Standard, A, B and one standard scheme, index
			// runs 0..1 and reads names at combo positions 1 and 2.
			for (int index = 0; index < symbolSchemesComboBox.Items.Count - standardSymbolSchemes.Count; index++) {
				string name = (string)symbolSchemesComboBox.Items[index + standardSymbolSchemes.Count];
				try {
					returnSchemes.Add(new ShortFormattingSymbolScheme(name, currentSymbolSchemes[index]));
				} catch (ArgumentException) {
					MessageBoxUtilities.ShowLocalizedError(this, Resources.SymbolEmptySetListErrorMessage, name);
				}
			}
			return returnSchemes;
		}

		private void UpdateControls() {
			int selectedIndex = symbolSchemesComboBox.SelectedIndex;
			List<ShortFormattingSymbol> list = GetCorrectSymbolList(selectedIndex);

			nameTextBox.Text = (string)symbolSchemesComboBox.SelectedItem;
			symbolsSchemeView.Items.Clear();
			// Sorts the backing list in place so its order matches the rows added below; the edit
			// and remove handlers index the list by view row.
			list.Sort();
			foreach (ShortFormattingSymbol symbol in list) {
				// Exponent 3 is shown as "10^3" beside its symbol.
				ListViewItem viewItem = new ListViewItem(new string[] { "10^" + symbol.Exponent.ToString(System.Globalization.CultureInfo.CurrentCulture), symbol.Symbol });
				symbolsSchemeView.Items.Add(viewItem);
			}
			UpdateButtons();
		}

		private void UpdateButtons() {
			// Standard format style, not editable
			if (symbolSchemesComboBox.SelectedIndex < standardSymbolSchemes.Count) {
				EnableButtons(false);
				return;
			}

			EnableButtons(true);
			// Edit needs exactly one selected row; remove needs at least one.
			int noSelectedSymbols = symbolsSchemeView.SelectedItems.Count;
			editSymbolButton.Enabled = noSelectedSymbols == 1;
			removeSymbolButton.Enabled = noSelectedSymbols > 0;
		}

		private List<ShortFormattingSymbol> GetCorrectSymbolList(int selectedIndex) {
			int standardSchemesCount = standardSymbolSchemes.Count;
			// With one standard scheme, index 0 gives the standard list and index 3 gives
			// currentSymbolSchemes[2].
			if (selectedIndex < standardSchemesCount) {
				return standardSymbolSchemes[selectedIndex];
			}
			return currentSymbolSchemes[selectedIndex - standardSchemesCount];
		}

		private void EnableButtons(bool enable) {
			removeSchemeButton.Enabled = enable;
			renameSchemeButton.Enabled = enable;
			addSymbolButton.Enabled = enable;
			editSymbolButton.Enabled = enable;
			removeSymbolButton.Enabled = enable;
		}

		private bool CheckForEqualSymbols(List<ShortFormattingSymbol> symbolList, ShortFormattingSymbol newSymbol) {
			// Stops at the first clash and shows one message. The both-equal check comes first so
			// it wins over the exponent-only and symbol-only messages.
			foreach (ShortFormattingSymbol listElement in symbolList) {
				if (listElement.Exponent == newSymbol.Exponent && listElement.Symbol == newSymbol.Symbol) {
					MessageBoxUtilities.ShowLocalizedError(this, Resources.SymbolEqualFactorAndSymbolErrorMessage);
					return true;
				}
				if (listElement.Exponent == newSymbol.Exponent) {
					MessageBoxUtilities.ShowLocalizedError(this, Resources.SymbolEqualFactorErrorMessage);
					return true;
				}
				if (listElement.Symbol == newSymbol.Symbol) {
					MessageBoxUtilities.ShowLocalizedError(this, Resources.SymbolEqualSymbolErrorMessage);
					return true;
				}
			}
			return false;
		}

		private bool CheckForEqualSymbolSchemes(string newName) {
			// Plain string equality over every item, standard names and the selected scheme's own
			// name included, so renaming to the current name is reported as a duplicate.
			foreach (string name in symbolSchemesComboBox.Items) {
				if (newName == name) {
					return true;
				}
			}
			return false;
		}

		private void addSchemeButton_Click(object sender, EventArgs e) {
			AddSymbolSchemeDialog dialog = new AddSymbolSchemeDialog();
			dialog.ShowDialog(this);
			if (dialog.DialogResult == DialogResult.OK && !string.IsNullOrEmpty(dialog.ListName)) {
				if (!CheckForEqualSymbolSchemes(dialog.ListName)) {
					// Adds to the backing list and the combo together to keep them parallel; the
					// new empty scheme is then selected.
					currentSymbolSchemes.Add(new List<ShortFormattingSymbol>());
					symbolSchemesComboBox.Items.Add(dialog.ListName);
					symbolSchemesComboBox.SelectedIndex = symbolSchemesComboBox.Items.Count - 1;
					UpdateControls();
				} else {
					MessageBoxUtilities.ShowLocalizedError(this, Resources.NameSymbolSetErrorMessage);
				}
			}
		}

		private void removeSchemeButton_Click(object sender, EventArgs e) {
			int selectedIndex = symbolSchemesComboBox.SelectedIndex;
			// The remove button is enabled only for user schemes, so selectedIndex is at least 1
			// and the previous item always exists to select.
			currentSymbolSchemes.RemoveAt(selectedIndex - standardSymbolSchemes.Count);
			symbolSchemesComboBox.Items.RemoveAt(selectedIndex);
			symbolSchemesComboBox.SelectedIndex = selectedIndex - 1;
			UpdateControls();
		}

		private void renameSchemeButton_Click(object sender, EventArgs e) {
			AddSymbolSchemeDialog dialog = new AddSymbolSchemeDialog((string)symbolSchemesComboBox.SelectedItem);
			dialog.ShowDialog(this);
			// As when adding a set, an empty name is ignored.
			if (dialog.DialogResult == DialogResult.OK && !string.IsNullOrEmpty(dialog.ListName)) {
				if (!CheckForEqualSymbolSchemes(dialog.ListName)) {
					// Only the combo text changes; the backing list stays at the same position, so
					// no other list needs updating.
					symbolSchemesComboBox.Items[symbolSchemesComboBox.SelectedIndex] = dialog.ListName;
					UpdateControls();
				} else {
					MessageBoxUtilities.ShowLocalizedError(this, Resources.NameSymbolSetErrorMessage);
				}
			}
		}

		private void addSymbolButton_Click(object sender, EventArgs e) {
			AddOrEditSymbolDialog dialog = new AddOrEditSymbolDialog(null);
			dialog.ShowDialog(this);
			if (dialog.DialogResult == DialogResult.OK && dialog.Symbol != null) {
				List<ShortFormattingSymbol> availableSymbols = GetCorrectSymbolList(symbolSchemesComboBox.SelectedIndex);
				if (!CheckForEqualSymbols(availableSymbols, dialog.Symbol)) {
					// The new symbol is appended; UpdateControls re-sorts the list before showing
					// it.
					availableSymbols.Add(dialog.Symbol);
					UpdateControls();
				}
			}
		}

		private void editSymbolButton_Click(object sender, EventArgs e) {
			if (symbolsSchemeView.SelectedItems.Count > 0) {
				List<ShortFormattingSymbol> availableSymbols = GetCorrectSymbolList(symbolSchemesComboBox.SelectedIndex);
				// View row equals list position because UpdateControls sorted the list before
				// building the rows.
				ShortFormattingSymbol existingSymbol = availableSymbols[symbolsSchemeView.SelectedIndices[0]];
				AddOrEditSymbolDialog dialog = new AddOrEditSymbolDialog(existingSymbol);
				dialog.ShowDialog(this);
				if (dialog.DialogResult == DialogResult.OK && dialog.Symbol != null) {
					// The old symbol is removed before the duplicate check so it cannot clash with
					// its own edited version, for example when only the symbol text changes.
					availableSymbols.Remove(existingSymbol);
					if (!CheckForEqualSymbols(availableSymbols, dialog.Symbol)) {
						availableSymbols.Add(dialog.Symbol);
					} else {
						// On a clash the old symbol is restored; the re-sort in UpdateControls
						// puts it back in place.
						availableSymbols.Add(existingSymbol);
					}
					UpdateControls();
				}
			}
		}

		private void removeSymbolButton_Click(object sender, EventArgs e) {
			if (symbolsSchemeView.SelectedItems.Count > 0) {
				List<ShortFormattingSymbol> availableSymbols = GetCorrectSymbolList(symbolSchemesComboBox.SelectedIndex);
				int selectedItemsCount = symbolsSchemeView.SelectedItems.Count;
				System.Windows.Forms.ListView.SelectedIndexCollection selectedIndices = symbolsSchemeView.SelectedIndices;
				int decreaseAmount = 0;
				// SelectedIndices is live and shrinks as rows go, so i - decreaseAmount is always
				// 0 and each pass removes the first remaining selected row. With rows 1 and 3
				// selected, row 1 goes first, old row 3 becomes row 2 and is then removed from
				// both list and view.
				for (int i = 0; i < selectedItemsCount; i++) {
					availableSymbols.RemoveAt(selectedIndices[i - decreaseAmount]);
					symbolsSchemeView.Items.RemoveAt(selectedIndices[i - decreaseAmount]);
					decreaseAmount++;
				}
			}
		}

		private void symbolSetsComboBox_SelectedIndexChanged(object sender, EventArgs e) {
			UpdateControls();
		}

		private void symbolsSchemeView_SelectedIndexChanged(object sender, EventArgs e) {
			UpdateButtons();
		}

		private void helpButton_Click(object sender, EventArgs e) {
			// Uses the help namespace, navigator and keyword that InitializeComponent set on the
			// provider for this form.
			Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
		}
	}
}
