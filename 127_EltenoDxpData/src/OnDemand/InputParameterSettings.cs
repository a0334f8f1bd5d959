/*
 * Holds the settings of one on-demand input parameter as strings, taken from an InputParameter's
 * Settings or from ResultProperties, and carries them through binary serialization and back into
 * ResultProperties. Name and ParameterType are always read. The other keys are optional and stay
 * null when absent. The distinct flag uses the key "Distinct" in settings and result properties
 * but "DistinctValues" in serialized data, and it is only read from data persisted at version 17.0
 * or later.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Framework.Persistence;
using System.Security.Permissions;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.OnDemand {
	/// <summary>
	/// Represents a data function input parameter that is contributed from a marking, document or input marking,
	/// </summary>
	[DoNotUseOutsideAssembly]
	[Serializable]
	[PersistenceVersion(17, 0)]
	class InputParameterSettings : ISerializable {
		private const string NameKey = "Name";
		/// <summary>
		/// Fields never change after construction; values stay as strings, and only
		/// GetParameterType parses one.
		/// </summary>
		private readonly String name;
		private readonly String parameterType;
		private readonly String parameterName;
		private readonly String procedureId;
		private readonly String procedureName;
		private readonly String columnIds;
		private readonly String columnNames;
		private readonly String filterRelation;
		private readonly String includeNull;
		private readonly String distinctValues;
		
		public InputParameterSettings(InputParameter parameter) {
			name = parameter.Name;
			// Read with the indexer rather than TryGetValue, so ParameterType is required here
			// while the following keys are optional.
			parameterType = parameter.Settings["ParameterType"];

			parameter.Settings.TryGetValue("ParameterName", out parameterName);
			parameter.Settings.TryGetValue("ProcedureId", out procedureId);
			parameter.Settings.TryGetValue("ProcedureName", out procedureName);
			parameter.Settings.TryGetValue("ColumnIds", out columnIds);
			parameter.Settings.TryGetValue("ColumnNames", out columnNames);
			parameter.Settings.TryGetValue("FilterRelation", out filterRelation);
			parameter.Settings.TryGetValue("IncludeNull", out includeNull);
			parameter.Settings.TryGetValue("Distinct", out distinctValues);
		}

		/// <summary>
		/// Mirrors CreateResultProperties: Name and ParameterType are cast directly, and each
		/// optional key missing from the properties becomes null.
		/// </summary>
		public InputParameterSettings(ResultProperties properties) {
			name = (String) properties.GetProperty(NameKey);
			parameterType = (String) properties.GetProperty("ParameterType");
			parameterName = GetPropertyIfExists(properties, "ParameterName");
			procedureId = GetPropertyIfExists(properties, "ProcedureId");
			procedureName = GetPropertyIfExists(properties, "ProcedureName");
			columnIds = GetPropertyIfExists(properties, "ColumnIds");
			columnNames = GetPropertyIfExists(properties, "ColumnNames");
			filterRelation = GetPropertyIfExists(properties, "FilterRelation");
			includeNull = GetPropertyIfExists(properties, "IncludeNull");
			distinctValues = GetPropertyIfExists(properties, "Distinct");
		}
		
		/// <summary>
		/// Every key except the distinct flag is read unconditionally; for data persisted before
		/// version 17.0, distinctValues stays null.
		/// </summary>
		private InputParameterSettings(SerializationInfo info, StreamingContext context) {
			name = info.GetString(NameKey);
			parameterType = info.GetString("ParameterType");
			parameterName = info.GetString("ParameterName");
			procedureId = info.GetString("ProcedureId");
			procedureName = info.GetString("ProcedureName");
			columnIds = info.GetString("ColumnIds");
			columnNames = info.GetString("ColumnNames");
			filterRelation = info.GetString("FilterRelation");
			includeNull = info.GetString("IncludeNull");
			if (context.GetPersistedVersion(info, typeof (InputParameterSettings)).GreaterThanOrEqual(17, 0)) {
				distinctValues = info.GetString("DistinctValues");
			}
		}
		
		public String Name => this.name;
        
		/// <summary>
		/// Writes every field, nulls included, and always writes DistinctValues, matching what the
		/// deserializer reads at version 17.0.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context) {
			info.AddValue(NameKey, this.name);
			info.AddValue("ParameterType", this.parameterType);
			info.AddValue("ParameterName", this.parameterName);
			info.AddValue("ProcedureId", this.procedureId);
			info.AddValue("ProcedureName", this.procedureName);
			info.AddValue("ColumnIds", this.columnIds);
			info.AddValue("ColumnNames", this.columnNames);
			info.AddValue("FilterRelation", this.filterRelation);
			info.AddValue("IncludeNull", this.includeNull);
			info.AddValue("DistinctValues", this.distinctValues);
		}

		/// <summary>
		/// Creates a properties result object from this <see cref="InputParameterSettings"/>
		/// </summary>
		/// <returns>a properties result</returns>
		public ResultProperties CreateResultProperties() {
			// Null optional fields are left out, so passing the result to the ResultProperties
			// constructor turns them back into null.
			var resultProperties = new ResultProperties();
			resultProperties.SetProperty(NameKey, name);
			resultProperties.SetProperty("ParameterType", parameterType);
			SetPropertyIfExists(resultProperties, this.parameterName, "ParameterName");
			SetPropertyIfExists(resultProperties, this.procedureId, "ProcedureId");
			SetPropertyIfExists(resultProperties, this.procedureName, "ProcedureName");
			SetPropertyIfExists(resultProperties, this.columnIds, "ColumnIds");
			SetPropertyIfExists(resultProperties, this.columnNames, "ColumnNames");
			SetPropertyIfExists(resultProperties, this.filterRelation, "FilterRelation");
			SetPropertyIfExists(resultProperties, this.includeNull, "IncludeNull");
			SetPropertyIfExists(resultProperties, this.distinctValues, "Distinct");
			return resultProperties;
		}

		public ParamType GetParameterType() {
			// Enum.Parse is case-sensitive here and throws for a name that is not a ParamType
			// member or for a null value.
			return (ParamType) Enum.Parse(typeof (ParamType), parameterType);
		}

		public String GetParameterName() {
			return parameterName;
		}

		public String GetProcedureId() {
			return procedureId;
		}

		public String GetProcedureName() {
			return procedureName;
		}

		public String GetColumnIds() {
			return columnIds;
		}

		public String GetColumnNames() {
			return columnNames;
		}

		public String GetFilterRelation() {
			return filterRelation;
		}

		public String GetIncludeNull() {
			return includeNull;
		}

		/// <summary>
		/// Returns the raw string stored under Distinct or DistinctValues without parsing it.
		/// </summary>
		public String GetUseDistinctValues() {
			return distinctValues;
		}

		private static void SetPropertyIfExists(ResultProperties props, String propertyValue, String propertyName) {
			if (null != propertyValue) {
				props.SetProperty(propertyName, propertyValue);
			}
		}

		private static String GetPropertyIfExists(ResultProperties props, String propertyName) {
			return props.PropertyExists(propertyName) ? (String) props.GetProperty(propertyName) : null;
		}
	}
}
