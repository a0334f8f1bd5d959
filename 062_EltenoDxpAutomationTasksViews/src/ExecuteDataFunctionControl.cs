using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Automation.Framework;
using Elteno.Dxp.Automation.Tasks.Tasks;
using Elteno.Dxp.Automation.Tasks.Views.Properties;
using Elteno.Dxp.Automation.Tasks.Views.SubControls;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application;

namespace Elteno.Dxp.Automation.Tasks.Views
{
	/// <summary>
	/// Interface for the UI of the "execute data function" task.
	/// </summary>
	[DoNotUseOutsideAssembly]
    internal class ExecuteDataFunctionControl : BaseTasksControl
	{
		private readonly ExecuteDataFunction model;
		private bool populatingList;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label dataFunctionLabel;
		private DataFunctionComboBox dataFunctionComboBox;
		private InformationErrorProvider errorProvider;

		/// <summary>
		/// Used by the designer only. Do not use.
		/// </summary>
		internal ExecuteDataFunctionControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ExecuteDataFunctionControl"/> class that
		/// is displaying and editing the provided <paramref name="model"/>.
		/// </summary>
		/// <param name="model">The model this control will edit.</param>
        public ExecuteDataFunctionControl(ExecuteDataFunction model)
			: this()
		{
			this.model = model;
		}

		/// <summary>
		/// Called when the model or settings has changed and the controls should be updated accordingly.
		/// </summary>
		protected override void UpdateControlsCore()
		{
			base.UpdateControlsCore();
			FillAndSetValuesFromModel();
		}

		#region Event handling

		protected override void AddEventsCore()
		{
			base.AddEventsCore();
			EditingContext.Application.DocumentChanged += OnDocumentChanged;
		}

		protected override void RemoveEventsCore()
		{
			if (EditingContext != null)
			{
				EditingContext.Application.DocumentChanged -= OnDocumentChanged;
			}

			base.RemoveEventsCore();
		}

		#endregion
		/// <summary>
		/// Fill all choices in the combobox, select and synch the saved value to the combobox.
		/// </summary>
		private void FillAndSetValuesFromModel()
		{
            // Suppresses saving while FillAndSet reselects the item, which fires
            // SelectedIndexChanged.
            populatingList = true;

			// The model's saved name is passed as the item to select, so a name that is not in the
			// analysis can still be shown.
			dataFunctionComboBox.FillAndSet(
                EditingContext, new DataFunctionComboBox.ComboBoxItem(this.model.DataFunctionName, this.model.DataFunctionName));

            this.errorProvider.SetError(this.dataFunctionLabel, this.dataFunctionComboBox.GetErrorProviderText());

			populatingList = false;
		}

		private void OnDocumentChanged(object sender, DocumentChangedEventArgs e)
		{
			FillAndSetValuesFromModel();
		}

        private void DataFunctionComboBoxSelectedIndexChanged(object sender, EventArgs e)
        {
            DataFunctionComboBox.ComboBoxItem selectedDataFunction = this.dataFunctionComboBox.SelectedItem;
            // The error text is refreshed before the early return so it stays current during a
            // refill too.
            errorProvider.SetError(this.dataFunctionLabel, this.dataFunctionComboBox.GetErrorProviderText());

            // Only user selections are written to the model; changes made by code during a refill
            // or update are ignored.
            if (this.IsUpdating || this.populatingList)
            {
                return;
            }

            if (selectedDataFunction != null)
            {
                SaveChangesAndNotify(this.model, editModel => { editModel.DataFunctionName = selectedDataFunction.Data; });
            }
		}

		#region Custom Combobox

        /// <summary>
        /// This class represents a combobox that displays all data functions found in an analysis.
        /// </summary>
        private class DataFunctionComboBox : BaseComboBox<string>
        {
            public DataFunctionComboBox()
                : base(Resources.ExecuteDataFunctionEmptyItem, 
                       Resources.NotInCurrentAnalysisSuffix,
                       Resources.ExecuteDataFunctionNotSelected, 
                       Resources.ExecuteDataFunctionNoneInAnalysis)
            {
            }

            /// <summary>
            /// This is called when trying to add a null value to the dropdown list.
            /// </summary>
            protected override string NullItem
            {
                get { return null; }
            }

            /// <summary>
            /// Compares two data function names, ignoring case.
            /// </summary>
            protected override bool EqualItem(string first, string second)
            {
                // Names are compared without regard to case, so a saved "Calc" still selects a
                // data function named "calc".
                return string.Equals(first, second, StringComparison.InvariantCultureIgnoreCase);
            }

            /// <summary>
            /// Get all string values for combobox
            /// </summary>
            protected override List<ComboBoxItem> GetComboBoxItems( TaskEditingContext context)
            {
                var comboBoxItems = new List<ComboBoxItem>();
                // With no context, application or document the list is empty, which the base class
                // reports with its "none in analysis" text.
                if (context?.Application?.Document != null)
                {
                    comboBoxItems.AddRange(
                        context.Application.Document.Data.DataFunctions.Select(dataFunction => new ComboBoxItem(dataFunction.Name, dataFunction.Name)));
                }

                return comboBoxItems;
            }
        }

		#endregion

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExecuteDataFunctionControl));
            this.dataFunctionLabel = new System.Windows.Forms.Label();
            this.dataFunctionComboBox = new ExecuteDataFunctionControl.DataFunctionComboBox();
            this.errorProvider = new Elteno.Dxp.Automation.Tasks.Views.SubControls.InformationErrorProvider(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
            //
            // dataFunctionLabel
            //
            resources.ApplyResources(this.dataFunctionLabel, "dataFunctionLabel");
            this.dataFunctionLabel.Name = "dataFunctionLabel";
            //
            // dataFunctionComboBox
            //
            resources.ApplyResources(this.dataFunctionComboBox, "dataFunctionComboBox");
            this.dataFunctionComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.dataFunctionComboBox.FormattingEnabled = true;
            this.dataFunctionComboBox.Name = "dataFunctionComboBox";
            this.dataFunctionComboBox.SelectedIndexChanged += new System.EventHandler(this.DataFunctionComboBoxSelectedIndexChanged);
            //
            // errorProvider
            //
            this.errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProvider.ContainerControl = this;
            resources.ApplyResources(this.errorProvider, "errorProvider");
            //
            // ExecuteDataFunctionControl
            //
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.dataFunctionComboBox);
            this.Controls.Add(this.dataFunctionLabel);
            this.Name = "ExecuteDataFunctionControl";
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
	}
}
