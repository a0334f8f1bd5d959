using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Elteno.Dxp.Application.AnalyticItems;
using Elteno.Dxp.Automation.Framework;
using Elteno.Dxp.Automation.Tasks.Tasks;
using Elteno.Dxp.Automation.Tasks.Views.Properties;
using Elteno.Dxp.Automation.Tasks.Views.SubControls;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application;

namespace Elteno.Dxp.Automation.Tasks.Views
{
	/// <summary>
	/// Represent the UI part of the "apply bookmark" task.
	/// </summary>
	[DoNotUseOutsideAssembly]
    internal class ApplyBookmarkControl : BaseTasksControl
	{
		private readonly ApplyBookmark model;
		private bool populatingBookmarks;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox BookmarkComboBox;
		private InformationErrorProvider errorProvider;

		/// <summary>
		/// Used by the designer only. Do not use.
		/// </summary>
		internal ApplyBookmarkControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ApplyBookmarkControl"/> class that
		/// is displaying and editing the provided <paramref name="model"/>.
		/// </summary>
		/// <param name="model">The model this control will edit.</param>
        public ApplyBookmarkControl(ApplyBookmark model)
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
			PopulateBookmarkComboBox();
		}

		#region Event handlers

		protected override void AddEventsCore()
		{
			base.AddEventsCore();

			// Every handler added here must be removed in RemoveEventsCore, which looks the
			// bookmark service up again.
			EditingContext.Application.DocumentChanged += OnDocumentChanged;

			var bookmarkManager = AnalysisServices.GetService<BookmarkManager>();
			if (bookmarkManager != null)
				bookmarkManager.BookmarksChanged += BookmarksChanged;
		}

		protected override void RemoveEventsCore()
		{
			// EditingContext can already be null when events are removed, for example during
			// teardown.
			if (EditingContext != null)
            {
                EditingContext.Application.DocumentChanged -= OnDocumentChanged;
            }

			var bookmarkManager = AnalysisServices.GetService<BookmarkManager>();
			if (bookmarkManager != null)
                bookmarkManager.BookmarksChanged -= BookmarksChanged;

			base.RemoveEventsCore();
		}

		private void BookmarksChanged(object sender, EventArgs e)
		{
			PopulateBookmarkComboBox();
		}

        private void OnDocumentChanged(object sender, DocumentChangedEventArgs e)
		{
			PopulateBookmarkComboBox();
		}

		#endregion

		/// <summary>
		/// Fill and set the values of the ApplyBookmark bookmarks ComboBox.
		/// </summary>
		private void PopulateBookmarkComboBox()
		{
			// Raised for the whole refill so that the SelectedIndexChanged events fired by Clear,
			// AddRange and the SelectedIndex assignment do not write back to the model.
			populatingBookmarks = true;
			// Stays -1 when nothing matches; it is then replaced by the appended unknown entry or
			// by the "none" entry at index 0.
			var selectedIndex = -1;
			var items = new List<object>();
			String errorMessage = null;

            if (EditingContext.Application.Document != null)
			{
				// The "none" entry always sits at index 0 and carries Guid.Empty, which is what
				// later triggers the "not selected" error.
				items.Add(new BookmarkSelection(Guid.Empty, Resources.None));
				var manager = AnalysisServices.GetService<BookmarkManager>();
				if (manager != null)
				{
					// Analysis-level bookmarks are listed before the document's own; if an id
					// appears in both, the later match wins the selection.
					foreach (var bookmark in manager.GetBookmarks())
					{
						items.Add(new BookmarkSelection(bookmark.Id, bookmark.Name));
						if (bookmark.Id == model.BookmarkId)
							selectedIndex = items.Count - 1;
					}
				}
                foreach (var bookmark in EditingContext.Application.Document.Bookmarks)
				{
					items.Add(new BookmarkSelection(bookmark.Id, bookmark.DisplayName));
					if (bookmark.Id == model.BookmarkId)
						selectedIndex = items.Count - 1;
				}
				// A saved id that no longer exists is kept as an extra "unknown" entry, so
				// refilling the list never silently changes the model's choice.
				if (model.BookmarkId != Guid.Empty && selectedIndex == -1)
				{
					items.Add(new BookmarkSelection(model.BookmarkId, Resources.UnknownBookmark));
					selectedIndex = items.Count - 1;
				}
				if (items.Count > 0 && selectedIndex == -1)
					selectedIndex = 0;
			}
			else
			{
				errorMessage = Resources.CannotShowBookmarks;
			}

			// The list is built before this point so that only the control updates need to run on
			// the UI thread.
			MethodInvoker del = () =>
				{
					BookmarkComboBox.Items.Clear();
					if (items.Count > 0)
					{
						BookmarkComboBox.Enabled = true;
						BookmarkComboBox.Items.AddRange(items.ToArray());
						BookmarkComboBox.SelectedIndex = selectedIndex;
						// Index 0 is the "none" entry, so landing there is reported as no bookmark
						// chosen.
						if (selectedIndex == 0)
						{
							errorMessage = Resources.BookmarkNotSelected;
						}
					}
					else
					{
						BookmarkComboBox.Enabled = false;
					}

					errorProvider.SetError(label1, errorMessage);
				};

			// Bookmark and document events may arrive on another thread; Invoke is synchronous, so
			// the flag below is cleared only after the combo box has been refilled.
			if (InvokeRequired)
			{
				Invoke(del);
			}
			else
				del();
			populatingBookmarks = false;
		}

