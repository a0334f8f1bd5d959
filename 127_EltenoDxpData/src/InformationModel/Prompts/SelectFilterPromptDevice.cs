using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.InformationModel.Prompts
{
	/// <summary>
	/// Represents a prompt device that obtain qualitative data for a filter expression
	/// by allowing the user to select from a set of allowed values.
	/// </summary>
	internal abstract class SelectFilterPromptDevice : PromptDeviceBase
	{
		private IList allValues;
		private IndexSet selection;

		/// <summary>
		/// Gets the list of all allowed values.
		/// </summary>
		public IList AllValues
		{
			get { return allValues; }
			protected set { allValues = value; }
		}

		/// <summary>
		/// Gets and sets the selected item indices; an empty set if nothing has been selected.
		/// </summary>
		public IndexSet Selection
		{
			get
			{
				if (selection == null)
				{
					// A fresh empty set is returned on each call, so adding to it before a
					// selection is assigned is lost.
					return new IndexSet(0, false);
				}
				return selection;
			}
			set
			{
				selection = value;
				SetDataChanged(false);
			}
		}

		/// <summary>
		/// Initializes a new instance of the SelectFilterPromptDevice class.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal SelectFilterPromptDevice(PromptDeviceFactoryBase factory) : base(factory)
		{
		}

		public string FormatItem(Object item)
		{
			return FormatValue(item);
		}

		public override bool IsFilterPrompt
		{
			get { return true; }
		}

		public override bool IsValid
		{
			get
			{
				if (Mandatory && Selection.Count == 0)
				{
					return false;
				}
				// A MaxSelections of zero or less means no limit.
				if (MaxSelections > 0 && Selection.Count > MaxSelections)
				{
					return false;
				}
				return true;
			}
		}

		public override bool IsValidFilter
		{
			// An empty selection is still a filter when it only asks for nulls.
			get { return Selection.Count > 0 || IncludeNullCondition; }
		}
	}
}
