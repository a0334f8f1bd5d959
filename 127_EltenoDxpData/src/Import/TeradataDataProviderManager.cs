/*
 * Adjusts generic schema handling for Teradata connections: it fetches column metadata with a
 * schema and table filter, and it rejects a fixed set of Teradata type names as unsupported.
 */
namespace Elteno.Dxp.Data.Import
{
	internal sealed class TeradataDataProviderManager : DataProviderManager
	{
		/// <summary>
		/// Type names the import treats as unsupported; they are matched whole and
		/// case-insensitively, so "INTERVAL DAY" is not listed and counts as supported.
		/// </summary>
		private static readonly string[] UnsupportedTeradataTypes = new string[]
		{
			"GRAPHIC",
			"INTERVAL MONTH",
			"INTERVAL YEAR",
			"INTERVAL YEAR TO MONTH",
			"PERIOD DATE",
			"PERIOD TIME",
			"PERIOD TIMESTAMP",
			"PERIOD TIMESTAMP WITH TIME ZONE",
			"PERIOD TIME WITH TIME ZONE",
			"TIME WITH TIME ZONE",
			"TIMESTAMP WITH TIME ZONE",
			"VARGRAPHIC"
		};

		public TeradataDataProviderManager(string providerName, System.Data.Common.DbConnection connection)
			: base(providerName, connection)
		{
		}

		public override System.Data.DataTable GetColumns(string tableCatalog, string tableSchema, string tableOrViewName)
		{
			try
			{
				int collectionIndex = MetaDataCollections.IndexOf(TablesMetadataCollection);
				// The array is sized from the tables collection's restriction count. Schema and
				// table go in the third- and second-to-last slots, so with four slots they land at
				// indexes 1 and 2. Every other slot stays null and does not filter.
				string[] restrictions = new string[NumberOfRestrictions[collectionIndex]];
				restrictions[restrictions.Length - 3] = tableSchema;
				restrictions[restrictions.Length - 2] = tableOrViewName;
				return Connection.GetSchema(ColumnsMetadataCollection, restrictions);
			}
			catch (System.ArgumentException ex)
			{
				if (DataProviderManager.Log.IsDebugEnabled)
				{
					DataProviderManager.Log.Debug(Elteno.Dxp.Internal.Utilities.Localization.FormatInvariant("Failed to read column metadata from table or view {0}.", tableOrViewName), ex);
				}
			}
			catch (System.InvalidOperationException ex)
			{
				if (DataProviderManager.Log.IsDebugEnabled)
				{
					DataProviderManager.Log.Debug(Elteno.Dxp.Internal.Utilities.Localization.FormatInvariant("Failed to read column metadata from table or view {0}.", tableOrViewName), ex);
				}
			}
			catch (System.FormatException ex)
			{
				if (DataProviderManager.Log.IsDebugEnabled)
				{
					DataProviderManager.Log.Debug(Elteno.Dxp.Internal.Utilities.Localization.FormatInvariant("Failed to read column metadata from table or view {0}.", tableOrViewName), ex);
				}
			}

			return null;
		}

		public override bool IsSupportedType(object dataType)
		{
			// A null dataType fails validation; otherwise its ToString value is compared, so
			// "timestamp with time zone" is rejected and "TIMESTAMP" is accepted.
			Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("dataType", dataType);
			string value = dataType.ToString();
			return System.Linq.Enumerable.All(
				UnsupportedTeradataTypes,
				unsupported => !unsupported.Equals(value, System.StringComparison.OrdinalIgnoreCase));
		}
	}
}
