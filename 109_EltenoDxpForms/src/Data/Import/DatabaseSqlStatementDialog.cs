/*
 * Lets the user build or type a SQL statement and a data source name for a database import, and
 * writes both back to the statement object passed in when OK is clicked. Once the form is shown, a
 * background worker asks the provider manager for schemas, tables, views and linked tables; which
 * of these are fetched depends on whether the provider is OLE DB. The completion handler then
 * fills a checkbox tree with schema and table nodes, each tagged with a SchemaInformation. Table
 * nodes get a placeholder child so they can be expanded, and expanding one loads its columns on
 * demand. Checking nodes spreads the check down and up the tree and regenerates the SQL text from
 * the checked nodes, while editing the text by hand clears every check. The checking and hasSchema
 * fields are shared state that these handlers depend on.
 */
namespace Elteno.Dxp.Forms.Data.Import
{
    internal class DatabaseSqlStatementDialog : System.Windows.Forms.Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Checkbox tree of database objects. Root nodes are schema nodes when hasSchema is true
        /// and table nodes otherwise, and column nodes sit below table nodes.
        /// </summary>
        Elteno.Dxp.Forms.Visuals.TreeViewWithoutDoubleClick dbTree;
        System.Windows.Forms.Button buttonCancel;
        System.Windows.Forms.Button buttonOK;
        System.Windows.Forms.TextBox SqlStatement;
        System.Windows.Forms.Label label1;
        System.Windows.Forms.Label label2;
        System.Windows.Forms.Button buttonLoadSql;
        System.Windows.Forms.Button buttonSaveSql;
        System.Windows.Forms.ImageList databaseImageList;
        System.Windows.Forms.SplitContainer splitContainer1;
        System.ComponentModel.BackgroundWorker backgroundWorker;
        System.Windows.Forms.Label label3;
        System.Windows.Forms.TextBox dataSourceNameTextBox;

        /// <summary>
        /// Logger for unrecognised metadata layouts and for tables whose column information could
        /// not be read.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(DatabaseSqlStatementDialog));

        /// <summary>
        /// Payload stored in every tree node's Tag. Its NodeType decides how dbTree_AfterCheck and
        /// dbTree_BeforeExpand treat the node, and its Catalog is read when SQL is generated.
        /// Schema nodes carry a null Name.
        /// </summary>
        private class SchemaInformation
        {
            public NodeType NodeType;
            public string Name;
            public string Schema;
            public string Catalog;

            public SchemaInformation(NodeType nodeType, string name, string schema, string catalog)
            {
                NodeType = nodeType;
                Name = name;
                Schema = schema;
                Catalog = catalog;
            }
        }

        /// <summary>
        /// Selects which metadata the worker fetches. Schemas and LinkedTables are only fetched for
        /// OLE DB providers, and All expands to the set that suits the provider kind.
        /// </summary>
        private enum ObjectType
        {
            Schemas,
            Tables,
            Views,
            LinkedTables,
            All
        }

        /// <summary>
        /// Pairs one fetched metadata table with its kind so the completion handler can send it to
        /// the right tree-building method. DataTable is whatever the provider manager returned and
        /// may be null.
        /// </summary>
        private class Result
        {
            private System.Data.DataTable dataTable;
            private ObjectType objectType;

            public Result(ObjectType objectType, System.Data.DataTable dataTable)
            {
                this.objectType = objectType;
                this.dataTable = dataTable;
            }

            /// <summary>
            /// Gets a reference to the data table.
            /// </summary>
            public System.Data.DataTable DataTable
            {
                get { return dataTable; }
            }

            /// <summary>
            /// Gets the object type.
            /// </summary>
            public ObjectType ObjectType
            {
                get { return objectType; }
            }
        }

        /// <summary>
        /// Table marks a table whose columns are not loaded yet and which still holds a placeholder
        /// child. ExpandedTable marks one whose columns are loaded, so it is not reloaded.
        /// UnsupportedColumn nodes are shown in italics and cannot be checked.
        /// </summary>
        private enum NodeType
        {
            Schema,
            Table,
            ExpandedTable,
            Column,
            UnsupportedColumn
        }

        /// <summary>
        /// Creates the image list before the designer controls. Its images are keyed by the Image*
        /// constants, and nodes pick their icon through those keys.
        /// </summary>
        private DatabaseSqlStatementDialog()
        {
            databaseImageList = new System.Windows.Forms.ImageList();
            databaseImageList.Images.Add(ImageSchema, Properties.Resources.ImportSchema);
            databaseImageList.Images.Add(ImageTable, Properties.Resources.ImportTable);
            databaseImageList.Images.Add(ImageView, Properties.Resources.ImportView);
            databaseImageList.Images.Add(ImageLinkedTable, Properties.Resources.ImportTableLinked);
            databaseImageList.Images.Add(ImageColumn, Properties.Resources.ImportColumn);
            databaseImageList.Images.Add(ImagePrimaryKey, Properties.Resources.ImportPrimaryKey);
            databaseImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            databaseImageList.TransparentColor = System.Drawing.Color.Transparent;

            // dbTree only exists after InitializeComponent, so attaching the image list and
            // clearing the nodes must come after this call. The tree starts empty and is filled by
            // the background worker once the form is shown.
            InitializeComponent();

            dbTree.ImageList = databaseImageList;
            dbTree.Nodes.Clear();
        }

        /// <summary>
        /// Shows a dialog for entering an SQL statement.
        /// </summary>
        public DatabaseSqlStatementDialog(Elteno.Dxp.Data.Import.DatabaseSqlStatement databaseSqlStatement) : this()
        {
            // Rejects a null statement before any of its members are read.
            Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("databaseSqlStatement", databaseSqlStatement);

            this.databaseSqlStatement = databaseSqlStatement;
            this.providerManager = databaseSqlStatement.ProviderManager;

            // A stored statement replaces the text box contents only when it is non-empty.
            // Assigning Text here raises the TextChanged handlers wired in InitializeComponent,
            // which set the initial enabled state of the OK and Save buttons.
            if (!string.IsNullOrEmpty(databaseSqlStatement.SqlStatement))
            {
                SqlStatement.Text = databaseSqlStatement.SqlStatement;
            }
            dataSourceNameTextBox.Text = databaseSqlStatement.DataSourceName;
        }

