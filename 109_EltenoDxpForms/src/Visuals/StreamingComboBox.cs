/*
 * Wraps a drop-down-list ComboBox whose items are rebuilt each time a new streaming result
 * arrives, while keeping the user's selection. The base class offers a disposable handle that
 * marks programmatic updates, so the selection handler ignores them. Every rebuild puts a default
 * item first. Before data arrives, the list shows the default item, the selected entry if there is
 * one, and a please-wait text. Afterwards it shows the default item, the selected entry if it is
 * missing from the data, and then the result's entries. The expected order is Initialize, then
 * OnNewResult and SetSelectedEntry as results arrive, OnEnterProgress to restart, and UnInitialize
 * before reuse.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.JetBrainsAnnotations;
using Elteno.Dxp.Forms.Properties;

namespace Elteno.Dxp.Forms.Visuals
{
	internal class StreamingComboBox
		: UserControl
	{
		private bool isUpdating;
		private IContainer components;
		private ComboBox comboBox;

		public StreamingComboBox()
		{
			InitializeComponent();
		}

		public ComboBox BackingComboBox
		{
			get { return comboBox; }
		}

		protected bool IsUpdating
		{
			get { return isUpdating; }
		}

		protected IDisposable BeginUpdate()
		{
			return new UpdatingHandle(this);
		}

		protected override void Dispose
			(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			var resources = new ComponentResourceManager(typeof(StreamingComboBox));
			comboBox = new ComboBox();
			SuspendLayout();
			resources.ApplyResources(comboBox, "comboBox");
			comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			comboBox.FormattingEnabled = true;
			comboBox.Name = "comboBox";
			resources.ApplyResources(this, "$this");
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add(comboBox);
			Name = "StreamingComboBox";
			ResumeLayout(false);
		}

		private class UpdatingHandle : IDisposable
		{
			private readonly StreamingComboBox streamingComboBox;
			private Internal.DisposeTracker disposeTracker;

			public UpdatingHandle(StreamingComboBox streamingComboBox)
			{
				disposeTracker = Internal.DisposeTrackerLog<StreamingComboBox.UpdatingHandle>.CreateDisposeTracker();
				this.streamingComboBox = streamingComboBox;
				// The flag stays set for the lifetime of the handle;
				// OnBackingComboBoxSelectedIndexChanged ignores changes while it is set.
				this.streamingComboBox.isUpdating = true;
			}
	
			public void Dispose()
			{
				Internal.DisposeTracker.DisposeAndClear(ref disposeTracker);
				streamingComboBox.isUpdating = false;
			}
		}
	}

	internal abstract class StreamingComboBox<TEntry, TEntryColl>
		: StreamingComboBox
		where TEntryColl : StreamingComboBoxValues<TEntry>
	{
		private bool comboBoxHasPendingUpdate;
		private bool isComboBoxDropDownShown;
		private bool isInitialized; 
		private TEntry selectedEntry;
		private string selectedEntryDisplayValue;
		private TEntryColl entries;

		public class StreamingComboBoxItem
		{
			private readonly TEntry entry;
			private readonly string title;

			public StreamingComboBoxItem(TEntry entry, string title)
			{
				this.entry = entry;
				this.title = title;
			}

			public TEntry Entry { get { return entry; } }
			/// <summary>
			/// Read through DisplayMember = "Title", so this is the text the combo box shows.
			/// </summary>
			[UsedImplicitly]
			public string Title { get { return title; } }
		}

		protected StreamingComboBox()
		{
			isComboBoxDropDownShown = false;
			selectedEntry = default(TEntry);
			selectedEntryDisplayValue = null;
			entries = default(TEntryColl);

			BackingComboBox.DisplayMember = "Title";

			BackingComboBox.DropDown += OnBackingComboBoxDropDownShown;
			BackingComboBox.DropDownClosed += OnBackingComboBoxDropDownClosed;
			BackingComboBox.SelectedIndexChanged += OnBackingComboBoxSelectedIndexChanged;
		}

		/// <summary>
		/// Fired when the user changes the selected item in the combo box
		/// </summary>
		public event EventHandler SelectedItemChanged;

		/// <summary>
		/// Fired when the items in the combo box change.
		/// </summary>
		public event EventHandler ItemsUpdated;

		public TEntry SelectedEntry
		{
			get { return selectedEntry; }
		}

		internal TEntryColl Entries
		{
			get { return entries; }
		}

		/// <summary>
		/// This method must be called before the user can interact with the ComboBox.
		/// </summary>
		public void Initialize()
		{
			// Set before the rebuild; until then the selection and drop-down-closed handlers
			// return early.
			isInitialized = true;
			UpdateComboBoxWhenNotUpToDate();
		}

		/// <summary>
		/// This method must be called before entering the progress bar.
		/// </summary>
		public void OnEnterProgress()
		{
			if (entries != null)
			{
				entries.Dispose();
				entries = default(TEntryColl);
			}
			// Shows the placeholder list while results are computed; the selected entry is kept
			// and shown at index 1.
			using (BeginUpdate())
			{
				UpdateComboBoxWhenNotUpToDate();
			}
		}

		/// <summary>
		/// Update the ComboBox when we know for sure that it is not
		/// up-to-date. We don't know for sure that the entries are not
		/// up-to-date, so we can't UpdateComboBox().
		/// </summary>
		public void UpdateComboBoxWhenNotUpToDate()
		{
			// For example, with no selection the list is [default, please-wait] at index 0; with a
			// selection it is [default, selected, please-wait] at index 1. The please-wait text is
			// a plain string, so choosing it is undone by the selection handler.
			BackingComboBox.Items.Clear();
			BackingComboBox.Items.Add(new StreamingComboBoxItem(default(TEntry), DefaultItemText));
			if (selectedEntry == null)
			{
				BackingComboBox.SelectedIndex = 0;
			}
			else
			{
				var selectedItem = new StreamingComboBoxItem(selectedEntry, selectedEntryDisplayValue);
				BackingComboBox.Items.Add(selectedItem);
				BackingComboBox.SelectedIndex = 1;
			}
			BackingComboBox.Items.Add(Elteno.Dxp.Forms.Properties.Resources.UpdatingListPleaseWait);
		}

		/// <summary>
		/// Sets the selected <paramref name="entry"/>.
		/// </summary>
		/// <param name="entry">The new selected entry.</param>
		/// <param name="displayValue">The textual representation of the selected entry.</param>
		public void SetSelectedEntry(TEntry entry, string displayValue)
		{
			selectedEntry = entry;
			selectedEntryDisplayValue = displayValue;
			// The list is rebuilt under an update handle, so SelectedItemChanged is not raised for
			// this programmatic change.
			using (BeginUpdate())
				UpdateComboBox();
		}

		/// <summary>
		/// This method must be called after leaving the progress bar, in case
		/// the instance will be reused.
		/// </summary>
		public void UnInitialize()
		{
			isInitialized = false;
			if (entries != null)
			{
				entries.Dispose();
				entries = default(TEntryColl);
			}
			// The selected entry is kept, so a later Initialize shows it again.
			BackingComboBox.Items.Clear();
		}

		internal void OnNewResult(TEntryColl newEntries)
		{
			var newItems = newEntries.Items;
			// No items yet: the new object is disposed and the current entries stay in use.
			if (null == newItems)
			{
				newEntries.Dispose();
				return;
			}

			// The new entries are owned from here on; the old ones are disposed when this block
			// ends.
			using (var ownedOldEntries = entries)
			{
				entries = newEntries;
				bool oldEntriesNotEmpty = ownedOldEntries != null;
				using (BeginUpdate())
				{
					// While the list is open, a later result only sets a pending flag so the items
					// do not change under the user; the first result is always applied. Passing
					// oldEntriesNotEmpty marks every later result as streaming, so a selection
					// missing from it is kept.
					if (isComboBoxDropDownShown && oldEntriesNotEmpty)
					{
						comboBoxHasPendingUpdate = true;
					}
					else
					{
						comboBoxHasPendingUpdate = false;
						UpdateComboBox(newItems, oldEntriesNotEmpty);
					}
				}
			}
			// Raised even when the combo box rebuild was deferred.
			if (ItemsUpdated != null)
			{
				ItemsUpdated(this, EventArgs.Empty);
			}
		}

		protected override void Dispose
			(bool disposing)
		{
			if (disposing && entries != null)
			{
				entries.Dispose();
				entries = default(TEntryColl);
			}
			base.Dispose(disposing);
		}

		private void OnBackingComboBoxDropDownClosed
			(object sender, EventArgs args)
		{
			if (!isInitialized)
				return;

			isComboBoxDropDownShown = false;
			if (comboBoxHasPendingUpdate)
			{
				comboBoxHasPendingUpdate = false;
				if (entries != null)
				{
					// We intentionally read the same value again in case a new result
					// has been stored.
					var newItems = entries.Items;
					if (null != newItems)
					{
						// The item still shown is captured as the selection before the rebuild
						// clears the list.
						var streamingComboBoxItem = BackingComboBox.SelectedItem as StreamingComboBoxItem;
						selectedEntry = streamingComboBoxItem == null ? default(TEntry) : streamingComboBoxItem.Entry;
						selectedEntryDisplayValue = streamingComboBoxItem == null ? null : streamingComboBoxItem.Title;
						using (BeginUpdate())
							UpdateComboBox(newItems, true);
					}
				}
			}
		}

		private void OnBackingComboBoxDropDownShown
			(object sender, EventArgs args)
		{
			isComboBoxDropDownShown = true;
		}

		private void OnBackingComboBoxSelectedIndexChanged
			(object sender, EventArgs e)
		{
			if (!isInitialized)
				return;
			if (IsUpdating)
				return;
			
			var item =
				BackingComboBox.SelectedItem as StreamingComboBoxItem;
			if (item == null)
			{
				// A non-item such as the please-wait text snaps back to the default item (0) or to
				// the kept selection (1).
				var index = selectedEntry == null ? 0 : 1;
				BackingComboBox.SelectedIndex = index;
				return;
			}
			selectedEntry = item.Entry;
			selectedEntryDisplayValue = item.Title;

			if (SelectedItemChanged != null)
			{
				SelectedItemChanged(this, EventArgs.Empty);
			}
		}

		private void UpdateComboBox()
		{
			// Before any result this falls back to the placeholder list; otherwise it does a
			// non-streaming rebuild, so ClearSelectedForNonStreamingUpdates applies.
			if (entries == null)
			{
				UpdateComboBoxWhenNotUpToDate();
				return;
			}

			var newItems = entries.Items;
			UpdateComboBox(newItems, false);
		}

		private void UpdateComboBox(List<KeyValuePair<TEntry, string>> items, bool isStreaming)
		{
			BackingComboBox.Items.Clear();

			var nullItem = new StreamingComboBoxItem(default(TEntry), DefaultItemText);
			BackingComboBox.Items.Add(nullItem);

			// Index 0 is the default item, so a match at position i in items is shown at i + 1.
			int selectedEntryIndex = 0;

			if (selectedEntry != null)
			{
				for (int index = 0; index < items.Count; index++)
				{
					var keyValuePair = items[index];
					if (keyValuePair.Key.Equals(selectedEntry))
					{
						selectedEntryIndex = index + 1;
						break;
					}
				}
				// For example, items [A, B] with B selected give index 2. If the selection is
				// missing, a non-streaming update may reset it to the default item; otherwise it
				// is inserted at index 1, ahead of all entries, and selected there.
				if (selectedEntryIndex == 0)
				{
					if (!isStreaming && ClearSelectedForNonStreamingUpdates)
					{
						selectedEntry = default(TEntry);
						selectedEntryDisplayValue = null;
					}
					else
					{
						var selectedItem = new StreamingComboBoxItem(selectedEntry, selectedEntryDisplayValue);
						BackingComboBox.Items.Add(selectedItem);
						selectedEntryIndex = 1;
					}
				}
			}

			foreach (var keyValuePair in items)
			{
				var entry = keyValuePair.Key;
				var title = keyValuePair.Value;
				var item = new StreamingComboBoxItem(entry, title);
				BackingComboBox.Items.Add(item);
			}
			BackingComboBox.SelectedIndex = selectedEntryIndex;
		}

		/// <summary>
		/// Whether a selection missing from a non-streaming rebuild is dropped instead of kept as
		/// an extra item.
		/// </summary>
		protected abstract bool ClearSelectedForNonStreamingUpdates { get; }
		/// <summary>
		/// Text of the first item, whose entry is the default value.
		/// </summary>
		protected abstract string DefaultItemText { get; }
	}

	internal abstract class StreamingComboBoxValues<TEntry>
		: IDisposable
	{
		public abstract void Dispose();
		/// <summary>
		/// Pairs of entry and display text; null means no data yet, and OnNewResult then disposes
		/// the object.
		/// </summary>
		public abstract List<KeyValuePair<TEntry, string>> Items { get; }
	}
}
