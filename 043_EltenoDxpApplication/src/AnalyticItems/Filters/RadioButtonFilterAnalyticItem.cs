/*
 * Snapshots a radio button filter's single value and its AllowAll and ShowNone flags. It adds only
 * a type identifier and the element name "RadioButtonFilter" to
 * SingleValueColumnFilterAnalyticItem, which handles reading, applying and comparison.
 */
using System.Xml;

using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Xml;
using Elteno.Dxp.Application.Filters;

namespace Elteno.Dxp.Application.AnalyticItems.Filters
{
	[DoNotUseOutsideAssembly]
	internal sealed class RadioButtonFilterAnalyticItem : SingleValueColumnFilterAnalyticItem
	{

		public RadioButtonFilterAnalyticItem(IRadioButtonFilter filter) : base(filter)
		{
			
		}
		
		public RadioButtonFilterAnalyticItem(XmlElement xmlElement, DataTableContextItem dataTable) : base(xmlElement, dataTable)
		{
			
		}


		protected override TypeIdentifier TypeId
		{
            get { return Elteno.Dxp.Application.Filters.FilterTypeIdentifiers.RadioButtonFilter; }
		}

		/// <summary>
		/// Since the class is sealed, only another radio button snapshot can be equal. An item
		/// filter snapshot holding the same value is not equal.
		/// </summary>
		internal override bool EqualsExcludingUiName(AnalyticItem otherAnalyticItem)
		{
			if (otherAnalyticItem == null)
				return false;

			if (ReferenceEquals(this, otherAnalyticItem))
				return true;

			return otherAnalyticItem is RadioButtonFilterAnalyticItem && EqualsExcludingUiName((RadioButtonFilterAnalyticItem)otherAnalyticItem);
		}



		protected override void WriteToXmlCore(XmlWriter writer)
		{
			WriteToXmlCore(writer, "RadioButtonFilter");
		}

		/// <summary>
		/// Compares value, AllowAll and ShowNone through the base overload and ignores the UI name.
		/// </summary>
		private bool EqualsExcludingUiName(RadioButtonFilterAnalyticItem other)
		{
			return base.EqualsExcludingUiName(other);
		}


	}
}
