/*
 * Lets the user pick one document property, limited to the input parameter's allowed data types,
 * as the input of a data function. The constructor fills the selector, preselects the property
 * named by any existing simple document-property input, and subscribes to changes in the
 * document's analysis properties so the list is refreshed. A selection change calls SetInput, and
 * SetInputCore writes the chosen property to the function's inputs as a qualified expression. The
 * IsUpdating flag keeps selection changes made by code from writing back.
 */
#nullable enable

using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.ExternalFunctions
{
	/// <summary>
	/// Editor for a document property.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class DocumentPropertyInputHandlerControl : BaseInputHandlerControl
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer? components = null;
		private Elteno.Dxp.Forms.Visuals.HtmlTextAreaSupport.PropertySelectorControl DocumentPropertySelectorControl = null!;
		private System.Windows.Forms.Label label1 = null!;

		#region Constructors

		/// <summary>
		/// Constructs a new instance of DocumentPropertyInputHandlerControl.
		/// </summary>
		internal DocumentPropertyInputHandlerControl(DataFunction dataFunction, InputParameter inputArgument, DataFunctionActionLogContext logContext)
			: base(dataFunction, inputArgument, logContext)
		{
			InitializeComponent();

			// Cleared again at the end of the constructor, so selection events raised by the
			// refresh and the preselection below do not overwrite the function's existing input.
			IsUpdating = true;

			var dataManager = Document.Data;

			DocumentPropertySelectorControl.Init(dataManager, DataPropertyClass.Document);
			DocumentPropertySelectorControl.Options.ShowDocumentProperties = true;
			DocumentPropertySelectorControl.Options.MultiSelect = false;
			DocumentPropertySelectorControl.Options.DataTypeFilter = InputParameter.AllowedDataTypes;
			DocumentPropertySelectorControl.RefreshPropertyList();
			DocumentPropertySelectorControl.SelectionChanged += DocumentPropertySelectorControl_SelectionChanged;

			// Only a simple document-property reference is matched, by name and ignoring case, and
			// the first match wins; if nothing matches, no property is selected.
			if (dataFunction.Inputs.TryGetValue(inputArgument, out var input)
				&& input.TryGetSimpleDocumentPropertyName(out var name))
			{
				foreach (var p in DocumentPropertySelectorControl.Properties)
				{
					if (p.Name.Equals(name, System.StringComparison.OrdinalIgnoreCase))
					{
						DocumentPropertySelectorControl.SelectedProperty = p;
						break;
					}
				}
			}

			// Rebuilds the list whenever the document's analysis property collection changes, so
			// added or removed properties appear.
			EventManager.AddEventHandler(UpdateProperties, Trigger.CreatePropertyTrigger(Document.Data.Properties, DataPropertyRegistry.PropertyNames.AnalysisProperties));

			IsUpdating = false;
		}

		/// <summary>
		/// Builds only the layout; no data function or parameter is bound.
		/// </summary>
		private DocumentPropertyInputHandlerControl()
		{
			InitializeComponent();
		}

		#endregion

		#region BaseInputHandlerControl overrides

		protected override void SetInputCore()
		{
			var property = DocumentPropertySelectorControl.SelectedProperty;
			var expression = property != null ? ExpressionUtilities.CreateQualifiedDocumentPropertyExpressionWithoutPreprocessor(property.Name) : string.Empty;

			// With no selection the expression is empty, and the input mapping is removed rather
			// than set to an empty expression.
			if (string.IsNullOrEmpty(expression))
			{
				DataFunction.Inputs.Remove(InputParameter);
				return;
			}

			DataFunction.Inputs.SetInput(InputParameter, expression, false, DataFunctionInputType.DocumentProperty, LogContext);
		}

		#endregion

		/// <summary>
		/// Refreshing can change the selection, so IsUpdating suppresses the handler and the
		/// current input is left untouched.
		/// </summary>
		private void UpdateProperties()
		{
			IsUpdating = true;
			DocumentPropertySelectorControl.RefreshPropertyList();
			IsUpdating = false;
		}

		private void DocumentPropertySelectorControl_SelectionChanged(object? sender, System.EventArgs e)
		{
			if (IsUpdating)
				return;

			SetInput();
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DocumentPropertyInputHandlerControl));
			this.DocumentPropertySelectorControl = new Elteno.Dxp.Forms.Visuals.HtmlTextAreaSupport.PropertySelectorControl();
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// DocumentPropertySelectorControl
			// 
			resources.ApplyResources(this.DocumentPropertySelectorControl, "DocumentPropertySelectorControl");
			this.DocumentPropertySelectorControl.ColumnName = null;
			this.DocumentPropertySelectorControl.DataTable = null;
			this.DocumentPropertySelectorControl.Name = "DocumentPropertySelectorControl";
			this.DocumentPropertySelectorControl.SelectedProperty = null;
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// $this
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.label1);
			this.Controls.Add(this.DocumentPropertySelectorControl);
			this.MinimumSize = new System.Drawing.Size(202, 168);
			this.Name = "DocumentPropertyInputHandlerControl";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
