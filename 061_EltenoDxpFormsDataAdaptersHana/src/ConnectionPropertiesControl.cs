/*
 * An editable two-column grid of connection property names and values that checks the names after
 * each cell edit, row removal or bulk load. Names are compared upper-cased. Empty, forbidden or
 * repeated names get an error text on their cell, and the error is cleared once a name is valid
 * again. Each check raises InputValidation with the result and then stores it in IsValid. Setting
 * ForbiddenProperties only adds names and does not trigger a new check.
 */
using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Forms.Data.Adapters.Hana
{
	internal class ConnectionPropertiesControl : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.DataGridView dataGridView;
		private System.Windows.Forms.DataGridViewTextBoxColumn propertyColumn;
		private System.Windows.Forms.DataGridViewTextBoxColumn valueColumn;

        private readonly HashSet<string> forbiddenPropertyNames = new HashSet<string>();

		public ConnectionPropertiesControl()
		{
			InitializeComponent();
		}

        public delegate void InputValidationEventHandler(ConnectionPropertiesControl sender, bool isValid);
		public event InputValidationEventHandler InputValidation;

		public bool IsValid { get; private set; }

        public IEnumerable<string> ForbiddenProperties
        {
            // Returns a copy, so callers cannot change the set the check uses; the names come back
            // upper-cased.
            get { return new HashSet<string>(forbiddenPropertyNames); }
            set
            {
                if (value != null)
                {
                    foreach (string p in value)
                    {
                        // Setting the property only adds to the set, never clears it. Names are
                        // upper-cased so they match the upper-cased names that DoInputValidation
                        // looks up.
                        forbiddenPropertyNames.Add(p?.ToUpperInvariant());
                    }
                }
            }
        }

		public IDictionary<string, string> ConnectionProperties
		{
			set
			{
				dataGridView.Rows.Clear();
				if (value == null) return;
				foreach (KeyValuePair<string, string> property in value)
				{
					dataGridView.Rows.Add(new object[] { property.Key, property.Value });
				}
				DoInputValidation();
			}

            get
            {
                var properties = new Dictionary<string, string>();
                for (int i = 0; i < dataGridView.RowCount; i++)
                {
                    if (!dataGridView.Rows[i].IsNewRow)
                    {
                        // Keys keep the case the user typed, so "Port" and "PORT" come out as two
                        // keys even though validation treats them as duplicates. An exact repeat
                        // overwrites the earlier row's value.
                        properties[
                            dataGridView[0, i].FormattedValue?.ToString() ?? string.Empty] =
                            dataGridView[1, i].FormattedValue?.ToString() ?? string.Empty;
                    }
                }

                return properties;
            }
		}

		private void DoInputValidation()
		{
			bool isValid = true;
			// Maps each upper-cased name to the row where it first appeared, or to -1 once that
			// first row has been flagged as a duplicate.
			var knownNames = new Dictionary<string, int>();
			for (int i = 0; i < dataGridView.RowCount; i++)
			{
				if (dataGridView.Rows[i].IsNewRow) continue;

				var propertyNameCell = dataGridView[0, i];
				// A cell whose formatted value is not a string counts as empty.
				string name = (propertyNameCell.FormattedValue as string ?? string.Empty).ToUpperInvariant();

				if (name.Length == 0)
				{
					string errorMessage =
						Elteno.Dxp.Data.Adapters.Internals.Localization.Format(Properties.Resources.EmptyConnectionPropertyName);
					if (!errorMessage.Equals(propertyNameCell.ErrorText, StringComparison.Ordinal))
					{
						propertyNameCell.ErrorText = errorMessage;
					}
					isValid = false;
					continue;
				}

				if (forbiddenPropertyNames.Contains(name))
				{
					string errorMessage =
						Elteno.Dxp.Data.Adapters.Internals.Localization.Format(Properties.Resources.ForbiddenConnectionProperty, name);
					if (!errorMessage.Equals(propertyNameCell.ErrorText, StringComparison.Ordinal))
					{
						propertyNameCell.ErrorText = errorMessage;
					}
					isValid = false;
					continue;
				}

				int duplicateRow;
				if (!knownNames.TryGetValue(name, out duplicateRow))
				{
					knownNames[name] = i;

					// Clears any error left from an earlier pass, such as after a clashing row was
					// removed.
					if (propertyNameCell.ErrorText.Length > 0)
						propertyNameCell.ErrorText = String.Empty;
				}
				else
				{
					string errorMessage =
						Elteno.Dxp.Data.Adapters.Internals.Localization.Format(Properties.Resources.MultipleDefinitionProperty, name);
					if (!errorMessage.Equals(propertyNameCell.ErrorText, StringComparison.Ordinal))
					{
						propertyNameCell.ErrorText = errorMessage;
					}

					// With "a" in rows 0, 2 and 4, row 2 flags row 0 and stores -1. Row 4 then
					// sees -1 and leaves row 0 alone.
					if (duplicateRow >= 0)
					{
						dataGridView[0, duplicateRow].ErrorText = errorMessage;
						knownNames[name] = -1;
					}
					isValid = false;
				}
			}

			// The event fires before IsValid is updated, so a handler that reads IsValid still
			// sees the previous result.
			if (InputValidation != null) InputValidation(this, isValid);
			IsValid = isValid;
		}

		private void DataGridViewCellEndEdit(object sender, System.Windows.Forms.DataGridViewCellEventArgs e)
		{
			DoInputValidation();
		}

		private void DataGridViewRowsRemoved(object sender, System.Windows.Forms.DataGridViewRowsRemovedEventArgs e)
		{
			DoInputValidation();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			var resources = new System.ComponentModel.ComponentResourceManager(typeof(ConnectionPropertiesControl));
			dataGridView = new System.Windows.Forms.DataGridView();
			propertyColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			valueColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			((System.ComponentModel.ISupportInitialize)dataGridView).BeginInit();
			SuspendLayout();

			resources.ApplyResources(dataGridView, "dataGridView");
			dataGridView.AllowUserToResizeRows = false;
			dataGridView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
			dataGridView.BackgroundColor = System.Drawing.SystemColors.Window;
			dataGridView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			dataGridView.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.Raised;
			dataGridView.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
			dataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			dataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] { propertyColumn, valueColumn });
			dataGridView.Name = "dataGridView";
			dataGridView.RowTemplate.Height = 24;
			dataGridView.CellEndEdit += DataGridViewCellEndEdit;
			dataGridView.RowsRemoved += DataGridViewRowsRemoved;

			resources.ApplyResources(propertyColumn, "propertyColumn");
			propertyColumn.Name = "propertyColumn";

			resources.ApplyResources(valueColumn, "valueColumn");
			valueColumn.Name = "valueColumn";

			resources.ApplyResources(this, "$this");
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			Controls.Add(dataGridView);
			Name = "ConnectionPropertiesControl";
			((System.ComponentModel.ISupportInitialize)dataGridView).EndInit();
			ResumeLayout(false);
		}
	}
}
