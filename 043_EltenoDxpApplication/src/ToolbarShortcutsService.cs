/*
 * Keeps the ordered toolbar shortcut ids in memory, loaded from ApplicationPreferences by
 * Initialize, which must run before the other members because the list starts null. Adding,
 * moving, removing and resetting change the list under threadLock, write it back to preferences
 * only when customization is allowed, and then raise VisibleToolsSet with the list. Moving and
 * removing change nothing unless the id at the given position matches.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application
{
	internal class ToolbarShortcutsService
	{
		internal delegate void VisibleToolsSetHandler(object sender, VisibleToolsSetEventArgs e);

		internal class VisibleToolsSetEventArgs : EventArgs
		{
			public VisibleToolsSetEventArgs(List<PreferenceIds.InternalId> tools)
			{
				Tools = tools;
			}

			public List<PreferenceIds.InternalId> Tools { get; }
		}

		internal event VisibleToolsSetHandler VisibleToolsSet;
		private ApplicationPreferences applicationPreferences;
		private List<PreferenceIds.InternalId> toolbarShortcuts;
		private bool allowCustomizableToolbar;

		private readonly object threadLock = new object();

		public virtual void AddTool(PreferenceIds.PublicId publicId, int position)
		{
			Robustness.ValidateArgumentNotNull("publicId", publicId);
			// Count itself is a valid position and appends: with three entries, positions 0 to 3
			// are accepted.
			Robustness.ValidateArgumentRange("position", 0, toolbarShortcuts.Count, position);

			var internalId = publicId.ToInternal();

			lock (threadLock)
			{
				toolbarShortcuts.Insert(position, internalId);
				UpdatePreferenceValue();
			}

			InvokeVisibleToolsSetEvent();
		}

		public ReadOnlyCollection<PreferenceIds.InternalId> GetVisibleTools()
		{
			lock (threadLock)
			{
				// AsReadOnly wraps the live list without copying, so later edits show through the
				// view, but a list replaced by ResetTools or Initialize does not.
				return toolbarShortcuts.AsReadOnly();
			}
		}

		public virtual void MoveTool(PreferenceIds.PublicId publicId, int position, int oldPosition)
		{
			Robustness.ValidateArgumentNotNull("publicId", publicId);
			Robustness.ValidateArgumentRange("position", 0, toolbarShortcuts.Count - 1, position);
			Robustness.ValidateArgumentRange("oldPosition", 0, toolbarShortcuts.Count - 1, oldPosition);

			var internalId = publicId.ToInternal();

			bool match;

			lock (threadLock)
			{
				// Moving is a removal followed by an insert at the new index: with [A, B, C],
				// moving A from 0 to 2 gives [B, C] and then [B, C, A].
				match = toolbarShortcuts[oldPosition] == internalId;

				if (match)
				{
					toolbarShortcuts.RemoveAt(oldPosition);
					toolbarShortcuts.Insert(position, internalId);
					UpdatePreferenceValue();
				}
			}

			if (match)
			{
				InvokeVisibleToolsSetEvent();
			}
		}

		public virtual void RemoveTool(PreferenceIds.PublicId publicId, int position)
		{
			Robustness.ValidateArgumentNotNull("publicId", publicId);
			Robustness.ValidateArgumentRange("position", 0, toolbarShortcuts.Count - 1, position);

			var internalId = publicId.ToInternal();

			bool match;

			lock (threadLock)
			{
				match = toolbarShortcuts[position] == internalId;

				if (match)
				{
					toolbarShortcuts.RemoveAt(position);
					UpdatePreferenceValue();
				}
			}

			if (match)
			{
				InvokeVisibleToolsSetEvent();
			}
		}

		public virtual void ResetTools()
		{
			// Resetting does nothing, and raises no event, when customization is off.
			if (!allowCustomizableToolbar)
			{
				return;
			}

			lock (threadLock)
			{
				// The stored value is cleared before reloading, so the list is rebuilt from
				// preferences after the clear.
				ResetPreference();
				toolbarShortcuts = GetPreferenceValue();
			}

			InvokeVisibleToolsSetEvent();
		}

		internal void Initialize(ApplicationPreferences applicationPreferences, bool allowCustomizableToolbar)
		{
			Robustness.ValidateArgumentNotNull("applicationPreferences", applicationPreferences);

			lock (threadLock)
			{
				this.allowCustomizableToolbar = allowCustomizableToolbar;
				this.applicationPreferences = applicationPreferences;
				toolbarShortcuts = GetPreferenceValue();
			}
		}

		private List<PreferenceIds.InternalId> GetPreferenceValue()
		{
			return applicationPreferences.GetToolbarShortcuts(!allowCustomizableToolbar).ToList();
		}

		private void InvokeVisibleToolsSetEvent()
		{
			// Copying the delegate first stops an unsubscribe between the null check and the call
			// from causing a null reference; handlers run while threadLock is held and receive the
			// live list, not a copy.
			var localEvent = VisibleToolsSet;

			lock (threadLock)
			{
				if (localEvent != null)
				{
					localEvent(this, new VisibleToolsSetEventArgs(toolbarShortcuts));
				}
			}
		}

		private void ResetPreference()
		{
			applicationPreferences.ToolbarShortcuts = null;
		}

		private void UpdatePreferenceValue()
		{
			// With customization off, edits stay in memory only and are not saved to preferences.
			if (allowCustomizableToolbar)
			{
				applicationPreferences.ToolbarShortcuts = toolbarShortcuts;
			}
		}
	}
}