        /// <summary>
        /// Re-entrancy guard. Setting Checked in code raises AfterCheck again, and writing
        /// SqlStatement.Text raises TextChanged. While this flag is true, both handlers skip their
        /// propagation, so generated SQL does not clear the checks that produced it.
        /// </summary>
        private bool checking = false;

        /// <summary>
        /// Removes empty schemas from the tree.
        /// </summary>
        private void PruneEmptySchemas()
        {
            // Collects the names first because removing nodes while enumerating dbTree.Nodes would
            // invalidate the enumeration. Only root nodes without children are removed, for
            // example a schema that GetSchemas returned but that holds no tables or views.
            System.Collections.Generic.List<string> emptySchemas = new System.Collections.Generic.List<string>();
            foreach (System.Windows.Forms.TreeNode node in dbTree.Nodes)
            {
                if (node.Nodes.Count == 0)
                {
                    emptySchemas.Add(node.Name);
                }
            }
            foreach (string nodeName in emptySchemas)
            {
                dbTree.Nodes.Remove(dbTree.Nodes[nodeName]);
            }
        }

        /// <summary>
        /// Adds table names to list.
        /// </summary>
        private void AddTablesToTree(System.Data.DataTable tables)
        {
            // Builds the tree for providers other than OLE DB. The layout is recognised by which
            // owner column is present, tested in a fixed order: OWNER, TABLE_OWNER, TABLE_SCHEM,
            // TABLE_SCHEMA, then lower-case table_schema. AssertExpectedTablesSchema has already
            // confirmed that the columns read below exist.
            if (tables != null)
            {
                if (AssertExpectedTablesSchema(tables))
                {

                    // Chooses the name column to sort on. Validation has passed, so one of the
                    // branches always matches and orderBy is never left empty here.
                    string orderBy = string.Empty;
                    if (tables.Columns.Contains("OWNER"))
                    {
                        orderBy = "TABLE_NAME";
                    }
                    else if ((tables.Columns.Contains("TABLE_OWNER")) || (tables.Columns.Contains("TABLE_SCHEM")) || tables.Columns.Contains("TABLE_SCHEMA"))
                    {
                        orderBy = "TABLE_NAME";
                    }
                    else if (tables.Columns.Contains("table_schema"))
                    {
                        orderBy = "table_name";
                    }

                    // An empty filter makes Select return every row, sorted by table name, so
                    // nodes appear alphabetically within each schema.
                    foreach (System.Data.DataRow row in tables.Select(string.Empty, orderBy))
                    {
                        string owner = null;
                        string name = null;
                        string type = null;
                        string catalog = null;

                        if (tables.Columns.Contains("OWNER"))
                        {
                            // Oracle
                            owner = row["OWNER"].ToString();
                            name = row["TABLE_NAME"].ToString();
                            type = row["TYPE"].ToString();
                        }
                        else if (tables.Columns.Contains("TABLE_OWNER"))
                        {
                            // SQL Server
                            owner = row["TABLE_OWNER"].ToString();
                            name = row["TABLE_NAME"].ToString();
                            type = row["TABLE_TYPE"].ToString();
                        }
                        else if (tables.Columns.Contains("TABLE_SCHEM"))
                        {
                            // MySQL, ODBC, ASA (old)
                            catalog = row["TABLE_CAT"].ToString();
                            owner = row["TABLE_SCHEM"].ToString();
                            name = row["TABLE_NAME"].ToString();
                            type = row["TABLE_TYPE"].ToString();
                        }
                        else if (tables.Columns.Contains("TABLE_SCHEMA"))
                        {
                            // OracleCE, JackRabbit3, ASA
                            catalog = row["TABLE_CATALOG"].ToString();
                            owner = row["TABLE_SCHEMA"].ToString();
                            name = row["TABLE_NAME"].ToString();
                            type = row["TABLE_TYPE"].ToString();
                        }
                        else if (tables.Columns.Contains("table_schema"))
                        {
                            // NetezzaSql
                            catalog = row["table_catalog"].ToString();
                            owner = row["table_schema"].ToString();
                            name = row["table_name"].ToString();
                            type = row["table_type"].ToString();
                        }

                        System.Windows.Forms.TreeNode tableNode;
                        // A row with an owner goes under a root schema node keyed by that owner,
                        // created the first time the owner is seen. Rows owned by "dbo" and
                        // "sales" therefore produce two root nodes with tables below. Rows without
                        // an owner become root nodes themselves.
                        if (!string.IsNullOrEmpty(owner))
                        {
                            if (dbTree.Nodes[owner] == null)
                            {
                                tableNode = dbTree.Nodes.Add(owner, owner);
                                tableNode.Tag = new SchemaInformation(NodeType.Schema, null, owner, catalog);
                                hasSchema = true;
                            }
                            tableNode = dbTree.Nodes[owner].Nodes.Add(name, name);
                        }
                        else
                        {
                            tableNode = dbTree.Nodes.Add(name, name);
                        }

                        // The empty placeholder child gives the node an expand glyph.
                        // dbTree_BeforeExpand clears it and adds the real columns.
                        tableNode.Nodes.Add(string.Empty);
                        tableNode.Tag = new SchemaInformation(NodeType.Table, name, owner, catalog);
                        // Picks the icon from the provider's type text, upper-cased. A type
                        // containing "VIEW", such as "SYSTEM VIEW", gets the view icon. Otherwise
                        // one containing "LINKED" gets the linked-table icon, and anything else
                        // gets the plain table icon.
                        string imageKey = Elteno.Dxp.Internal.StringExtensions.ContainsOrdinal(type.ToUpperInvariant(), "VIEW") ? ImageView : (Elteno.Dxp.Internal.StringExtensions.ContainsOrdinal(type.ToUpperInvariant(), "LINKED") ? ImageLinkedTable : ImageTable);
                        tableNode.ImageKey = imageKey;
                        tableNode.SelectedImageKey = imageKey;
                    }
                }
            }
        }

