using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.OnDemand {
	/// <summary>
	/// Property based data on-demand parameter value.
	/// </summary>
	/// <remarks>
	/// This class is immutable.
	/// </remarks>
	[Serializable]
	[PersistenceVersion(6, 0)]
	internal sealed class DataOnDemandParameterPropertyValue : DataOnDemandParameterSimpleValue {
		private readonly string tableName;
		private readonly string columnName;

		/// <summary>
		/// No argument checks here; the public factory methods below validate, and the table and
		/// column names stay null for classes that do not use them.
		/// </summary>
		internal DataOnDemandParameterPropertyValue(string propertyName, DataPropertyClass propertyClass, string tableName, string columnName, bool includeNull, bool distinctValues)
			: base(includeNull, distinctValues) {
			PropertyName = propertyName;
			PropertyClass = propertyClass;
			this.tableName = tableName;
			this.columnName = columnName;
		}

		#region Deserialization constructor

		private DataOnDemandParameterPropertyValue(SerializationInfo info, StreamingContext context)
			: base(info, context) {
			PropertyName = info.GetString("PropertyName");
			// PropertyClass decides which of the table and column fields are meaningful, so it
			// must be restored along with them.
			PropertyClass = (DataPropertyClass)info.GetValue("PropertyClass", typeof(DataPropertyClass));
			tableName = info.GetString("TableName");
			columnName = info.GetString("ColumnName");
		}

		#endregion

		/// <summary>
		/// Gets the name of the references property.
		/// </summary>
		public string PropertyName { get; private set; }

		/// <summary>
		/// Gets the data property class of the referenced property.
		/// </summary>
		public DataPropertyClass PropertyClass { get; private set; }

		/// <summary>
		/// Gets the table name of the referenced property if available.
		/// </summary>
		/// <exception cref="InvalidOperationException">PropertyClass is not valid.</exception>
		public string TableName {
			get {
				// Document-level properties keep no table name, so reading TableName for them
				// throws rather than returning the stored null.
				switch (PropertyClass) {
					case DataPropertyClass.Table:
					case DataPropertyClass.Column:
						return tableName;
					default:
						throw ExceptionHelper.InvalidOperation("TableName only available for table and column properties.");
				}
			}
		}

		/// <summary>
		/// Gets the column name of the referenced property if available.
		/// </summary>
		/// <exception cref="InvalidOperationException">PropertyClass isn't <see cref="DataPropertyClass.Column"/>.</exception>
		public string ColumnName {
			get {
				// Only column properties keep a column name; table and document properties throw
				// here.
				if (PropertyClass == DataPropertyClass.Column) {
					return columnName;
				}
				throw ExceptionHelper.InvalidOperation("ColumnName only available for column properties.");
			}
		}

		/// <summary>
		/// Creates a new data on demand value from a named document property.
		/// </summary>
		/// <param name="propertyName">The name of the property.</param>
		public static DataOnDemandParameterPropertyValue CreateDocumentPropertyValue(string propertyName) {
			Robustness.ValidateArgumentNotNullOrEmptyString("propertyName", propertyName);
			// Document properties live on the document as a whole, so neither table nor column
			// name is stored.
			return new DataOnDemandParameterPropertyValue(propertyName, DataPropertyClass.Analysis, null, null, false, false);
		}

		/// <summary>
		/// Creates a new data on demand value from a named data table property.
		/// </summary>
		/// <param name="propertyName">The name of the property.</param>
		/// <param name="table">The data table.</param>
		public static DataOnDemandParameterPropertyValue CreateDataTablePropertyValue(string propertyName, DataTable table) {
			Robustness.ValidateArgumentNotNullOrEmptyString("propertyName", propertyName);
			Robustness.ValidateArgumentNotNull("table", table);
			return new DataOnDemandParameterPropertyValue(propertyName, DataPropertyClass.Table, table.Name, null, false, false);
		}

		/// <summary>
		/// Creates a new data on demand value from a named data column property.
		/// </summary>
		/// <param name="propertyName">The name of the property.</param>
		/// <param name="column">The data column.</param>
		public static DataOnDemandParameterPropertyValue CreateColumnPropertyValue(string propertyName, DataColumn column) {
			Robustness.ValidateArgumentNotNullOrEmptyString("propertyName", propertyName);
			Robustness.ValidateArgumentNotNull("column", column);
			// Only names are stored, not the table or column objects, so the value can be saved
			// and later resolved against a data manager by name.
			DataTable table = column.Context.GetAncestor<DataTable>();

			return new DataOnDemandParameterPropertyValue(propertyName, DataPropertyClass.Column, table.Name, column.Name, false, false);
		}

		/// <see cref="DataOnDemandParameterValue.Accept"/>
		public override void Accept(IDataOnDemandParameterValueVisitor visitor) {
			visitor.Visit(this);
		}

		/// <see cref="DataOnDemandParameterSimpleValue.GetObjectData"/>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
			info.AddValue("PropertyName", PropertyName);
			info.AddValue("PropertyClass", PropertyClass);
			// Both name fields are written even when null, so the deserialization constructor can
			// always read them.
			info.AddValue("TableName", tableName);
			info.AddValue("ColumnName", columnName);
		}
	}
}
