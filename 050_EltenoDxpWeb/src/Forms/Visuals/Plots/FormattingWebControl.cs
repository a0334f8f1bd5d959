/*
 * Hosts one formatting dialog web view as a child control. Either initializer builds the view,
 * wraps it in the nested view control, and registers a close handler that disposes both and clears
 * the field. Only then is the wrapper added as a child. Formatter, SetFormatter and script
 * callbacks all reach the view through that nullable field, so they do nothing before a dialog
 * opens or after it closes. Only one dialog may be open at a time: a second initializer call while
 * the field is set fails the Validate check.
 */
using System;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Application.WebView;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
	/// <summary>
	/// Control to allow formatting values.
	/// </summary>
	internal class FormattingWebControl : WebControlBase
	{
		/// <summary>
		/// Initialize a new instance of this class.
		/// </summary>
		public FormattingWebControl()
		{
			
		}

		/// <summary>
		/// Null until an initializer runs, and null again once the close handler has run; the guard
		/// in both initializers tests this field.
		/// </summary>
		FormattingWebViewControl? formattingWebViewControl;
		/// <summary>
		/// Gets the FormattingWebView
		/// </summary>
		private Forms.Data.FormattingWebView<DocumentNode>? FormattingWebView => this.formattingWebViewControl?.View;

		/// <summary>
		/// Gets the current formatter on the control.
		/// </summary>
		internal DataFormatterBase? Formatter => this.FormattingWebView?.Formatter;

		/// <summary>
		/// This dialog needs special handling.
		/// </summary>
		protected override bool IsScriptNode => true;

		internal void InitializeFormattingDialog(DocumentNode node, EventHandler action, DataFormatterBase formatter, FormattingTypes formattingType, DataType dataType)
		{
			// A new dialog may only be opened once the previous one's close handler has reset the
			// field to null.
			Internal.Utilities.Robustness.Validate(this.formattingWebViewControl == null, "formattingWebViewControl already created?");

			var formattingWebView = Forms.Data.FormattingWebView<DocumentNode>.CreateForOther(node, action, formatter, formattingType, dataType);
			this.formattingWebViewControl = new FormattingWebViewControl(formattingWebView);
			((IDialogWebView)formattingWebView).AssignOnClosedHandler(() =>
			{
				// Order matters here: the view is disposed, then the wrapper is detached from this
				// control before it is disposed. Nulling the field last makes later calls no-ops
				// and lets a new initializer pass validation.
				formattingWebView.Dispose();
				this.RemoveControl(this.formattingWebViewControl);
				this.formattingWebViewControl.Dispose();
				this.formattingWebViewControl = null;
			});
			_ = this.AddControl(this.formattingWebViewControl, DockStyle.None);
		}

		internal void InitializeNoFormattingDialog(DocumentNode node)
		{
			Internal.Utilities.Robustness.Validate(this.formattingWebViewControl == null, "formattingWebViewControl already created?");

			// Same lifecycle as InitializeFormattingDialog, but the view is created without an
			// initial formatter; SetFormatter can supply one while the dialog is open.
			var formattingWebView = Forms.Data.FormattingWebView<DocumentNode>.CreateForOtherWithoutInitialFormatter(node);
			this.formattingWebViewControl = new FormattingWebViewControl(formattingWebView);
			((IDialogWebView)formattingWebView).AssignOnClosedHandler(() =>
			{
				formattingWebView.Dispose();
				this.RemoveControl(this.formattingWebViewControl);
				this.formattingWebViewControl.Dispose();
				this.formattingWebViewControl = null;
			});
			_ = this.AddControl(this.formattingWebViewControl, DockStyle.None);
		}

		/// <summary>
		/// Changes the formatter of the webview.
		/// </summary>
		/// <param name="formatter">The formatter to set.</param>
		/// <param name="formattingType">The type of formatter.</param>
		/// <param name="dataType">The data type.</param>
		public void SetFormatter(DataFormatterBase formatter, FormattingTypes formattingType, DataType dataType)
		{
			// Ignored silently when no dialog is open.
			this.FormattingWebView?.SetFormatter(formatter, formattingType, dataType);
		}

		/// <inheritdoc />
		protected override bool ApplyActionCore(string callbackIdentifier, string? args)
		{
			// Every callback goes first to the view, if one exists, and then still to the base
			// handler. Only the base handler's result is returned.
			FormattingWebView?.InvokeModify(callbackIdentifier, args);
			return base.ApplyActionCore(callbackIdentifier, args);
		}

		class FormattingWebViewControl : WebViewControl<Forms.Data.FormattingWebView<DocumentNode>>
		{
			public FormattingWebViewControl(Forms.Data.FormattingWebView<DocumentNode> view)
				: base(view)
			{
			}
			protected override bool IsScriptNode => true;
		}
	}
}