        /// <summary>
        /// Applies the same ordered layout detection as AddTablesToTree. Each branch requires
        /// exactly the columns that method reads for that layout, so a true result means its row
        /// indexing will find them. When no layout matches, or a required column is missing, the
        /// columns are logged and false makes the caller skip the whole table.
        /// </summary>
        private static bool AssertExpectedTablesSchema(System.Data.DataTable tables)
        {
            bool expected = false;

            if (tables.Columns.Contains("OWNER"))
            {
                // Oracle
                expected = tables.Columns.Contains("TABLE_NAME") && tables.Columns.Contains("TYPE");
            }
            else if (tables.Columns.Contains("TABLE_OWNER"))
            {
                // SQL Server
                expected = tables.Columns.Contains("TABLE_NAME") && tables.Columns.Contains("TABLE_TYPE");
            }
            else if (tables.Columns.Contains("TABLE_SCHEM"))
            {
                // MySQL,ODBC, ASA (old)
                expected = tables.Columns.Contains("TABLE_NAME") && tables.Columns.Contains("TABLE_TYPE") && tables.Columns.Contains("TABLE_CAT");
            }
            else if (tables.Columns.Contains("TABLE_SCHEMA"))
            {
                // OracleCE, JackRabbit3, ASA
                expected = tables.Columns.Contains("TABLE_NAME") && tables.Columns.Contains("TABLE_TYPE") && tables.Columns.Contains("TABLE_CATALOG");
            }
            else if (tables.Columns.Contains("table_schema"))
            {
                // NetezzaSql
                expected = tables.Columns.Contains("table_name") && tables.Columns.Contains("table_type") && tables.Columns.Contains("table_catalog");
            }

            if (!expected)
            {
                LogUnknownSchemaError("tables", tables);
            }

            return expected;
        }

        /// <summary>
        /// Adds view names to list.
        /// </summary>
        private void AddViewsToTree(System.Data.DataTable views)
        {
            // Mirrors AddTablesToTree for views. No type column is read, so every node gets the
            // view icon. In the Oracle layout the name comes from VIEW_NAME, both for sorting and
            // for the node.
            if (views != null)
            {
                if (AssertExpectedViewsSchema(views))
                {
                    string orderBy = string.Empty;
                    if (views.Columns.Contains("OWNER"))
                    {
                        orderBy = "VIEW_NAME";
                    }
                    else if ((views.Columns.Contains("TABLE_OWNER")) || (views.Columns.Contains("TABLE_SCHEM")) || (views.Columns.Contains("TABLE_SCHEMA")))
                    {
                        orderBy = "TABLE_NAME";
                    }
                    else if (views.Columns.Contains("table_schema"))
                    {
                        orderBy = "table_name";
                    }

                    foreach (System.Data.DataRow row in views.Select(string.Empty, orderBy))
                    {
                        string owner = null;
                        string name = null;
                        string catalog = null;

                        if (views.Columns.Contains("OWNER"))
                        {
                            // Oracle
                            owner = row["OWNER"].ToString();
                            name = row["VIEW_NAME"].ToString();
                        }
                        else if (views.Columns.Contains("TABLE_OWNER"))
                        {
                            // SQL Server
                            owner = row["TABLE_OWNER"].ToString();
                            name = row["TABLE_NAME"].ToString();
                        }
                        else if (views.Columns.Contains("TABLE_SCHEM"))
                        {
                            // MySQL, ODBC, ASA (old)
                            catalog = row["TABLE_CAT"].ToString();
                            owner = row["TABLE_SCHEM"].ToString();
                            name = row["TABLE_NAME"].ToString();
                        }
                        else if (views.Columns.Contains("TABLE_SCHEMA"))
                        {
                            // OracleCE, JackRabbit3, ASA
                            catalog = row["TABLE_CATALOG"].ToString();
                            owner = row["TABLE_SCHEMA"].ToString();
                            name = row["TABLE_NAME"].ToString();
                        }
                        else if (views.Columns.Contains("table_schema"))
                        {
                            // NetezzaSql
                            catalog = row["table_catalog"].ToString();
                            owner = row["table_schema"].ToString();
                            name = row["table_name"].ToString();
                        }

                        System.Windows.Forms.TreeNode tableNode;
                        if (!string.IsNullOrEmpty(owner))
                        {
                            // Any owned view row marks the tree as schema-based, even when the
                            // schema node already exists.
                            hasSchema = true;
                            if (dbTree.Nodes[owner] == null)
                            {
                                tableNode = dbTree.Nodes.Add(owner, owner);
                                tableNode.Tag = new SchemaInformation(NodeType.Schema, null, owner, catalog);
                            }
                            tableNode = dbTree.Nodes[owner].Nodes.Add(name, name);
                        }
                        else
                        {
                            tableNode = dbTree.Nodes.Add(name, name);
                        }

                        tableNode.Nodes.Add(string.Empty);
                        tableNode.Tag = new SchemaInformation(NodeType.Table, name, owner, catalog);
                        tableNode.ImageKey = ImageView;
                        tableNode.SelectedImageKey = ImageView;
                    }
                }
            }
        }

        /// <summary>
        /// Checks the view layouts in the same order as AddViewsToTree and requires only the
        /// columns that method reads. On a false result the columns are logged and the views are
        /// skipped.
        /// </summary>
        private static bool AssertExpectedViewsSchema(System.Data.DataTable views)
        {
            bool expected = false;

            if (views.Columns.Contains("OWNER"))
            {
                // Oracle
                expected = views.Columns.Contains("VIEW_NAME");
            }
            else if (views.Columns.Contains("TABLE_OWNER"))
            {
                // SQL Server
                expected = views.Columns.Contains("TABLE_NAME");
            }
            else if (views.Columns.Contains("TABLE_SCHEM"))
            {
                // MySQL, ODBC, ASA (old)
                expected = views.Columns.Contains("TABLE_NAME") && views.Columns.Contains("TABLE_CAT");
            }
            else if (views.Columns.Contains("TABLE_SCHEMA"))
            {
                // OracleCE, JackRabbit3, ASA
                expected = views.Columns.Contains("TABLE_NAME") && views.Columns.Contains("TABLE_CATALOG");
            }
            else if (views.Columns.Contains("table_schema"))
            {
                // NetezzaSql
                expected = views.Columns.Contains("table_name") && views.Columns.Contains("table_catalog");
            }

            if (!expected)
            {
                LogUnknownSchemaError("views", views);
            }

            return expected;
        }

