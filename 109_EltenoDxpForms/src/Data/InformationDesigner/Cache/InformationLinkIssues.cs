/*
 * Collects the problems found in an information link as flags plus a list of ids of missing
 * elements, and raises PropertyChanged when one of them changes. HasIssues is true if any flag is
 * set or any id is listed. Setters notify only on an actual change. Clear empties the list and
 * resets the prompt, filter and pivot flags with at most one notification.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.InformationDesigner.Cache
{
	[DoNotUseOutsideAssembly]
	internal sealed class InformationLinkIssues
	{
		private bool isJoinMissing;
		private bool isPivotTransformationInvalid;
		private bool isPromptedColumnMissing;
		private bool isPromptDeviceMissing;
		private bool isFilteredColumnMissing;
		private bool isFilterDeviceMissing;
		/// <summary>
		/// A BindingList, so additions and removals made by callers through MissingElements raise
		/// ListChanged and, through it, PropertyChanged.
		/// </summary>
		private BindingList<Guid> missingElements = new BindingList<Guid>();

		internal InformationLinkIssues()
		{
			missingElements.ListChanged += MissingElements_ListChanged;
		}

		internal event EventHandler PropertyChanged;

		public IList<Guid> MissingElements
		{
			get { return this.missingElements; }
		}

		public bool IsPivotTransformationInvalid
		{
			get { return this.isPivotTransformationInvalid; }
			internal set
			{
				if (this.isPivotTransformationInvalid != value)
				{
					this.isPivotTransformationInvalid = value;
					NotifyPropertyChanged();
				}
			}
		}

		public bool IsJoinMissing
		{
			get { return this.isJoinMissing; }
			internal set
			{
				if (this.isJoinMissing != value)
				{
					this.isJoinMissing = value;
					NotifyPropertyChanged();
				}
			}
		}

		public bool IsPromptedColumnMissing
		{
			get { return isPromptedColumnMissing; }
			internal set
			{
				if (isPromptedColumnMissing != value)
				{
					isPromptedColumnMissing = value;
					NotifyPropertyChanged();
				}
			}
		}

		public bool IsPromptDeviceMissing
		{
			get { return isPromptDeviceMissing; }
			internal set
			{
				if (isPromptDeviceMissing != value)
				{
					isPromptDeviceMissing = value;
					NotifyPropertyChanged();
				}
			}
		}

		public bool IsFilteredColumnMissing
		{
			get { return isFilteredColumnMissing; }
			internal set
			{
				if (isFilteredColumnMissing != value)
				{
					isFilteredColumnMissing = value;
					NotifyPropertyChanged();
				}
			}
		}

		public bool IsFilterDeviceMissing
		{
			get { return isFilterDeviceMissing; }
			internal set
			{
				if (isFilterDeviceMissing != value)
				{
					isFilterDeviceMissing = value;
					NotifyPropertyChanged();
				}
			}
		}

		public bool HasIssues
		{
			get
			{
				return this.isPromptedColumnMissing || this.isFilteredColumnMissing || this.isJoinMissing || this.isFilterDeviceMissing || this.isPivotTransformationInvalid || 
						this.missingElements.Count > 0 || this.isPromptDeviceMissing;
			}
		}

		internal void Clear()
		{
			bool notify = false;

			// Checked before anything is reset, so a notification goes out only if something was
			// actually set.
			if (IsPivotTransformationInvalid || MissingElements.Count > 0 || IsPromptDeviceMissing || IsPromptedColumnMissing || IsFilterDeviceMissing || IsFilteredColumnMissing)
			{
				notify = true;
			}

			// BindingList.Clear raises a Reset, which MissingElements_ListChanged ignores, so
			// listeners hear once, after all flags are reset.
			missingElements.Clear();
			this.isPivotTransformationInvalid = false;
			this.isPromptDeviceMissing = false;
			this.isPromptedColumnMissing = false;
			this.isFilterDeviceMissing = false;
			this.isFilteredColumnMissing = false;

			if (notify) NotifyPropertyChanged();
		}

		private void MissingElements_ListChanged(object sender, ListChangedEventArgs e)
		{
			// Skipping Reset keeps Clear from notifying while the flags still hold their old
			// values; every other list change notifies.
			if (e.ListChangedType == ListChangedType.Reset) return;

			NotifyPropertyChanged();
		}

		private void NotifyPropertyChanged()
		{
			if (PropertyChanged != null) PropertyChanged(this, EventArgs.Empty);
		}
	}
}
