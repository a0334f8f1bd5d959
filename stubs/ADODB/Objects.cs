// A stand-in for the ADO COM interop objects (Microsoft.Interop.ADO), written from its callers.
// ADO is a Windows COM library and the OLE DB providers it opens (here the SAS provider) can't be
// had: a connection never opens, it throws the COMException that a missing provider gives.
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Microsoft.Interop.ADO
{
	/// <summary>An ADO field of the current record.</summary>
	public interface Field
	{
		/// <summary>The field name.</summary>
		string Name { get; }

		/// <summary>The ADO data type.</summary>
		DataTypeEnum Type { get; }

		/// <summary>The value in the current record.</summary>
		object Value { get; set; }
	}

	/// <summary>The fields of a recordset, by index or by name.</summary>
	public interface Fields
	{
		/// <summary>The field at an index (int) or with a name (string).</summary>
		Field this[object index] { get; }

		/// <summary>The number of fields.</summary>
		int Count { get; }
	}

	/// <summary>A dynamic property of an ADO object.</summary>
	public interface Property
	{
		/// <summary>The property value.</summary>
		object Value { get; set; }
	}

	/// <summary>The dynamic properties of an ADO object, by name.</summary>
	public interface Properties
	{
		/// <summary>The property with a name.</summary>
		Property this[object index] { get; }
	}

	/// <summary>An ADO 2.1 recordset.</summary>
	public interface Recordset21
	{
		/// <summary>True before the first record.</summary>
		bool BOF { get; }

		/// <summary>True after the last record.</summary>
		bool EOF { get; }

		/// <summary>The fields of the current record.</summary>
		Fields Fields { get; }

		/// <summary>Open or closed, an <see cref="ObjectStateEnum"/> value.</summary>
		int State { get; }

		/// <summary>Moves to the first record.</summary>
		void MoveFirst();

		/// <summary>Moves to the next record.</summary>
		void MoveNext();

		/// <summary>Closes the recordset.</summary>
		void Close();
	}

	/// <summary>An ADO recordset.</summary>
	public interface Recordset : Recordset21
	{
		/// <summary>The connection the recordset is opened on.</summary>
		object ActiveConnection { get; set; }

		/// <summary>The dynamic properties of the recordset.</summary>
		Properties Properties { get; }

		/// <summary>Opens the recordset on a source.</summary>
		void Open(object source, object activeConnection, CursorTypeEnum cursorType, LockTypeEnum lockType, int options);

		/// <summary>Reads rows into an array indexed [field, row].</summary>
		object GetRows(int rows, object start, object fields);
	}

	/// <summary>An ADO connection.</summary>
	public interface Connection
	{
		/// <summary>The OLE DB connection string.</summary>
		string ConnectionString { get; set; }

		/// <summary>Open or closed, an <see cref="ObjectStateEnum"/> value.</summary>
		int State { get; }

		/// <summary>Opens the connection.</summary>
		void Open(string connectionString, string userId, string password, int options);

		/// <summary>Returns a recordset of schema information.</summary>
		Recordset OpenSchema(SchemaEnum schema, object restrictions, object schemaId);

		/// <summary>Closes the connection.</summary>
		void Close();
	}

	/// <summary>The creatable ADO connection.</summary>
	public class ConnectionClass : Connection
	{
		/// <summary>The HRESULT of a provider that is not registered (ADODB.Connection error 3706).</summary>
		private const int ProviderNotFound = unchecked((int)0x800A0E7A);

		/// <inheritdoc />
		public string ConnectionString { get; set; }

		/// <inheritdoc />
		public int State { get; private set; }

		/// <inheritdoc />
		public void Open(string connectionString, string userId, string password, int options)
		{
			throw new COMException("Provider cannot be found. It may not be properly installed.", ProviderNotFound);
		}

		/// <inheritdoc />
		public Recordset OpenSchema(SchemaEnum schema, object restrictions, object schemaId)
		{
			throw new COMException("Operation is not allowed when the object is closed.", unchecked((int)0x800A0E78));
		}

		/// <inheritdoc />
		public void Close()
		{
			this.State = (int)ObjectStateEnum.adStateClosed;
		}
	}

	/// <summary>The creatable ADO recordset.</summary>
	public class RecordsetClass : Recordset
	{
		private readonly PropertyBag properties = new PropertyBag();

		/// <inheritdoc />
		public object ActiveConnection { get; set; }

		/// <inheritdoc />
		public Properties Properties => this.properties;

		/// <inheritdoc />
		public bool BOF => true;

		/// <inheritdoc />
		public bool EOF => true;

		/// <inheritdoc />
		public Fields Fields => throw new COMException("Operation is not allowed when the object is closed.", unchecked((int)0x800A0E78));

		/// <inheritdoc />
		public int State { get; private set; }

		/// <inheritdoc />
		public void Open(object source, object activeConnection, CursorTypeEnum cursorType, LockTypeEnum lockType, int options)
		{
			Connection connection = (activeConnection as Connection) ?? (this.ActiveConnection as Connection);
			if (connection == null || connection.State != (int)ObjectStateEnum.adStateOpen)
			{
				throw new COMException("Operation is not allowed when the object is closed.", unchecked((int)0x800A0E78));
			}

			throw new COMException("Provider cannot be found. It may not be properly installed.", unchecked((int)0x800A0E7A));
		}

		/// <inheritdoc />
		public object GetRows(int rows, object start, object fields)
		{
			return null;
		}

		/// <inheritdoc />
		public void MoveFirst()
		{
		}

		/// <inheritdoc />
		public void MoveNext()
		{
		}

		/// <inheritdoc />
		public void Close()
		{
			this.State = (int)ObjectStateEnum.adStateClosed;
		}

		private sealed class PropertyBag : Properties
		{
			private readonly Dictionary<string, Property> items = new Dictionary<string, Property>();

			public Property this[object index]
			{
				get
				{
					string key = index.ToString();
					Property property;
					if (!this.items.TryGetValue(key, out property))
					{
						property = new SimpleProperty();
						this.items.Add(key, property);
					}

					return property;
				}
			}
		}

		private sealed class SimpleProperty : Property
		{
			public object Value { get; set; }
		}
	}
}