        /// <summary>
        /// Builds one error line that lists the string form of every received column, each followed
        /// by ", ", so the message ends with a trailing separator.
        /// </summary>
        private static void LogUnknownSchemaError(string name, System.Data.DataTable schema)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder("Could not add ").Append(name).Append(" as schema is unknown. Received the following columns: ");
            System.Data.DataColumnCollection columns = schema.Columns;
            foreach (object column in columns)
            {
                sb.Append(column).Append(", ");
            }
            log.Error(sb.ToString());
        }

        /// <summary>
        /// Adds table names to list.
        /// </summary>
        private void AddOleDbTablesToTree(System.Data.DataTable tables, string prefix)
        {
            if (tables != null)
            {
                foreach (System.Data.DataRow row in tables.Select(string.Empty, "TABLE_NAME"))
                {
                    string name = row["TABLE_NAME"].ToString();
                    string catalog = null;
                    string schema = null;
                    // TABLE_CATALOG is optional for OLE DB providers. Without it the catalog stays
                    // null and GenerateSQL adds no catalog qualifier.
                    if (hasSchema)
                    {
                        schema = row["TABLE_SCHEMA"].ToString();
                        if (tables.Columns.Contains("TABLE_CATALOG"))
                        {
                            catalog = row["TABLE_CATALOG"].ToString();
                        }
                    }

                    System.Windows.Forms.TreeNode tableNode;
                    if (hasSchema)
                    {
                        // A table whose schema was not returned by GetSchemas gets its schema
                        // node created here on first use.
                        if (dbTree.Nodes[schema] == null)
                        {
                            System.Windows.Forms.TreeNode schemaNode = dbTree.Nodes.Add(schema, schema);
                            schemaNode.Tag = new SchemaInformation(NodeType.Schema, null, schema, catalog);
                            schemaNode.ImageKey = ImageSchema;
                            schemaNode.SelectedImageKey = ImageSchema;
                        }
                        tableNode = dbTree.Nodes[schema].Nodes.Add(name, name);
                    }
                    else
                    {
                        tableNode = dbTree.Nodes.Add(name, name);
                    }

                    // Placeholder child so the table can be expanded; dbTree_BeforeExpand replaces
                    // it with columns.
                    tableNode.Nodes.Add(string.Empty);
                    tableNode.Tag = new SchemaInformation(NodeType.Table, name, schema, catalog);
                    tableNode.ImageKey = prefix;
                    tableNode.SelectedImageKey = prefix;
                }
            }
        }

        /// <summary>
        /// Adds schema names to list.
        /// </summary>
        private void AddOleDbSchemasToTree(System.Data.DataTable schemas)
        {
            // Reads the schema name from SCHEMA_NAME, falling back to TABLE_SCHEM. Schema nodes
            // from this path carry no catalog.
            if (schemas != null)
            {
                foreach (System.Data.DataRow row in schemas.Rows)
                {
                    string name = null;
                    if (schemas.Columns.Contains("SCHEMA_NAME"))
                    {
                        name = row["SCHEMA_NAME"].ToString();
                    }
                    else if (schemas.Columns.Contains("TABLE_SCHEM"))
                    {
                        name = row["TABLE_SCHEM"].ToString();
                    }
                    System.Windows.Forms.TreeNode schemaNode = dbTree.Nodes.Add(name, name);
                    schemaNode.Tag = new SchemaInformation(NodeType.Schema, null, name, null);
                    schemaNode.ImageKey = ImageSchema;
                    schemaNode.SelectedImageKey = ImageSchema;
                }
            }
        }

        /// <summary>
        /// EnableButtons disables this button whenever the SQL text or the data source name is
        /// blank after trimming. The designer also gives the button DialogResult.OK, so the dialog
        /// closes after the values are copied back.
        /// </summary>
        private void buttonOK_Click(object sender, System.EventArgs e)
        {
            databaseSqlStatement.SqlStatement = SqlStatement.Text;
            databaseSqlStatement.DataSourceName = dataSourceNameTextBox.Text;
            DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        /// <summary>
        /// Reads the chosen file whole into the text box. The reader detects encoding from a byte
        /// order mark, so files written by buttonSaveSql_Click load back correctly. Replacing the
        /// text raises SqlStatement_TextChanged, which unchecks the whole tree.
        /// </summary>
        private void buttonLoadSql_Click(object sender, System.EventArgs e)
        {
            Forms.Framework.Utilities.LoadFileHelper.LoadFile(null, Elteno.Dxp.Internal.Utilities.Localization.Format(Properties.Resources.ImportSql_FileFilter, "*.sql", "*.*"), "sql", null, null, param =>
                {
                    using (System.IO.FileStream fs = new System.IO.FileStream(param.Filename, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                    using (System.IO.StreamReader reader = new System.IO.StreamReader(fs, true))
                    {
                        SqlStatement.Text = reader.ReadToEnd();
                    }
                }, this);
        }

        /// <summary>
        /// FileMode.Create overwrites an existing file. Encoding.UTF8 makes the writer emit a byte
        /// order mark, which the loader's encoding detection recognises.
        /// </summary>
        private void buttonSaveSql_Click(object sender, System.EventArgs e)
        {
            Forms.Framework.Utilities.SaveFileHelper.SaveFileAs(null, Elteno.Dxp.Internal.Utilities.Localization.Format(Properties.Resources.ImportSql_FileFilter, "*.sql", "*.*"), "sql", null, null, true, param =>
            {
                using (System.IO.FileStream fs = new System.IO.FileStream(param.Filename, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None))
                using (System.IO.StreamWriter writer = new System.IO.StreamWriter(fs, System.Text.Encoding.UTF8))
                {
                    writer.Write(SqlStatement.Text);
                }
            });
        }

        /// <summary>
        /// Keys shared by the image list built in the constructor and the ImageKey of every tree
        /// node.
        /// </summary>
        private const string ImageSchema = "ImportSchema";
        private const string ImageTable = "ImportTable";
        private const string ImageView = "ImportView";
        private const string ImageLinkedTable = "ImportLinkedTable";
        private const string ImageColumn = "ImportColumn";
        private const string ImagePrimaryKey = "ImportPrimaryKey";

        /// <summary>
        /// Taken from the statement at construction. It supplies metadata for the worker and column
        /// loading, and identifier quoting, the schema separator and type support for SQL
        /// generation.
        /// </summary>
        readonly Elteno.Dxp.Data.Import.IDataProviderManager providerManager;
        readonly Elteno.Dxp.Data.Import.DatabaseSqlStatement databaseSqlStatement;
        /// <summary>
        /// True once root nodes represent schemas. It decides whether GenerateSQL treats root nodes
        /// as schemas, whether names get a schema prefix, and whether AddOleDbTablesToTree reads
        /// TABLE_SCHEMA.
        /// </summary>
        bool hasSchema = false;

        /// <summary>
        /// Metadata is fetched only after the form is visible, so the dialog appears at once and
        /// shows a wait cursor until WorkFinished.
        /// </summary>
        private void DatabaseSqlStatementDialog_Shown(object sender, System.EventArgs e)
        {
            StartWorker(ObjectType.All);
        }

        /// <summary>
        /// A change made by typing or loading a file clears every check, because the tree no longer
        /// describes the text. When GenerateSQL's output is written from dbTree_AfterCheck,
        /// checking is already true, so the checks stay.
        /// </summary>
        private void SqlStatement_TextChanged(object sender, System.EventArgs e)
        {
            if (!checking)
            {
                checking = true;
                UncheckAllNodes(dbTree.Nodes);
                checking = false;
            }
            EnableButtons();
        }

        private void DataSourceNameTextBoxTextChanged(object sender, System.EventArgs e)
        {
            EnableButtons();
        }

        /// <summary>
        /// Whitespace-only text counts as empty. Save needs only SQL, while OK also needs a data
        /// source name.
        /// </summary>
        private void EnableButtons()
        {
            bool notEmpty = SqlStatement.Text.Trim().Length > 0;
            buttonSaveSql.Enabled = notEmpty;
            buttonOK.Enabled = notEmpty && dataSourceNameTextBox.Text.Trim().Length > 0;
        }

        /// <summary>
        /// Only nodes still tagged Table load their columns. Schema and already expanded nodes
        /// expand without any provider call. The loading runs as a progress subtask titled with the
        /// dialog's caption.
        /// </summary>
        private void dbTree_BeforeExpand(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
        {
            if (((SchemaInformation)e.Node.Tag).NodeType == NodeType.Table)
            {
                Elteno.Dxp.Framework.ApplicationModel.ProgressService.CurrentProgress.ExecuteSubtask(Text, delegate
                {

                    // Removes the placeholder child before the real columns are added.
                    e.Node.Nodes.Clear();

                    try
                    {
                        // Primary keys are looked up by table name alone. Columns are requested
                        // with no catalog, the parent node's name as schema (null for root-level
                        // tables) and the table name.
                        string[] primaryKeys = providerManager.GetPrimaryKeys(e.Node.Name);

                        var columns = providerManager.GetColumns(null, e.Node.Parent != null ? e.Node.Parent.Name : null, e.Node.Name);
                        if (columns != null)
                        {
                            foreach (System.Data.DataRow row in columns.Rows)
                            {
                                string name = row["COLUMN_NAME"].ToString();
                                // Exact, case-sensitive string match against the key list. For
                                // example, keys {"ID"} and column "ID" give the primary key icon,
                                // while "id" would not. A null key list means no column is marked.
                                bool isPrimaryKey = (primaryKeys != null && System.Linq.Enumerable.Contains(primaryKeys, name));
                                System.Windows.Forms.TreeNode columnNode = e.Node.Nodes.Add(name, name);

                                // Providers name the type column differently. If none of the three
                                // names is present, type stays null and IsSupportedType decides
                                // what null means.
                                object type = null;
                                if (columns.Columns.Contains("DATA_TYPE"))
                                {
                                    type = row["DATA_TYPE"];
                                }
                                else if (columns.Columns.Contains("DATATYPE"))
                                {
                                    type = row["DATATYPE"];
                                }
                                else if (columns.Columns.Contains("COLUMN_TYPE"))
                                {
                                    type = row["COLUMN_TYPE"];
                                }
                                try
                                {
                                    if (providerManager.IsSupportedType(type))
                                    {
                                        columnNode.Tag = new SchemaInformation(NodeType.Column, name, null, null);
                                        // A column added while its table is checked inherits the
                                        // check. This is how checking an unexpanded table selects
                                        // all its supported columns. When the expansion is
                                        // triggered from dbTree_AfterCheck, checking is true, so
                                        // these assignments do not re-enter propagation.
                                        if (e.Node.Checked)
                                        {
                                            columnNode.Checked = e.Node.Checked;
                                        }
                                    }
                                    else
                                    {
                                        columnNode.Tag = new SchemaInformation(NodeType.UnsupportedColumn, name, null, null);
                                        // The italic font marks a column that dbTree_AfterCheck
                                        // will refuse to check.
                                        columnNode.NodeFont = new System.Drawing.Font(dbTree.Font, System.Drawing.FontStyle.Italic);
                                    }
                                }
                                catch (System.InvalidCastException)
                                {
                                    // a typeChecker method received a type it does not know is not supported. We mitigate the risk by presenting the column as a regular column
                                    columnNode.Tag = new SchemaInformation(NodeType.Column, name, null, null);
                                    if (e.Node.Checked)
                                    {
                                        columnNode.Checked = e.Node.Checked;
                                    }
                                }
                                columnNode.ImageKey = isPrimaryKey ? ImagePrimaryKey : ImageColumn;
                                columnNode.SelectedImageKey = isPrimaryKey ? ImagePrimaryKey : ImageColumn;
                            }
                        }
                        else
                        {
                            if (log.IsDebugEnabled)
                            {
                                log.Debug(string.Format(Elteno.Dxp.Internal.Utilities.Localization.InvariantCulture,
                                    "Could not read column information from {0}", e.Node.Name));
                            }
                        }
                    }
                    catch (System.Data.OleDb.OleDbException)
                    {
                        // ignore
                    }
                    catch (System.Data.Common.DbException)
                    {
                        // ignore
                    }
                    catch (System.FormatException)
                    {
                        // ignore - column information not available for some tables
                    }
                    // Retagging as ExpandedTable stops later expansions from reloading. From here
                    // on, dbTree_AfterCheck treats the node like any non-schema node.
                    e.Node.Tag = new SchemaInformation(NodeType.ExpandedTable, null, null, null);
                    Cursor = System.Windows.Forms.Cursors.Default;
                });
            }
        }

        /// <summary>
        /// Runs only when the user, not code, changes a check, since every change made here happens
        /// under the checking guard. Unsupported columns are unchecked again at once.
        /// </summary>
        private void dbTree_AfterCheck(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            if (!checking)
            {
                checking = true;
                NodeType nodeType = ((SchemaInformation)e.Node.Tag).NodeType;
                if (nodeType == NodeType.UnsupportedColumn)
                {
                    e.Node.Checked = false;
                    checking = false;
                    return;
                }
                else if (nodeType == NodeType.Table)
                {
                    // Expanding raises dbTree_BeforeExpand, which loads the columns of a
                    // not-yet-expanded table and copies the table's check onto the supported ones
                    // before the check is propagated.
                    e.Node.Expand();
                }
                if (nodeType != NodeType.Schema)
                {
                    // Propagates the check down to supported columns and up to the table and
                    // schema, then rebuilds the SQL from the whole tree. The resulting TextChanged
                    // is ignored because checking is still true.
                    UpdateCheckOnChildren(e.Node);
                    UpdateCheckOnParent(e.Node);
                    SqlStatement.Text = GenerateSQL();
                }
                else
                {
                    // Reverts a direct click on a schema, so schemas cannot be toggled by hand.
                    // Their checks still follow their children, because UpdateCheckOnParent sets
                    // them from code.
                    e.Node.Checked = !e.Node.Checked;
                }
                checking = false;
            }
        }

        /// <summary>
        /// Builds a SELECT listing the checked columns and tables, or an empty string when no table
        /// qualifies. With identity quoting and a "." separator, checking every column of Orders in
        /// schema dbo yields "SELECT\r\n  dbo.Orders.*\r\nFROM\r\n  dbo.Orders".
        /// </summary>
        private string GenerateSQL()
        {
            System.Collections.Generic.List<string> columns = new System.Collections.Generic.List<string>();
            System.Collections.Generic.List<string> tables = new System.Collections.Generic.List<string>();
            if (hasSchema)
            {
                // Each root node is a schema. Its quoted name becomes the prefix for its tables,
                // and the schema node's own check is not tested.
                foreach (System.Windows.Forms.TreeNode schemaNode in dbTree.Nodes)
                {
                    string schemaName = providerManager.QuoteIdentifier(schemaNode.Name);
                    GetTablesAndColumns(columns, tables, schemaNode.Nodes, schemaName);
                }
            }
            else
            {
                GetTablesAndColumns(columns, tables, dbTree.Nodes, "");
            }

            if (tables.Count != 0)
            {
                System.Text.StringBuilder sql = new System.Text.StringBuilder();
                sql.Append("SELECT\r\n");
                // The flag starts true so the first item gets no leading comma. After that it
                // stays false, so every later item is preceded by ",\r\n".
                bool hasValue = true;

                foreach (string s in columns)
                {
                    if (!hasValue)
                    {
                        sql.Append(",\r\n");
                    }
                    hasValue = false;
                    sql.Append("  " + s);
                }

                sql.Append("\r\nFROM\r\n");
                hasValue = true;

                foreach (string s in tables)
                {
                    if (!hasValue)
                    {
                        sql.Append(",\r\n");
                    }
                    hasValue = false;
                    sql.Append("  " + s);
                }
                return sql.ToString();
            }
            return "";
        }

        /// <summary>
        /// For each checked table, collects the checked columns. If every child is checked, the
        /// table contributes "table.*". If only some are, each checked column is listed fully
        /// qualified. The table enters the FROM list when any column is checked or when it has no
        /// child nodes at all. For example, two of three columns checked gives two qualified names,
        /// and all three give one "*" entry.
        /// </summary>
        private void GetTablesAndColumns(System.Collections.Generic.List<string> columns, System.Collections.Generic.List<string> tables, System.Windows.Forms.TreeNodeCollection nodes, string schemaName)
        {
            string schemaPrefix = "";
            string separator = providerManager.SchemaSeparator;
            if (hasSchema)
            {
                schemaPrefix = schemaName + separator;
            }

            foreach (System.Windows.Forms.TreeNode tableNode in nodes)
            {
                if (tableNode.Checked)
                {
                    string catalog = null;
                    // A catalog qualifier is added only in schema mode and only when the table's
                    // tag carries a non-empty catalog.
                    if (hasSchema)
                    {
                        SchemaInformation info = (SchemaInformation)tableNode.Tag;
                        if (!string.IsNullOrEmpty(info.Catalog))
                        {
                            catalog = providerManager.QuoteIdentifier(info.Catalog);
                        }
                    }
                    string tableName = providerManager.QuoteIdentifier(tableNode.Name);
                    System.Collections.Generic.List<string> checkedChildren = new System.Collections.Generic.List<string>();
                    foreach (System.Windows.Forms.TreeNode columnNode in tableNode.Nodes)
                    {
                        string columnName = providerManager.QuoteIdentifier(columnNode.Name);
                        if (columnNode.Checked)
                        {
                            checkedChildren.Add((catalog != null ? catalog + separator : "") + schemaPrefix + tableName + separator + columnName);
                        }
                    }
                    // Unsupported columns can never be checked, so a table that has one never gets
                    // "*" and its supported columns are listed one by one instead.
                    if (checkedChildren.Count == tableNode.Nodes.Count)
                    {
                        columns.Add((catalog != null ? catalog + separator : "") + schemaPrefix + tableName + separator + "*");
                    }
                    else if (checkedChildren.Count < tableNode.Nodes.Count && checkedChildren.Count > 0)
                    {
                        columns.AddRange(checkedChildren);
                    }
                    if (checkedChildren.Count > 0 || tableNode.Nodes.Count == 0)
                    {
                        //If there are no columns selected don't append table name but still add table name if table has no columns
                        tables.Add((catalog != null ? catalog + separator : "") + schemaPrefix + tableName);
                    }
                }
            }

        }

        /// <summary>
        /// Recursively copies a node's check to its descendants. Unsupported columns and everything
        /// below them are skipped and stay unchecked. Each assignment raises AfterCheck, which the
        /// caller's checking guard suppresses.
        /// </summary>
        private void UpdateCheckOnChildren(System.Windows.Forms.TreeNode node)
        {
            foreach (System.Windows.Forms.TreeNode item in node.Nodes)
            {
                if (((SchemaInformation)item.Tag).NodeType != NodeType.UnsupportedColumn)
                {
                    item.Checked = node.Checked;
                    UpdateCheckOnChildren(item);
                }
            }
        }

        /// <summary>
        /// A checked node checks its parent. An unchecked node unchecks its parent only when none
        /// of its siblings is checked; the node itself is already unchecked, so the loop finds only
        /// siblings. Unchecking one of two checked columns therefore leaves the table checked. The
        /// method recurses to the root, so schema nodes follow their tables.
        /// </summary>
        private void UpdateCheckOnParent(System.Windows.Forms.TreeNode node)
        {
            if (node.Parent != null)
            {
                if (node.Checked)
                {
                    node.Parent.Checked = true;
                }
                else if (!node.Checked)
                {
                    // Check if sibling node is checked
                    bool sibblingChecked = false;
                    foreach (System.Windows.Forms.TreeNode item in node.Parent.Nodes)
                    {
                        if (item.Checked)
                        {
                            sibblingChecked = true;
                            break;
                        }
                    }
                    if (!sibblingChecked)
                    {
                        node.Parent.Checked = false;
                    }
                }
                UpdateCheckOnParent(node.Parent);
            }
        }

        /// <summary>
        /// Recursively clears every node. It is called only while checking is true, so AfterCheck
        /// does not regenerate SQL and overwrite the text the user just typed.
        /// </summary>
        private void UncheckAllNodes(System.Windows.Forms.TreeNodeCollection tree)
        {
            foreach (System.Windows.Forms.TreeNode node in tree)
            {
                node.Checked = false;
                UncheckAllNodes(node.Nodes);
            }
        }

        /// <summary>
        /// The wait cursor set here is cleared in WorkFinished. RunWorkerAsync throws if the worker
        /// is already busy, and the worker is started only from the Shown handler.
        /// </summary>
        private void StartWorker(ObjectType objecType)
        {
            UseWaitCursor = true;
            backgroundWorker.RunWorkerAsync(objecType);
        }

        /// <summary>
        /// Runs on a worker thread, so it touches only the provider manager and never the controls.
        /// In the OLE DB All case, Schemas is added first, which AddOleDbTablesToTree relies on
        /// through hasSchema. A kind the provider does not support throws, and the exception
        /// reaches the completion handler as e.Error.
        /// </summary>
        private void backgroundWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            ObjectType objectType = (ObjectType)e.Argument;
            System.Collections.Generic.List<Result> result = new System.Collections.Generic.List<Result>();

            if (providerManager.IsOleDbProvider)
            {
                switch (objectType)
                {
                    case ObjectType.All:
                        result.Add(new Result(ObjectType.Schemas, providerManager.GetSchemas()));
                        result.Add(new Result(ObjectType.Tables, providerManager.GetTables()));
                        result.Add(new Result(ObjectType.Views, providerManager.GetViews()));
                        result.Add(new Result(ObjectType.LinkedTables, providerManager.GetLinkedTables()));
                        e.Result = result;
                        break;
                    case ObjectType.Schemas:
                        result.Add(new Result(ObjectType.Schemas, providerManager.GetSchemas()));
                        e.Result = result;
                        break;
                    case ObjectType.Tables:
                        result.Add(new Result(ObjectType.Tables, providerManager.GetTables()));
                        e.Result = result;
                        break;
                    case ObjectType.Views:
                        result.Add(new Result(ObjectType.Views, providerManager.GetViews()));
                        e.Result = result;
                        break;
                    case ObjectType.LinkedTables:
                        result.Add(new Result(ObjectType.LinkedTables, providerManager.GetLinkedTables()));
                        e.Result = result;
                        break;
                    default:
                        throw new System.InvalidOperationException();
                }
            }
            else
            {
                switch (objectType)
                {
                    case ObjectType.All:
                        result.Add(new Result(ObjectType.Tables, providerManager.GetTables()));
                        result.Add(new Result(ObjectType.Views, providerManager.GetViews()));
                        e.Result = result;
                        break;
                    case ObjectType.Tables:
                        result.Add(new Result(ObjectType.Tables, providerManager.GetTables()));
                        e.Result = result;
                        break;
                    case ObjectType.Views:
                        result.Add(new Result(ObjectType.Views, providerManager.GetViews()));
                        e.Result = result;
                        break;
                    default:
                        throw new System.InvalidOperationException();
                }
            }
        }

        private void backgroundWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // Reading Result after a failure would rethrow, so errors end the load here. The tree
            // then stays empty, and WorkFinished offers the no-tables prompt.
            if (e.Error != null)
            {
                WorkFinished();
                return;
            }

            System.Collections.Generic.List<Result> resultList = null;
            try
            {
                resultList = e.Result as System.Collections.Generic.List<Result>;
            }
            catch (System.InvalidOperationException)
            {
                // Happens with multi-thread locales
            }
            catch (System.Reflection.TargetInvocationException)
            {
                // Happens with multi-thread locales
            }
            if (resultList == null)
            {
                WorkFinished();
                return;
            }

            // Suppresses repainting while possibly many nodes are added; EndUpdate below repaints
            // once.
            dbTree.BeginUpdate();
            if (providerManager.IsOleDbProvider)
            {
                foreach (Result r in resultList)
                {
                    System.Data.DataTable dt = r.DataTable;
                    switch (r.ObjectType)
                    {
                        case ObjectType.Schemas:
                            if (dt != null)
                            {
                                AddOleDbSchemasToTree(dt);
                                // Schema mode is switched on only when the provider returned a
                                // schema table. The OLE DB table results that follow read this
                                // flag to decide where their nodes go.
                                hasSchema = true;
                            }
                            break;
                        case ObjectType.Tables:
                            AddOleDbTablesToTree(dt, ImageTable);
                            break;
                        case ObjectType.Views:
                            AddOleDbTablesToTree(dt, ImageView);
                            break;
                        case ObjectType.LinkedTables:
                            AddOleDbTablesToTree(dt, ImageLinkedTable);
                            break;
                    }
                }
                // Runs after all OLE DB results so that schemas which received no tables, views or
                // linked tables are removed.
                PruneEmptySchemas();
            }
            else
            {
                foreach (Result r in resultList)
                {
                    System.Data.DataTable dataTable = r.DataTable;
                    switch (r.ObjectType)
                    {
                        case ObjectType.Tables:
                            AddTablesToTree(dataTable);
                            break;
                        case ObjectType.Views:
                            AddViewsToTree(dataTable);
                            break;
                        case ObjectType.Schemas:
                        case ObjectType.LinkedTables:
                            // The non-OLE DB worker branch never produces these kinds.
                            System.Diagnostics.Debug.Fail("Unsupported object type");
                            break;
                    }
                }
            }
            dbTree.EndUpdate();
            WorkFinished();
        }

        /// <summary>
        /// Always clears the wait cursor. If nothing was loaded, it asks whether to continue: No
        /// closes the dialog with Cancel, and Yes leaves it open so SQL can be typed by hand. The
        /// IsDisposed check skips the prompt when the dialog was closed while the worker ran.
        /// </summary>
        private void WorkFinished()
        {
            UseWaitCursor = false;

            if (dbTree.Nodes.Count == 0)
            {
                if (!IsDisposed)
                {
                    if (System.Windows.Forms.MessageBox.Show(Properties.Resources.NoTableInformation, Properties.Resources.DataImportCaption,
                        System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question, System.Windows.Forms.MessageBoxDefaultButton.Button1,
                        Forms.Framework.Utilities.MessageBoxUtilities.GetMessageBoxOptions(this)) == System.Windows.Forms.DialogResult.No)
                    {
                        DialogResult = System.Windows.Forms.DialogResult.Cancel;
                    }
                }
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Designer-tracked components are released only on the explicit dispose path, not from
            // a finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DatabaseSqlStatementDialog));
            this.dbTree = new Elteno.Dxp.Forms.Visuals.TreeViewWithoutDoubleClick();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonOK = new System.Windows.Forms.Button();
            this.SqlStatement = new Elteno.Dxp.Forms.Application.MultilineTextbox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.buttonLoadSql = new System.Windows.Forms.Button();
            this.buttonSaveSql = new System.Windows.Forms.Button();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.backgroundWorker = new System.ComponentModel.BackgroundWorker();
            this.label3 = new System.Windows.Forms.Label();
            this.dataSourceNameTextBox = new System.Windows.Forms.TextBox();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // dbTree
            // 
            resources.ApplyResources(this.dbTree, "dbTree");
            this.dbTree.CheckBoxes = true;
            this.dbTree.Name = "dbTree";
            this.dbTree.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.dbTree_AfterCheck);
            this.dbTree.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.dbTree_BeforeExpand);
            // 
            // buttonCancel
            // 
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // buttonOK
            // 
            resources.ApplyResources(this.buttonOK, "buttonOK");
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // SqlStatement
            // 
            this.SqlStatement.AcceptsReturn = true;
            this.SqlStatement.AcceptsTab = true;
            resources.ApplyResources(this.SqlStatement, "SqlStatement");
            this.SqlStatement.Name = "SqlStatement";
            this.SqlStatement.TextChanged += new System.EventHandler(this.SqlStatement_TextChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // buttonLoadSql
            // 
            resources.ApplyResources(this.buttonLoadSql, "buttonLoadSql");
            this.buttonLoadSql.Name = "buttonLoadSql";
            this.buttonLoadSql.UseVisualStyleBackColor = true;
            this.buttonLoadSql.Click += new System.EventHandler(this.buttonLoadSql_Click);
            // 
            // buttonSaveSql
            // 
            resources.ApplyResources(this.buttonSaveSql, "buttonSaveSql");
            this.buttonSaveSql.Name = "buttonSaveSql";
            this.buttonSaveSql.UseVisualStyleBackColor = true;
            this.buttonSaveSql.Click += new System.EventHandler(this.buttonSaveSql_Click);
            // 
            // splitContainer1
            // 
            resources.ApplyResources(this.splitContainer1, "splitContainer1");
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.dbTree);
            this.splitContainer1.Panel1.Controls.Add(this.label1);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.SqlStatement);
            this.splitContainer1.Panel2.Controls.Add(this.label2);
            // 
            // backgroundWorker
            // 
            this.backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker_DoWork);
            this.backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker_RunWorkerCompleted);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // dataSourceNameTextBox
            // 
            resources.ApplyResources(this.dataSourceNameTextBox, "dataSourceNameTextBox");
            this.dataSourceNameTextBox.Name = "dataSourceNameTextBox";
            this.dataSourceNameTextBox.TextChanged += new System.EventHandler(this.DataSourceNameTextBoxTextChanged);
            // 
            // DatabaseSqlStatementDialog
            // 
            this.AcceptButton = this.buttonOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.Controls.Add(this.dataSourceNameTextBox);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.buttonSaveSql);
            this.Controls.Add(this.buttonLoadSql);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DatabaseSqlStatementDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Shown += new System.EventHandler(this.DatabaseSqlStatementDialog_Shown);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.Panel2.PerformLayout();
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

    }
}
