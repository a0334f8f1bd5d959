/*
 * Modal dialog that shows a formatted, searchable list of values and returns the one the user
 * picks. The public constructor wraps each non-null value in a ValueItem and preselects the first
 * item equal to the given selection. It then hands the items to a SearchProvider bound to the
 * search box. Each search change rebuilds filteredValues and resizes the virtual list box, which
 * pulls row text from filteredValues by index, so the two must stay in step. OK is enabled only
 * while a row is selected, and Value reads that row from filteredValues.
 */
namespace Elteno.Dxp.Forms.Data.OnDemand
{
	using Elteno.Dxp.Data.Formatters;
	using Elteno.Dxp.Forms.Components;
	using Elteno.Dxp.Internal;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// Dialog to select one value from a list of values.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class OnDemandSelectValueDialog : Form
	{
		private readonly SearchProvider<ValueItem> searchProvider;
		private List<ValueItem> filteredValues;
		private System.ComponentModel.IContainer components;
		private DxpHelpProvider helpProvider;
		private Label availableValuesLabel;
		private TextBox searchTextBox;
		private Button cancelButton;
		private Button helpButton;
		private Button okButton;
		private Elteno.Dxp.Forms.Visuals.VirtualListBox valuesListBox;

		/// <summary>
		/// Constructs a dialog
		/// </summary>
		/// <param name="formatter">the formatter to use</param>
		/// <param name="values">the values</param>
		/// <param name="selected">the selected value</param>
		public OnDemandSelectValueDialog(IDataFormatter formatter, IList values, object selected) : this()
		{
			List<ValueItem> valueItems = new List<ValueItem>();
			int currentIndex = 0;
			bool hasSelected = false;
			// currentIndex counts kept items before the first match, so it indexes valueItems
			// rather than values. For values [a, null, b, c] with selected b, a raises it to 1,
			// null is skipped, and b stops counting, so the index is 1.
			foreach (object value in values)
			{
				if (value != null)
				{
					ValueItem valueItem = new ValueItem(formatter, value);
					valueItems.Add(valueItem);
					// Once a match is found, later equal values leave currentIndex unchanged, so
					// the first match wins.
					if (value.Equals(selected))
					{
						hasSelected = true;
					}
					else if (!hasSelected)
					{
						currentIndex++;
					}
				}
			}

			// Deal with colors
			ControlColorSet colors = new ControlColorSet
			{
				BackgroundColor = SystemColors.Window,
				HeaderBackgroundColor = SystemColors.Window,
				DisabledTextColor = SystemColors.GrayText,
				FrameColor = SystemColors.Window,
				HeaderColor = SystemColors.WindowFrame,
				LineColor = SystemColors.GrayText,
				MarkingBorderColor = SystemColors.Highlight,
				SelectedBackgroundColor = SystemColors.Highlight,
				SelectedTextColor = SystemColors.HighlightText,
				TextColor = SystemColors.WindowText
			};
			this.valuesListBox.SetColors(colors);
			this.valuesListBox.ProvideVirtualItem += this.ValuesListBox_ProvideVirtualItem;
			this.valuesListBox.MouseButtonPressed += this.ValuesListBox_MouseButtonPressed;
			this.valuesListBox.KeyDownEvent += this.ValuesListBoxKeyDownEvent;
			// This runs after InitializeComponent, so it replaces the designer value of true.
			this.valuesListBox.MarkAtMouseMove = false;

			this.searchProvider = new SearchProvider<ValueItem>(this.searchTextBox, valueItems);
			this.filteredValues = new List<ValueItem>(valueItems);
			// Registering the provider in the container disposes it with the form.
			this.components.Add(this.searchProvider);
			this.searchProvider.SearchChanged += this.SearchProvider_SearchChanged;
			this.valuesListBox.VirtualListSize = valueItems.Count;
			// With no match nothing is selected, and OK starts disabled.
			this.valuesListBox.SelectedIndex = hasSelected ? currentIndex : -1;
			this.okButton.Enabled = hasSelected;
		}

		/// <summary>
		/// Constructs a dialog
		/// </summary>
		private OnDemandSelectValueDialog()
		{
			this.InitializeComponent();
			// InitializeComponent never assigns components, so the container is created here; the
			// public constructor relies on it being non-null.
			if (this.components == null)
			{
				this.components = new System.ComponentModel.Container();
				this.components.Add(this.helpProvider);
			}
		}

		/// <summary>
		/// Gets the selected value.
		/// </summary>
		public object Value
		{
			get
			{
				// The index refers to the current filtered list, not the original values.
				int index = this.valuesListBox.SelectedIndex;
				if (index < 0)
				{
					return null;
				}
				ValueItem valueItem = this.filteredValues[index];
				return valueItem?.Value;
			}
		}

		private void SearchProvider_SearchChanged(object sender, EventArgs e)
		{
			Cursor.Current = Cursors.WaitCursor;
			try
			{
				// The selection is cleared below because old indices no longer point at the same
				// items once the list is refiltered.
				this.filteredValues = new List<ValueItem>(this.searchProvider.GetFilteredValues());
				this.valuesListBox.VirtualListSize = this.filteredValues.Count;
				this.valuesListBox.SelectedIndex = -1;
				this.okButton.Enabled = this.IsOkButtonEnabled();
			}
			finally
			{
				// Restores the form's own cursor even if filtering throws.
				Cursor.Current = this.Cursor;
			}
		}

		private void HelpButton_Click(object sender, EventArgs e)
		{
			string keyword = this.helpProvider.GetHelpKeyword(this);
			Help.ShowHelp(this, this.helpProvider.HelpNamespace, this.helpProvider.GetHelpNavigator(this), keyword);
		}

		private void ValuesListBox_ProvideVirtualItem(object sender, Elteno.Dxp.Forms.Visuals.VirtualListBoxProviderVirtualItemEventArgs e)
		{
			// The row text is the formatter output for the filtered item at that index.
			e.Text = this.filteredValues[e.Index].ToString();
		}

		private void ValuesListBox_MouseButtonPressed(object sender, MouseEventArgs e)
		{
			// Only a left click can change the selection, so only it re-evaluates the OK button.
			if(e.Button == MouseButtons.Left)
			{
				this.okButton.Enabled = this.IsOkButtonEnabled();
			}
		}

		private void ValuesListBoxKeyDownEvent(object sender, KeyEventArgs e)
		{
			// Arrow keys move the selection, so the OK state is refreshed and the key needs no
			// further handling.
			if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down)
			{
				this.okButton.Enabled = this.IsOkButtonEnabled();
				return;
			}

			// Return accepts the dialog like OK, but only while a row is selected.
			if (e.KeyCode == Keys.Return && this.IsOkButtonEnabled())
			{
				this.OkButton_Click(sender, e);
			}
		}

