using Google.Apis.Bigquery.v2.Data;

namespace Elteno.Dxp.Data.Adapters.BigQuery
{
	/// <summary>
	/// What the adapter reads from a BigQuery field schema.
	/// </summary>
	internal static class TableFieldSchemaExtensions
	{
		/// <summary>
		/// True for a RECORD (STRUCT) field, i.e. one that holds nested fields.
		/// </summary>
		public static bool HasNestedFields(this TableFieldSchema fieldSchema)
		{
			return fieldSchema.Fields != null && fieldSchema.Fields.Count > 0;
		}
	}
}
