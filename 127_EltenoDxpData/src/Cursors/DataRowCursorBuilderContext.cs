/*
 * Bundles a type-check context, a table name and a metadata builder that together describe the
 * source a cursor is built over. Three factories fill it: from loose columns registered under a
 * freshly generated name, from an existing data table, or from a view result whose view name
 * becomes the table name. In the column and view cases one property registry and one method
 * registry feed both the type-check context and the metadata builder, so the two describe the same
 * table under the same name.
 */
using System;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Internal.Utilities;




namespace Elteno.Dxp.Data.Cursors
{
	/// <summary> 
	/// A context used to create cursors.
	/// </summary>
	/// <seealso cref="ExpressionCursor{T}"/>
	internal sealed class DataRowCursorBuilderContext
	{
		private readonly QualifiedTypeCheckContext typeCheckContext;
		private readonly string tableName;
		private readonly MetadataBuilder metadata;

		public DataRowCursorBuilderContext(QualifiedTypeCheckContext typeCheckContext, string tableName, MetadataBuilder metadata)
		{
			this.typeCheckContext = typeCheckContext;
			this.tableName = tableName;
			this.metadata = metadata;
		}

		public QualifiedTypeCheckContext TypeCheckContext { get { return typeCheckContext; } }
		public string TableName { get { return tableName; } }
		public MetadataBuilder Metadata { get { return metadata; } }

		/// <summary>
		/// Creates a new context from temporary columns,
		/// where the backing table will have an invented unique name.
		/// </summary>
		public static DataRowCursorBuilderContext CreateWithInventedTableName(IDataPropertyRegistry propertyRegistry, GlobalMethodRegistry methodRegistry, params CxxDataColumn[] columns)
		{
			// The session is read from the first column, so an empty array would otherwise fail
			// with an index error further down.
			if (columns.Length == 0)
			{
				throw ExceptionHelper.Argument("Expected at least one column");
			}

			// A new GUID string gives a name that is unlikely to clash with existing tables; the
			// type-check context and the metadata both register the columns under this same name.
			string tableName = Guid.NewGuid().ToString();
			// Only the first column's session is read and used for type checking.
			CxxSession session = columns[0].CxxSession;
			var typeCheckContext = new QualifiedTypeCheckContext(methodRegistry, propertyRegistry, session);
			typeCheckContext.AddColumnsAsTable(tableName, columns);
			MetadataBuilder metadata = new MetadataBuilder(propertyRegistry);
			metadata.Add(tableName, columns);
			return new DataRowCursorBuilderContext(typeCheckContext, tableName, metadata);
		}

		public static DataRowCursorBuilderContext Create(Elteno.Dxp.Data.DataTable table)
		{
			// The table supplies its own name, type-check context and metadata.
			return new DataRowCursorBuilderContext(QualifiedTypeCheckContext.Create(table), table.Name, MetadataBuilder.Create(table, true));
		}

		public static DataRowCursorBuilderContext Create(CxxCreateViewResult viewResult, IDataPropertyRegistry propertyRegistry, GlobalMethodRegistry methodRegistry, CxxSession session)
		{
			var typeCheckContext = new QualifiedTypeCheckContext(methodRegistry, propertyRegistry, session);
			typeCheckContext.Add(viewResult);

			MetadataBuilder metadata = new MetadataBuilder(propertyRegistry);
			// Casting null to string picks the overload whose last parameter is a string.
			metadata.Add(session, methodRegistry, viewResult, (string)null);
			// The view name plays the part of the table name for cursors built from a view.
			return new DataRowCursorBuilderContext(typeCheckContext, viewResult.ViewName, metadata);
		}
	}
}
