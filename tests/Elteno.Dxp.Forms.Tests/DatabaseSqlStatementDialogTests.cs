/*
 * Runs the SQL statement dialog in a real message loop against a stub provider whose one table
 * lies in a schema that the schema list lacks. It checks that the tree still places the table
 * under that schema. A WinForms timer started on Shown polls every 50 ms until the tree has nodes,
 * an exception has been caught or 100 ticks have passed. It then records the first schema and
 * table and closes the dialog, so Application.Run returns. Exceptions on the UI thread reach
 * Application.ThreadException and are recorded there, and the handler is removed in finally.
 */
using System;
using System.Data;
using System.Threading;
using System.Windows.Forms;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Forms.Data.Import;
using Xunit;

namespace Elteno.Dxp.Forms.Tests
{
	/// <summary>
	/// The SQL statement dialog of a database import, filling its tree of schemas and tables from
	/// an OLE DB provider as it does when shown.
	/// </summary>
	public class DatabaseSqlStatementDialogTests
	{
		[Fact]
		public void TableOfASchemaNotAmongTheSchemas_IsListedUnderItsSchema()
		{
			Exception error = null;
			ThreadExceptionEventHandler handler = (sender, e) => error = e.Exception;
			System.Windows.Forms.Application.ThreadException += handler;
			try
			{
				TreeView tree = null;
				string schemaOfOrders = null;
				using (var dialog = new DatabaseSqlStatementDialog(new DatabaseSqlStatement(new OleDbProvider())))
				using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
				{
					int ticks = 0;
					// Find searches nested controls too; indexing [0] throws if the dialog has no
					// control named dbTree.
					tree = (TreeView)dialog.Controls.Find("dbTree", true)[0];
					dialog.Shown += delegate { timer.Start(); };
					timer.Tick += delegate
					{
						// At most 100 ticks of 50 ms, about five seconds, are spent waiting for
						// the tree to fill.
						if (tree.Nodes.Count == 0 && error == null && ++ticks < 100)
							return;
						timer.Stop();
						if (tree.Nodes.Count > 0 && tree.Nodes[0].Nodes.Count > 0)
							schemaOfOrders = tree.Nodes[0].Text + "/" + tree.Nodes[0].Nodes[0].Text;
						dialog.Close();
					};
					System.Windows.Forms.Application.Run(dialog);
				}

				Assert.Null(error);
				// sales comes from the TABLE_SCHEMA column and orders from TABLE_NAME of the only
				// table row, although the schema list holds only dbo.
				Assert.Equal("sales/orders", schemaOfOrders);
			}
			finally
			{
				System.Windows.Forms.Application.ThreadException -= handler;
			}
		}

		/// <summary>
		/// An OLE DB provider whose schema list lacks the schema "sales" that its one table is in.
		/// </summary>
		private sealed class OleDbProvider : IDataProviderManager
		{
			public bool IsOleDbProvider { get { return true; } }

			public string SchemaSeparator { get { return "."; } }

			public DataTable GetSchemas()
			{
				var schemas = new DataTable();
				schemas.Columns.Add("SCHEMA_NAME");
				schemas.Rows.Add("dbo");
				return schemas;
			}

			public DataTable GetTables()
			{
				var tables = new DataTable();
				tables.Columns.Add("TABLE_CATALOG");
				tables.Columns.Add("TABLE_SCHEMA");
				tables.Columns.Add("TABLE_NAME");
				tables.Rows.Add("shop", "sales", "orders");
				return tables;
			}

			/// <summary>
			/// The stub returns null for the linked tables and the views; the null error check
			/// covers how the dialog handles them.
			/// </summary>
			public DataTable GetLinkedTables() { return null; }

			public DataTable GetViews() { return null; }

			public DataTable GetColumns(string tableCatalog, string tableSchema, string tableOrViewName) { return new DataTable(); }

			public string[] GetPrimaryKeys(string tableName) { return new string[0]; }

			public string QuoteIdentifier(string identifier) { return "\"" + identifier + "\""; }

			public bool IsSupportedType(object dataType) { return true; }
		}
	}
}