		/// <summary>
		/// Handles changing bookmark to apply by user.
		/// </summary>
		private void BookmarkComboBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			// The error marker is refreshed before the early return so it stays correct during a
			// refill as well.
			var selectedItem = BookmarkComboBox.SelectedItem as BookmarkSelection;
			errorProvider.SetError(label1,
				selectedItem == null || selectedItem.BookmarkId == Guid.Empty ? Resources.BookmarkNotSelected : null);

			// Selections made by code during a refill or a model update are not saved back.
			if (IsUpdating || populatingBookmarks)
				return;

			if (selectedItem != null)
				SaveChangesAndNotify(model,
					editModel => { editModel.BookmarkId = selectedItem.BookmarkId; });
		}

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ApplyBookmarkControl));
            this.label1 = new System.Windows.Forms.Label();
            this.BookmarkComboBox = new System.Windows.Forms.ComboBox();
            this.errorProvider = new Elteno.Dxp.Automation.Tasks.Views.SubControls.InformationErrorProvider(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
            //
            // label1
            //
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            //
            // BookmarkComboBox
            //
            resources.ApplyResources(this.BookmarkComboBox, "BookmarkComboBox");
            this.BookmarkComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.BookmarkComboBox.FormattingEnabled = true;
            this.BookmarkComboBox.Name = "BookmarkComboBox";
            this.BookmarkComboBox.SelectedIndexChanged += new System.EventHandler(this.BookmarkComboBoxSelectedIndexChanged);
            //
            // errorProvider
            //
            this.errorProvider.ContainerControl = this;
            //
            // ApplyBookmarkControl
            //
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.BookmarkComboBox);
            this.Controls.Add(this.label1);
            this.Name = "ApplyBookmarkControl";
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
		}

		#region Private classes

		/// <summary>
		/// Represents a bookmark. Used for the items in the ComboBox and displays the bookmark name in the ComboBox.
		/// </summary>
		private class BookmarkSelection
		{
            /// <summary>
            /// ToString returns this text so the combo box shows the name while the item keeps its
            /// id.
            /// </summary>
            readonly string displayName;

			public BookmarkSelection(Guid bookmarkId, string displayName)
			{
				BookmarkId = bookmarkId;
				this.displayName = displayName;
			}

			/// <summary>
			/// Gets the Guid of this bookmark.
			/// </summary>
			public Guid BookmarkId { get; private set; }

			/// <summary>
			/// Returns the bookmark name for display purposes.
			/// </summary>
			public override string ToString()
			{
				return displayName;
			}
		}

		#endregion
	}
}
