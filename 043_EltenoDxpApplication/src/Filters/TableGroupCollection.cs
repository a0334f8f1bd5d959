namespace Elteno.Dxp.Application.Filters
{
	using System;
	using System.Runtime.Serialization;
	using Elteno.Dxp.Data;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal;

/// <summary>
	/// Represents a collection of table groups.
	/// </summary>
	[Serializable]
	[ApiVersion("2.0")]
	[PersistenceVersion(2, 0)]
	public sealed class TableGroupCollection : DocumentNodeList<TableGroup>
	{
		internal TableGroupCollection()
		{
		}

		internal TableGroupCollection(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// Compares by reference and returns the first group for the table; a null table matches a
		/// group whose table is null.
		/// </summary>
		internal bool TryGet(DataTable dataTable, out TableGroup tableGroup)
		{
			foreach (TableGroup group in this)
			{
				// Reference equality, so only the same DataTable instance matches.
				if (group.DataTableReference == dataTable)
				{
					tableGroup = group;
					return true;
				}
			} 
			tableGroup = null;
			return false;
		}

		/// <summary>
		/// Defines the constant property names in this framework-internal class.
		/// </summary>
		[ApiVersion("2.0")]
		public new abstract class PropertyNames : DocumentNodeListBase<TableGroup>.PropertyNames
		{
			/// <summary>
			/// Protects class from being instantiated.
			/// </summary>
			protected PropertyNames()
			{
			}
		}
	}
}