		private bool IsOkButtonEnabled()
		{
			return this.valuesListBox.SelectedIndex >= 0;
		}

		private void OkButton_Click(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		private void CancelButton_Click(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
			this.Close();
		}

		private void OnDemandSelectValueDialog_Shown(object sender, EventArgs e)
		{
			// Focusing the list lets arrow keys and Return work immediately.
			this.valuesListBox.Focus();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed</param>
		protected override void Dispose(bool disposing)
		{
			// The container holds the help provider and search provider, so both are disposed
			// here.
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OnDemandSelectValueDialog));
			this.cancelButton = new Button();
			this.helpButton = new Button();
			this.okButton = new Button();
			this.availableValuesLabel = new Label();
			this.searchTextBox = new TextBox();
			this.helpProvider = new DxpHelpProvider();
			this.valuesListBox = new Elteno.Dxp.Forms.Visuals.VirtualListBox();
			this.SuspendLayout();
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.helpProvider.SetShowHelp(this.cancelButton, (bool)resources.GetObject("cancelButton.ShowHelp"));
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new EventHandler(this.CancelButton_Click);
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpProvider.SetShowHelp(this.helpButton, (bool)resources.GetObject("helpButton.ShowHelp"));
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new EventHandler(this.HelpButton_Click);
			// 
			// okButton
			// 
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.DialogResult = DialogResult.OK;
			this.okButton.Name = "okButton";
			this.helpProvider.SetShowHelp(this.okButton, (bool)resources.GetObject("okButton.ShowHelp"));
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new EventHandler(this.OkButton_Click);
			// 
			// availableValuesLabel
			// 
			resources.ApplyResources(this.availableValuesLabel, "availableValuesLabel");
			this.availableValuesLabel.Name = "availableValuesLabel";
			this.helpProvider.SetShowHelp(this.availableValuesLabel, (bool)resources.GetObject("availableValuesLabel.ShowHelp"));
			// 
			// searchTextBox
			// 
			resources.ApplyResources(this.searchTextBox, "searchTextBox");
			this.searchTextBox.Name = "searchTextBox";
			this.helpProvider.SetShowHelp(this.searchTextBox, (bool)resources.GetObject("searchTextBox.ShowHelp"));
			// 
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// valuesListBox
			// 
			this.valuesListBox.AccessibleRole = AccessibleRole.ListItem;
			this.valuesListBox.AllowMultiSelection = false;
			resources.ApplyResources(this.valuesListBox, "valuesListBox");
			this.valuesListBox.BackColor = SystemColors.Window;
			this.valuesListBox.BorderStyle = BorderStyle.FixedSingle;
			this.valuesListBox.BottomMargin = 0;
			this.valuesListBox.DrawMarkingBorder = false;
			this.valuesListBox.DrawTopLine = false;
			this.valuesListBox.ForeColor = SystemColors.WindowText;
			this.valuesListBox.LeftMargin = 2;
			this.valuesListBox.MarkAtMouseMove = true;
			this.valuesListBox.MultiSelectMode = false;
			this.valuesListBox.Name = "valuesListBox";
			this.valuesListBox.RightMargin = 2;
			this.valuesListBox.SelectedIndex = -1;
			this.valuesListBox.SelectedIndices = (Elteno.Dxp.Data.IndexSet)resources.GetObject("valuesListBox.SelectedIndices");
			this.valuesListBox.TopIndex = 0;
			this.valuesListBox.TopMargin = 2;
			this.valuesListBox.VirtualListSize = 0;
			// 
			// OnDemandSelectValueDialog
			// 
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.valuesListBox);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.helpButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.searchTextBox);
			this.Controls.Add(this.availableValuesLabel);
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, (HelpNavigator)resources.GetObject("$this.HelpNavigator"));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "OnDemandSelectValueDialog";
			this.helpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = SizeGripStyle.Hide;
			this.Shown += new EventHandler(this.OnDemandSelectValueDialog_Shown);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>
		/// Pairs a value with its formatter; the text the list shows and the INamable name are the
		/// same formatted string.
		/// </summary>
		private class ValueItem : Elteno.Dxp.Data.Collections.INamable
		{
			private readonly IDataFormatter formatter;
			private readonly object value;

			public ValueItem(IDataFormatter formatter, object value)
			{
				this.formatter = formatter;
				this.value = value;
			}

			public object Value
			{
				get { return this.value; }
			}

			string Elteno.Dxp.Data.Collections.INamable.Name
			{
				get { return this.ToString(); }
			}

			public override string ToString()
			{
				// Null yields an empty string, though the dialog never wraps null values.
				if (this.value == null)
				{
					return string.Empty;
				}
				return this.formatter.Format(this.value);
			}
		}
	}
}
