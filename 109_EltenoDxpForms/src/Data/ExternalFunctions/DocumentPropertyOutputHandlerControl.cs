/*
 * Lets the user choose the document property that receives one output of a data function.
 * InitControl takes the property name from an existing output only when it is a document-class
 * property output, then fills the list with the document's available properties. A user selection
 * stores the name and calls NotifyChange. TryCreateOrReplaceDataFunctionOutputMapping writes a
 * document-property output for that name, or returns false while no name is held.
 */
#nullable enable

using Elteno.Dxp.Application;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Internal;
using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Forms.Data.ExternalFunctions
{
	/// <summary>
	/// Editor for a document property output column.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class DocumentPropertyOutputHandlerControl : BaseOutputHandlerControl
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer? components = null;
		private AddSimplePropertyListControl SimplePropertyListControl = null!;
		private readonly AnalysisApplication context = null!;
		/// <summary>
		/// Stays null until it is read from an existing output or a non-empty name is selected.
		/// </summary>
		private string? propertyName;

		internal DocumentPropertyOutputHandlerControl(AnalysisApplication context, OutputParameter outputResult, DataFunctionOutput? dataFunctionOutput, DataFunctionActionLogContext logContext) :
			base(DataFunctionOutputType.DocumentProperty, outputResult, logContext)
		{
			InitializeComponent();

			this.context = context;

			// The handler is detached while the list is filled, so the initial selection does not
			// call NotifyChange, and is attached again afterwards.
			SimplePropertyListControl.SelectedPropertyChanged -= SimplePropertyListControl_SelectedPropertyChanged;
			InitControl(dataFunctionOutput!);
			SimplePropertyListControl.SelectedPropertyChanged += SimplePropertyListControl_SelectedPropertyChanged;
		}

		private DocumentPropertyOutputHandlerControl()
		{
			InitializeComponent();
		}

		#region BaseOutputHandlerControl overrides

		internal override bool TryCreateOrReplaceDataFunctionOutputMapping(DataFunctionOutputCollection outputCollection)
		{
			// With no name chosen, the collection is left unchanged and false is returned.
			if (string.IsNullOrEmpty(propertyName))
			{
				return false;
			}

			outputCollection.SetPropertyOutput(OutputParameter, PropertyOutputBuilder.CreateDocumentPropertyOutput(propertyName!, context.Document.Data), LogContext);
			return true;
		}

		#endregion

		private void InitControl(DataFunctionOutput dataFunctionOutput)
		{
			// A null output, another output kind or another property class leaves propertyName
			// null, so the list is filled with no preselected name.
			if (dataFunctionOutput is PropertyOutput propertyOutput && propertyOutput.PropertyClass == DataPropertyClass.Document)
			{
				propertyName = propertyOutput.PropertyName;
			}
			List<DataProperty> properties = GetAvailableProperties(context.Document.Data.Properties, DataPropertyClass.Document);

			SimplePropertyListControl.Initialize(properties, propertyName);
		}

		private void SimplePropertyListControl_SelectedPropertyChanged(object? sender, EventArgs e)
		{
			var selectedName = SimplePropertyListControl.SelectedPropertyName;
			// An empty selection does not clear propertyName, so the last chosen name is still
			// used for the mapping.
			if (!string.IsNullOrEmpty(selectedName))
			{
				propertyName = selectedName;
				NotifyChange();
			}
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DocumentPropertyOutputHandlerControl));
			this.SimplePropertyListControl = new AddSimplePropertyListControl();
			this.SuspendLayout();
			// 
			// SimplePropertyListControl
			// 
			resources.ApplyResources(this.SimplePropertyListControl, "SimplePropertyListControl");
			this.SimplePropertyListControl.MinimumSize = new System.Drawing.Size(182, 116);
			this.SimplePropertyListControl.Name = "SimplePropertyListControl";
			// 
			// $this
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.SimplePropertyListControl);
			this.MinimumSize = new System.Drawing.Size(195, 119);
			this.Name = "DocumentPropertyOutputHandlerControl";
			this.ResumeLayout(false);

		}

		#endregion
	}
}
