/*
 * Snapshots an item filter's single value and its AllowAll and ShowNone flags. All reading,
 * applying and comparison comes from SingleValueColumnFilterAnalyticItem, and the snapshot is
 * written as an "ItemFilter" element.
 */
using System.Xml;

using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Application.AnalyticItems.Filters
{
	[DoNotUseOutsideAssembly]
	internal sealed class ItemFilterAnalyticItem : SingleValueColumnFilterAnalyticItem
	{
		public ItemFilterAnalyticItem(Elteno.Dxp.Application.Filters.IItemFilter filter) : base(filter)
		{

		}
		
		public ItemFilterAnalyticItem(XmlElement xmlElement, DataTableContextItem dataTable) : base(xmlElement, dataTable)
		{
			
		}
		
		protected override TypeIdentifier TypeId
		{
			get { return Elteno.Dxp.Application.Filters.FilterTypeIdentifiers.ItemFilter; }
		}
		
		/// <summary>
		/// Because the class is sealed, the type test matches only other item filter snapshots.
		/// Those are then compared on value and flags through the base overload.
		/// </summary>
		internal override bool EqualsExcludingUiName(AnalyticItem otherAnalyticItem)
		{
			if (otherAnalyticItem == null)
				return false;

			if (ReferenceEquals(this, otherAnalyticItem))
				return true;

			return otherAnalyticItem is ItemFilterAnalyticItem && EqualsExcludingUiName((ItemFilterAnalyticItem)otherAnalyticItem);
		}
		
		protected override void WriteToXmlCore(XmlWriter writer)
		{
			WriteToXmlCore(writer, "ItemFilter");
		}
		
		/// <summary>
		/// base resolves to the overload that takes SingleValueColumnFilterAnalyticItem, so value,
		/// AllowAll and ShowNone are compared and the UI name is not.
		/// </summary>
		private bool EqualsExcludingUiName(ItemFilterAnalyticItem other)
		{
			return base.EqualsExcludingUiName(other);
		}
	}
}
