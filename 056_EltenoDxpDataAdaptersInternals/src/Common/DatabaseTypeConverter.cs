using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using Elteno.Dxp.Data.Access;
using log4net;

namespace Elteno.Dxp.Data.Adapters.Internals.Common {
	using DataTable = System.Data.DataTable;
	using DataRow = System.Data.DataRow;
	/// <summary>
	/// Converts the external data type of a column to a <see cref="DataValueType"/>. A subclass
	/// handles the types it knows; any other type falls back to the .NET type that the
	/// connection's provider reports for the type name (see <see cref="InitNetMapping"/>).
	/// </summary>
	internal abstract class DatabaseTypeConverter {
		private readonly ILog logger;
		private readonly Dictionary<string, Type> netMapping = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Initializes a new instance of this type.
		/// </summary>
		/// <param name="logger">The logger to track attempted conversions in.</param>
		protected DatabaseTypeConverter(ILog logger) {
			this.logger = logger;
		}

		/// <summary>
		/// Reads the provider's data types of the connection (its "DataTypes" schema collection),
		/// giving the .NET type of each type name.
		/// </summary>
		/// <param name="connection">An open connection.</param>
		public void InitNetMapping(DbConnection connection) {
			DataTable dataTypes = connection.GetSchema(DbMetaDataCollectionNames.DataTypes);
			foreach (DataRow row in dataTypes.Rows) {
				string typeName = row[DbMetaDataColumnNames.TypeName] as string;
				string dataType = row[DbMetaDataColumnNames.DataType] as string;
				Type type = dataType == null ? null : Type.GetType(dataType, false);
				if (!string.IsNullOrEmpty(typeName) && type != null) {
					netMapping[typeName] = type;
				}
			}
		}

		/// <summary>
		/// Converts the external data type of a column.
		/// </summary>
		/// <param name="metadata">The column's metadata.</param>
		/// <returns>The data value type, or <c>null</c> when the type cannot be converted.</returns>
		public DataValueType Convert(MetadataInfo metadata) {
			DataValueType type;
			if (TryConvert(metadata, out type)) {
				return type;
			}

			Type netType;
			if (metadata.ExternalDataType != null && netMapping.TryGetValue(metadata.ExternalDataType, out netType)) {
				try {
					type = DataValueType.FromType(netType);
					logger.DebugFormat(CultureInfo.InvariantCulture, "Column '{0}' in table '{1}' of type '{2}' maps through the .NET type {3} to {4}.", metadata.ColumnName, metadata.TableName, metadata.ExternalDataType, netType, type.TypeName);
					return type;
				} catch (ArgumentException) {
					// A .NET type with no data value type is not convertible; reported below.
				}
			}

			logger.DebugFormat(CultureInfo.InvariantCulture, "Column '{0}' in table '{1}' has the type '{2}' which cannot be converted.", metadata.ColumnName, metadata.TableName, metadata.ExternalDataType);
			return null;
		}

		/// <summary>
		/// Tries to convert a value.
		/// </summary>
		/// <param name="metadata">The metadata to convert.</param>
		/// <param name="type">A <see cref="DataValueType"/> instance.</param>
		/// <returns><c>true</c> on success, <c>false</c> otherwise.</returns>
		protected abstract bool TryConvert(MetadataInfo metadata, out DataValueType type);
	}
}
