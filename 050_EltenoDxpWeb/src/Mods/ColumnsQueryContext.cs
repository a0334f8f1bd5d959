/*
 * Exposes a data column collection to a mod query. Read turns every column in the collection into
 * a bundle through ColumnQueryContext.ColumnBundle and returns them as one "items" array.
 * GetTrigger combines a property trigger on the collection's Items with a subtree trigger on the
 * Properties of its DataColumn children.
 */
using System.Linq;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Mods
{
	/// <summary>
	/// Context for the columns of a data column collection.
	/// </summary>
	internal class ColumnsQueryContext : ModQueryContext
	{
		private readonly DataColumnCollection dataColumnCollection;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="dataColumnCollection">Column collection to query.</param>
		public ColumnsQueryContext(DataColumnCollection dataColumnCollection)
		{
			this.dataColumnCollection = dataColumnCollection;
		}

		/// <inheritdoc/>
		public override Trigger GetTrigger()
		{
			Trigger colPropTrigger = Trigger.CreateSubTreeTrigger(dataColumnCollection, typeof(DataColumn),
				DataColumn.PropertyNames.Properties);
			// Fires on collection membership changes, while the subtree trigger above covers
			// property changes inside existing columns.
			Trigger colTrigger = Trigger.CreatePropertyTrigger(dataColumnCollection, DataColumnCollection.PropertyNames.Items);
			return Trigger.CreateCompositeTrigger(colTrigger, colPropTrigger);
		}

		/// <inheritdoc/>
		public override JsonBundle Read()
		{
			// The array follows the collection's enumeration order; an empty collection yields an
			// empty "items" array.
			return new JsonBundle().Add("items", dataColumnCollection.Select(ColumnQueryContext.ColumnBundle).ToArray());
		}
	}
}
