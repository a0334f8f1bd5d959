using System;

using Elteno.Dxp.Data;
using Elteno.Dxp.Data.VirtualColumns;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Application.Visuals.ValueRenderers;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Represents a reference to a column in a table, and provides various options to modify how this column is displayed in the table.
	/// </summary>
	[NotPersisted, ApiVersion("2.2.0")]
	public sealed class TableColumn
	{
		private readonly DocumentNodeHandle<TableColumnCollection> parent;
		private readonly DocumentNodeHandle<DocumentNode> columnNodeHandle;
		/// <summary>
		/// The id is copied once at construction, so settings lookups on the parent keep working by
		/// id even after the referenced column node is gone.
		/// </summary>
		private readonly Guid id;

		///<summary>Implementation detail.</summary>
		internal TableColumn(TableColumnCollection parent, DocumentNode columnNode)
		{
			// Only a DataColumn or a VirtualColumn is accepted; any other node type, including
			// null, ends in the ArgumentException below.
			var dataColumn = columnNode as DataColumn;
			var virutalColumn = columnNode as VirtualColumn;

			if (dataColumn != null)
			{
				id = dataColumn.Id;
			}
			else if (virutalColumn != null)
			{
				id = virutalColumn.Id;
			}
			else
			{
				throw new ArgumentException("columnNode must be either a DataColumn or a VirtualColumn");
			}

			this.parent = new DocumentNodeHandle<TableColumnCollection>(parent);
			this.columnNodeHandle = new DocumentNodeHandle<DocumentNode>(columnNode);
		}

		/// <summary>
		/// Returns the DataColumn that this table column references. Returns <code>null</code> if
		/// this TableColumn instance is no longer attached to the document.
		/// </summary>
		public DataColumn DataColumn
		{
			[ApiVersion("3.0.0")]
			get
			{
				return this.Node as DataColumn;
			}
		}

		/// <summary>
		/// Returns the VirtualColumn that this table column references. Returns <code>null</code> if
		/// this TableColumn instance is no longer attached to the document or if it dose not reference a virtual column.
		/// </summary>
		public VirtualColumn VirtualColumn
		{
			[ApiVersion("3.0.0")]
			get
			{
				return this.Node as VirtualColumn;
			}
		}

		/// <summary>
		/// Null once the handle no longer resolves to a node; every column-derived property below
		/// falls back to null or Undefined in that case.
		/// </summary>
		internal DocumentNode Node
		{
			get
			{
				return this.columnNodeHandle.Node;
			}
		}

		internal Guid Id
		{
			get
			{
				return id;
			}
		}

		internal string ContentType
		{
			get
			{
				// DataColumn is checked before VirtualColumn in each getter, and each check
				// re-reads the handle.
				if (DataColumn != null)
				{
					return DataColumn.Properties.ContentType;
				}
				else if (VirtualColumn != null)
				{
					return VirtualColumn.ContentType;
				}

				return null;
			}
		}

		internal DataType DataType
		{
			get
			{
				if (DataColumn != null)
				{
					return DataColumn.DataType;
				}
				else if (VirtualColumn != null)
				{
					return VirtualColumn.DataType;
				}

				// A detached column reports Undefined rather than throwing, unlike Name.
				return DataType.Undefined;
			}
		}

		internal ColumnOrigin Origin
		{
			get
			{
				if (DataColumn != null)
				{
					return DataColumn.ImplementationColumn.ColumnOrigin;
				}
				else if (VirtualColumn != null)
				{
					// A virtual column has no implementation column, so an origin is built from
					// its name and producer; a missing ExternalId becomes the empty string.
					return ColumnOrigin.SourceColumn(VirtualColumn.Name, VirtualColumn.ExternalId ?? string.Empty, DataOrigin.VirtualColumnProducer(VirtualColumn.Producer));
				}

				return null;
			}
		}

		internal DataColumnProperties Properties
		{
			get
			{
				if (DataColumn != null)
				{
					return DataColumn.Properties;
				}
				else if (VirtualColumn != null)
				{
					return VirtualColumn.Properties;
				}

				return null;
			}
		}

		/// <summary>
		/// Gets the name of the referenced column.
		/// </summary>
		public string Name
		{
			[ApiVersion("2.2.0")]
			get
			{
				var dataColumn = DataColumn;
				var virutalColumn = VirtualColumn;
				// Fails when the node is neither kind, which is how detachment shows here; only
				// then would virutalColumn be dereferenced as null.
				Robustness.Validate(dataColumn != null || virutalColumn != null, "This instance is no longer attached to the document.");
				return dataColumn != null ? dataColumn.Name : virutalColumn.Name;
			}
		}

		/// <summary>
		/// Gets the <see cref="ValueRendererSettings"/> for this column.
		/// </summary>
		public ValueRendererSettings ValueRendererSettings
		{
			[ApiVersion("2.2.0")]
			get
			{
				// Display settings live on the parent collection keyed by id, so only the parent
				// must still be attached, not the column itself.
				Robustness.Validate(parent.Node != null, "This instance is no longer attached to the document.");
				return parent.Node.GetRendererSettings(id);
			}
		}

		/// <summary>
		/// Gets or sets the width of the referenced column. This property is only applicable after visual localization. Otherwise a default is used for all table columns.
		/// </summary>
		[ApiVersion("2.2.0")]
		public int Width
		{
			[ApiVersion("2.2.0")]
			get
			{
				Robustness.Validate(parent.Node != null, "This instance is no longer attached to the document.");
				return parent.Node.GetWidth(id);
			}
			[ApiVersion("2.2.0")]
			set
			{
				Robustness.Validate(parent.Node != null, "This instance is no longer attached to the document.");
				parent.Node.SetWidth(id, value);
			}
		}

		/// <summary>
		/// Gets or sets the predefined style identifier that should be used for rendering the header of this column.
		/// </summary>
		internal string HeaderStyle
		{
			get
			{
				Robustness.Validate(parent.Node != null, "This instance is no longer attached to the document.");
				return parent.Node.GetHeaderStyle(id);
			}
			set
			{
				Robustness.Validate(parent.Node != null, "This instance is no longer attached to the document.");
				parent.Node.SetHeaderStyle(id, value);
			}
		}
	}
}
