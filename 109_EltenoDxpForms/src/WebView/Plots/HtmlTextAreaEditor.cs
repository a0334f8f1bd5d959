using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Forms.Application;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Forms.Visuals.HtmlTextAreaSupport;

namespace Elteno.Dxp.Forms.WebView.Plots
{
	/// <summary>
	/// Provides an editor class for an <see cref="HtmlTextArea"/>.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class HtmlTextAreaEditor : PopoutForm
	{
		private readonly HtmlTextArea model;
		private readonly Document document;

		// Variables to keep track of if the popup has been closed by the Esc key.
		private bool closedByEscape;

		/// <summary>
		/// Remembered bounds per editor type and model node, shared by all editors for the life of
		/// the process, so a reopened editor comes back where it was left.
		/// </summary>
		private static readonly Dictionary<string, Rectangle> EditorBounds = new Dictionary<string, Rectangle>();
		private ExternalEventManager eventManager;

		protected HtmlTextAreaEditor(System.Windows.Forms.Form owner, HtmlTextArea model)
			: base(owner)
		{
			Robustness.ValidateArgumentNotNull("owner", owner);
			Robustness.ValidateArgumentNotNull("model", model);
			this.model = model;

			// Add events to the external event manager to watch for when the model no longer exists.
			eventManager = new ExternalEventManager();

			Page page = model.Context.GetAncestor<Page>();
			document = model.Context.GetAncestor<Document>();
			// Any change to the visual's content, the page's visuals or the document's pages
			// reruns CheckForClose, so the editor closes once its model is gone from the document.
			eventManager.AddEventHandler(CheckForClose, 
				Trigger.CreateCompositeTrigger(Trigger.CreatePropertyTrigger(model.Visual, Visual.PropertyNames.InternalContent),
				Trigger.CreatePropertyTrigger(page.Visuals, VisualCollection.PropertyNames.Items),
				Trigger.CreatePropertyTrigger(document.Pages, DocumentNodeListBase<Page>.PropertyNames.Items))
				);
		}

		/// <summary>
		/// Use only for UITests i.e. Export controller.
		/// </summary>
		protected HtmlTextAreaEditor()
		{
		}

		/// <summary>
		/// Gets the <see cref="HtmlTextArea"/> model associated to this <see cref="HtmlTextAreaEditor"/>.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal HtmlTextArea Model { get { return model; } }

		/// <summary>
		/// Compares the two input strings after normalizing null to empty string.
		/// </summary>
		/// <param name="a">The first string.</param>
		/// <param name="b">The second string.</param>
		/// <returns>True if the strings are the same; false otherwise.</returns>
		protected static bool IsEqualNullNormalized(string a, string b)
		{
			return string.Equals(a ?? string.Empty, b ?? string.Empty, StringComparison.Ordinal);
		}

		protected override void Dispose(bool disposing)
		{
			// The event manager is disposed after the base form, and it is nulled so a second
			// Dispose call skips it.
			base.Dispose(disposing);
			if (eventManager != null)
			{
				eventManager.Dispose();
				eventManager = null;
			}
		}

		protected override bool CloseOnDeactivate()
		{
			// The editor stays open when it loses focus, unlike the base pop-out.
			return false;
		}

		/// <summary>
		/// Returns true if the content of the editor differs from the underlying model.
		/// </summary>
		protected virtual bool IsModified()
		{
			return false;
		}

	    protected override bool OnEscapeClose()
	    {
	        // Escape discards edits, so the flag makes OnPopoutClosing skip the save prompt.
	        closedByEscape = true;
	        return base.OnEscapeClose();
	    }

	    protected override bool OnPopoutClosing()
	    {
	        if (!closedByEscape)
	        {
	            if (IsModified())
	            {
	                // A detached model has nowhere to save to, so its edits are dropped without
	                // asking.
	                if (Model.IsAttached)
	                {
	                    var result = MessageBoxUtilities.ShowLocalizedQuestion(this,
	                        System.Windows.Forms.MessageBoxButtons.YesNoCancel,
	                        System.Windows.Forms.MessageBoxDefaultButton.Button1,
	                        Resources.HtmlTextAreaEditorSaveChanges);
	                    if (result == System.Windows.Forms.DialogResult.Cancel)
	                    {
	                        // Returning false keeps the editor open.
	                        return false;
	                    }
	                    if (result == System.Windows.Forms.DialogResult.Yes)
	                    {
	                        SaveModel();
	                    }
	                }
	            }
	        }
	        return true;
	    }


	    protected override void PositionOnScreen()
		{
			// The key pairs the editor type with the model's node id, so two editor kinds on the
			// same text area keep separate positions.
			string editorBoundsKey = Localization.FormatInvariant("{0}_{1}", GetType().Name, model.DocumentNodeId);
			Rectangle bounds;
			if (EditorBounds.TryGetValue(editorBoundsKey, out bounds))
			{
				DesktopBounds = bounds;
			}
			else
			{
				base.PositionOnScreen();
			}
			// Handlers are added on each call; each one only stores the current bounds under the
			// same key, so repeats do no harm.
			ResizeEnd += (sender, args) => EditorBounds[editorBoundsKey] = DesktopBounds;
			Move += (sender, args) => EditorBounds[editorBoundsKey] = DesktopBounds;
		}

		/// <summary>
		/// Saves the changes in this editor to the underlying model.
		/// </summary>
		protected virtual void SaveModel()
		{ }

		private void CheckForClose()
		{
			// The model may still be attached but no longer shown by any visual on any page; the
			// editor then closes as well.
			if (model.IsAttached &&
				document.Pages.Any(p => p.Visuals.Any(visual => visual.InternalContent.Equals(model))))
			{
				return;
			}

			Close();
		}
	}
}
