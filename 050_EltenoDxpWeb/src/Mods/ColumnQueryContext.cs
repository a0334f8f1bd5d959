using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Json;


namespace Elteno.Dxp.Web.Mods
{
	/// <summary>
	/// Context for data columns.
	/// </summary>
	internal class ColumnQueryContext : ModQueryContext
	{
		private readonly DataColumn dataColumn;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="dataColumn">Column to query.</param>
		public ColumnQueryContext(DataColumn dataColumn)
		{
			this.dataColumn = dataColumn;
		}

		/// <summary>
		/// Creates a JSON bundle for a data column.
		/// </summary>
		public static JsonBundle ColumnBundle(DataColumn column)
		{
			return new JsonBundle()
			{
				["name"] = column.Name,
				["dataType"] = column.DataType.Name
			};

		}

		/// <inheritdoc/>
		public override Trigger GetTrigger()
		{
			// Visible and Properties are watched even though the bundle holds only name and data
			// type, so the client also refreshes when those change.
			Trigger colTrigger = Trigger.CreatePropertyTrigger(
				dataColumn,
				DataColumn.PropertyNames.Visible,
				DataColumn.PropertyNames.Name,
				DataColumn.PropertyNames.Properties,
				DataColumn.PropertyNames.DataType);

			// Property values live in a separate container, so edits to them need their own
			// sub-tree trigger.
			Trigger propTrigger = Trigger.CreateSubTreeTrigger(
				dataColumn.DataPropertyContainer,
				typeof(DataProperty),
				DataProperty.PropertyNames.Value);
			return Trigger.CreateCompositeTrigger(colTrigger, propTrigger);
		}

		/// <inheritdoc/>
		public override JsonBundle Read()
		{
			return ColumnBundle(dataColumn);
		}
	}
}
