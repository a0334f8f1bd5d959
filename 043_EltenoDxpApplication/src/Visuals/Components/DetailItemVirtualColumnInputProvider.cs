/*
 * Supplies the source of label virtual columns for an ExpressionDetailItem from the
 * ExpressionColumn service in its context. AvailableColumnsTrigger fires when that service's
 * Column property changes, which tells callers that GetAvailableColumns may now yield a different
 * result.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.VirtualColumns;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.Components
{
	[DoNotUseOutsideAssembly]
	class DetailItemVirtualColumnInputProvider : LabelVirtualColumnInputProvider
	{
		readonly ExpressionDetailItem detailItem;

		public DetailItemVirtualColumnInputProvider(ExpressionDetailItem detailItem)
		{
			Robustness.ValidateArgumentNotNull("detailItem", detailItem);
			this.detailItem = detailItem;
		}

		public override Trigger AvailableColumnsTrigger()
		{
			return Trigger.CreatePropertyTrigger(detailItem.Context.GetService<ExpressionColumn>(), ExpressionColumn.PropertyNames.Column);
		}

		public override IEnumerable<IRowValueProvider> GetAvailableColumns(VirtualColumnProducer producer)
		{
			var expressionColumn = detailItem.Context.GetService<ExpressionColumn>();
			// Yields an empty sequence when the service is missing or has no column.
			if (expressionColumn != null && expressionColumn.Column != null)
			{
				yield return expressionColumn.VirtualColumnsRowValueProvider;
			}
		}
	}
}
