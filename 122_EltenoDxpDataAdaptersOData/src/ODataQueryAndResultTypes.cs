/*
 * Translates a SQL query tree into OData request pieces that are stored per table context, and
 * builds string keys that match child result rows to their parent rows. ODataQueryFormatter walks
 * the query in a fixed order. The FROM clause creates the contexts and records the key columns of
 * each left outer join in an ODataQueryContextRelation. The SELECT clause then spreads columns
 * over those contexts, and WHERE and parameters add filters. When results arrive, the relation's
 * key delegates read column values through QueryUrlInfo's column-to-block index and build keys.
 * Under those keys the relation groups child write actions and pairs them with parent rows, and
 * ODataResultDataRow composes the per-row value writers.
 */
using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Data.Adapters.OData
{
    /// <summary>
    /// Links the parent and child contexts of one left outer join. Its column lists start empty and
    /// are filled while the join condition is visited.
    /// </summary>
    internal sealed class ODataQueryContextRelation
    {
        /// <summary>
        /// ParentFKColumnNames and ChildFKColumnNames are filled in pairs from the same "=" term,
        /// so entry i of each list is one side of one key condition, and keys built from both sides
        /// line up.
        /// </summary>
        public List<string> ParentFKColumnNames { get; private set; }
        
        public List<string> ChildFKColumnNames { get; private set; }
        
        public ODataQueryContext ParentContext { get; set; }
        
        public ODataQueryContext ChildContext { get; set; }
        
        /// <summary>
        /// Each XML key delegate takes the result nodes indexed by block number, the block layout,
        /// and a namespace manager that resolves the m and d prefixes.
        /// </summary>
        public Func<System.Xml.XmlNode[], QueryUrlInfo, System.Xml.XmlNamespaceManager, string> GetForeignKeyForParentQueryXml { get; set; }
        
        public Func<System.Xml.XmlNode[], QueryUrlInfo, System.Xml.XmlNamespaceManager, string> GetForeignKeyForChildQueryXml { get; set; }
        
        /// <summary>
        /// The JSON delegates are the same as the XML ones, but each block is a name-to-value
        /// dictionary instead of an XML node.
        /// </summary>
        public Func<Dictionary<string, object>[], QueryUrlInfo, string> GetForeignKeyForParentQueryJSon { get; set; }
        
        public Func<Dictionary<string, object>[], QueryUrlInfo, string> GetForeignKeyForChildQueryJSon { get; set; }
        
        /// <summary>
        /// Maps a child-side key string to the write actions of every child row that produced that
        /// key.
        /// </summary>
        public Dictionary<string, List<Action>> ActionMappingFromChildRelation { get; private set; }
        
        /// <summary>
        /// Wires both contexts to the new relation. A context holds one ChildRelation and one
        /// ParentRelation, so creating a second relation for the same context replaces the first.
        /// </summary>
        public static ODataQueryContextRelation CreateRelation(ODataQueryContext parent, ODataQueryContext child)
        {
            var relation = new ODataQueryContextRelation()
            {
                ParentContext = parent,
                ChildContext = child,
                ParentFKColumnNames = new List<string>(),
                ChildFKColumnNames = new List<string>(),
                ActionMappingFromChildRelation = new Dictionary<string, List<Action>>(),
            };
            // The delegates capture the list objects, which are still empty here. They read the
            // lists when called, so columns added later by the join-condition visit are included.
            relation.GetForeignKeyForParentQueryXml = CreateGetFKKeyForXml(relation.ParentFKColumnNames);
            relation.GetForeignKeyForChildQueryXml = CreateGetFKKeyForXml(relation.ChildFKColumnNames);
            relation.GetForeignKeyForParentQueryJSon = CreateGetFKKeyForJSon(relation.ParentFKColumnNames);
            relation.GetForeignKeyForChildQueryJSon = CreateGetFKKeyForJSon(relation.ChildFKColumnNames);

            parent.ChildRelation = relation;
            child.ParentRelation = relation;
            return relation;
        }
        
        /// <summary>
        /// Groups child write actions by key, and duplicate keys append. For example, two child
        /// rows both keyed "*7" leave a list of two actions under "*7".
        /// </summary>
        public void AddActionForParentRelation(string childKey, Action writeRowAction)
        {
            List<Action> actionList;
            if (!this.ActionMappingFromChildRelation.TryGetValue(childKey, out actionList))
            {
                actionList = new List<Action>();
                this.ActionMappingFromChildRelation.Add(childKey, actionList);
            }
            actionList.Add(writeRowAction);
        }

        
        /// <summary>
        /// Does the left outer join pairing for one parent row. It returns one combined action per
        /// matching child action, or one action with voidChildAction when no child matched. So
        /// parent key "*7" with two child actions yields two actions, and an unmatched "*9" yields
        /// one.
        /// </summary>
        public System.Collections.Generic.List<System.Action> MergeChildRelationActions(string parentKey, System.Action parentWriteRowAction, System.Action voidChildAction)
        {
            var result = new List<System.Action>();
            List<Action> childActionList;
            if (this.ActionMappingFromChildRelation.TryGetValue(parentKey, out childActionList))
            {
                foreach (var childAction in childActionList)
                {
                    // Delegate + builds a multicast delegate that runs the parent writer first and
                    // then the child writer, so each result writes one full joined row.
                    result.Add(parentWriteRowAction + childAction);
                }
            }
            else
            {
                result.Add(parentWriteRowAction + voidChildAction);
            }
            return result;
        }

        /// <summary>
        /// Builds a key by appending "*" and the value for each listed column in list order. A
        /// missing node or empty text appends "*__NULL__", and a column absent from
        /// ColumnIndexMapping is skipped. Columns [A, B] with values 5 and empty give
        /// "*5*__NULL__", and an empty column list gives "".
        /// </summary>
        private static Func<System.Xml.XmlNode[], QueryUrlInfo, System.Xml.XmlNamespaceManager, string> CreateGetFKKeyForXml(List<string> selectedColumnNameList)
        {
            return (propertiesNodes, queryInfo, nsmgr) =>
            {
                var keyBuilder = new System.Text.StringBuilder();
                foreach (var selectedColumnName in selectedColumnNameList)
                {
                    int columnIndex = 0;
                    // ColumnIndexMapping gives the block number of the column, which picks the
                    // node in propertiesNodes that holds that column's value.
                    if (queryInfo.ColumnIndexMapping.TryGetValue(selectedColumnName, out columnIndex))
                    {
                        // Both XPath queries use the m and d prefixes, so nsmgr must map them or
                        // SelectSingleNode throws an XPathException.
                        var valueNode = propertiesNodes[columnIndex].SelectSingleNode(".//m:properties", nsmgr).SelectSingleNode("d:" + selectedColumnName, nsmgr);
                        // Empty text and a missing element both produce the null marker, so the
                        // two cannot be told apart in the key.
                        if (valueNode != null && !string.IsNullOrEmpty(valueNode.InnerText))
                        {
                            keyBuilder.Append('*');
                            keyBuilder.Append(valueNode.InnerText);
                        }
                        else
                        {
                            keyBuilder.Append("*__NULL__");
                        }
                    }
                }
                return keyBuilder.ToString();
            };
        }
        /// <summary>
        /// The JSON version uses the same key format as the XML one. It differs in that a missing
        /// entry or a null value gives "*__NULL__", but an empty string value appends a bare "*".
        /// Non-string values contribute their own ToString text.
        /// </summary>
        private static Func<Dictionary<string, object>[], QueryUrlInfo, string> CreateGetFKKeyForJSon(List<string> selectedColumnNameList)
        {
            return (propertiesNodes, queryInfo) =>
            {
                var keyBuilder = new System.Text.StringBuilder();
                foreach (var selectedColumnName in selectedColumnNameList)
                {
                    int columnIndex = 0;
                    if (queryInfo.ColumnIndexMapping.TryGetValue(selectedColumnName, out columnIndex))
                    {
                        object value;
                        if (propertiesNodes[columnIndex].TryGetValue(selectedColumnName, out value) && value != null)
                        {
                            keyBuilder.Append('*');
                            keyBuilder.Append(value.ToString());
                        }
                        else
                        {
                            keyBuilder.Append("*__NULL__");
                        }
                    }
                }
                return keyBuilder.ToString();
            };
        }
    }

    /// <summary>
    /// Entry point for query translation. A new visitor per call keeps the operand stack and
    /// current context from leaking between queries.
    /// </summary>
    internal static class ODataQueryFormatter
    {

        public static void FormatQuery(Elteno.Dxp.Data.Access.Query.SqlQuery query, ODataContextContainer contextContainer, Dictionary<string, string> mapping, Dictionary<string, string> hrefMapping, bool isV4)
        {
            new ODataQueryFormatterVisitor().FormatQuery(query, contextContainer, mapping, hrefMapping, isV4);
        }

        private class ODataQueryFormatterVisitor : Elteno.Dxp.Data.Access.Query.SqlQueryWalker
        {

            /// <summary>
            /// Stores the version flag, contexts and name maps before visiting, because every Visit
            /// override reads them.
            /// </summary>
            public void FormatQuery(Elteno.Dxp.Data.Access.Query.SqlQuery query, ODataContextContainer contextContainer, Dictionary<string, string> mapping, Dictionary<string, string> hrefMapping, bool isV4)
            {
                this.isV4 = isV4;

                this.contextContainer = contextContainer;
                Mapping = mapping;
                HrefMapping = hrefMapping;

                this.Visit(query);
            }

            /// <summary>
            /// The FROM clause must go first. It creates the contexts and sets currentContext,
            /// which the SELECT lookup and the WHERE filter both depend on. Parameters and Top are
            /// then applied to FirstContext.
            /// </summary>
            public override void Visit(Elteno.Dxp.Data.Access.Query.SqlQuery query)
            {
                if (query.FromClause != null)
                {
                    ((Elteno.Dxp.Data.Access.Query.SqlTreeNode)query.FromClause).Accept(this);
                }
                if (query.SelectClause != null)
                {
                    ((Elteno.Dxp.Data.Access.Query.SqlTreeNode)query.SelectClause).Accept(this);
                }
                if (query.WhereClause != null)
                {
                    ((Elteno.Dxp.Data.Access.Query.SqlTreeNode)query.WhereClause).Accept(this);
                }
                // For each parameter, only the first constant value is formatted, and a parameter
                // with no values adds nothing. For example, parameter id with integer 5 on a
                // function-import table becomes the filter "id=5".
                foreach (var parameter in query.Parameters)
                {
                    var enumerator = parameter.Value.AsSqlConstantValues().GetEnumerator();
                    if (enumerator.MoveNext())
                    {
                        ((Elteno.Dxp.Data.Access.Query.SqlTreeNode)enumerator.Current).Accept((Elteno.Dxp.Data.Access.Query.SqlQueryVisitor)this);
                        contextContainer.FirstContext.Filters.Add(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}={1}", parameter.Key, this.stack.Pop()));
                    }
                }
                if (query.SelectClause.TopClause.HasValue)
                {
                    // Top is written with the invariant culture so the number has no group
                    // separators.
                    contextContainer.FirstContext.Top = query.SelectClause.TopClause.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
            }

            /// <summary>
            /// The value, column and expression visits each push one OData text fragment. An
            /// enclosing expression pops the fragments its operands pushed and pushes its own
            /// result.
            /// </summary>
            private System.Collections.Generic.Stack<string> stack = new System.Collections.Generic.Stack<string>();

            /// <summary>
            /// Holds the column visited last. The binary and IN visits read it after an operand to
            /// learn its column; after a constant operand it still holds the earlier column.
            /// </summary>
            private Elteno.Dxp.Data.Access.Query.SqlColumnName CurrentSqlColumnName { get; set; }

            /// <summary>
            /// Table name to annotation. Only the value "FunctionImport" is checked; any other
            /// value or a missing entry means a normal query table.
            /// </summary>
            private Dictionary<string, string> Mapping { get; set; }

            /// <summary>
            /// Renames tables before context lookup. The table, select and join-condition visits
            /// all apply it, so they agree on the same context key.
            /// </summary>
            private Dictionary<string, string> HrefMapping { get; set; }

            private bool isV4;

            private ODataContextContainer contextContainer;

            /// <summary>
            /// Context of the table visited last. After a join this is the table visited last on
            /// its right side, so WHERE filters are attached there.
            /// </summary>
            private ODataQueryContext currentContext;

            /// <summary>
            /// Set only while a join condition is being visited; while non-null, binary expressions
            /// record key columns instead of formatting filters.
            /// </summary>
            private ODataQueryContextRelation currentRelation;

            /// <summary>
            /// Resolves the table name through HrefMapping and then reuses or creates its context.
            /// Visiting a table again reuses the context but resets its table type from Mapping.
            /// </summary>
            public override void Visit(Elteno.Dxp.Data.Access.Query.SqlTableName tableName)
            {
                string tName = tableName.Name;
                string hName;
                if (HrefMapping.TryGetValue(tName, out hName))
                {
                    tName = hName;
                }

                if (!contextContainer.ContextMapping.TryGetValue(tName, out this.currentContext))
                {
                    this.currentContext = contextContainer.CreateContext(tName);
                }

                string annotation;
                if (Mapping.TryGetValue(tName, out annotation) && annotation == "FunctionImport")
                {
                    this.currentContext.TableType = ODataTableType.FunctionImport;
                }
                else
                {
                    this.currentContext.TableType = ODataTableType.Query;
                }
            }

            public override void Visit(Elteno.Dxp.Data.Access.Query.SqlColumnName columnName)
            {
                // Pushes the bare column name with no table prefix, which is the form an OData
                // filter expects.
                stack.Push(columnName.ColumnName);
                this.CurrentSqlColumnName = columnName;
            }

            public override void Visit(Elteno.Dxp.Data.Access.Query.SqlColumnReference columnReference)
            {
                if (columnReference.Expression != null)
                {
                    ((Elteno.Dxp.Data.Access.Query.SqlTreeNode)columnReference.Expression).Accept((Elteno.Dxp.Data.Access.Query.SqlQueryVisitor)this);
                }
            }

            public override void Visit(Elteno.Dxp.Data.Access.Query.SqlFromClause fromClause)
            {
                if (fromClause.TableReference != null)
                {
                    ((Elteno.Dxp.Data.Access.Query.SqlTreeNode)fromClause.TableReference).Accept((Elteno.Dxp.Data.Access.Query.SqlQueryVisitor)this);
                }
            }

            public override void Visit(Elteno.Dxp.Data.Access.Query.SqlTableNameReference tableNameReference)
            {
                ((Elteno.Dxp.Data.Access.Query.SqlTreeNode)tableNameReference.TableName).Accept((Elteno.Dxp.Data.Access.Query.SqlQueryVisitor)this);
            }

            public override void Visit(Elteno.Dxp.Data.Access.Query.SqlSelectClause selectClause)
            {
                // Plain column expressions go to the context of their table, after the HrefMapping
                // rename. A column whose table has no context is dropped. Any other expression is
                // added to FirstContext.MarkingColumns.
                contextContainer.FirstContext.IsDistinct = selectClause.Distinct;
                foreach (var column in selectClause.Columns)
                {
                    if (column.Expression is Elteno.Dxp.Data.Access.Query.SqlColumnName)
                    {
                        var tName = (column.Expression as Elteno.Dxp.Data.Access.Query.SqlColumnName).TableName;

                        string hName;
                        if (HrefMapping.TryGetValue(tName, out hName))
                        {
                            tName = hName;
                        }
                        ODataQueryContext context;
                        if (contextContainer.ContextMapping.TryGetValue(tName, out context))
                        {
                            context.SelectColumns.Add(column);
                        }
                    }
                    else
                    {
                        contextContainer.FirstContext.MarkingColumns.Add(column);
                    }
                }
            }

            public override void Visit(Elteno.Dxp.Data.Access.Query.SqlWhereClause whereClause)
            {
                if (whereClause.Expression != null)
                {
                    ((Elteno.Dxp.Data.Access.Query.SqlTreeNode)whereClause.Expression).Accept((Elteno.Dxp.Data.Access.Query.SqlQueryVisitor)this);
                    // The whole WHERE expression collapses to one fragment on the stack, which
                    // becomes a single filter on currentContext.
                    this.currentContext.Filters.Add(this.stack.Pop());
                }
            }

            /// <summary>
            /// V4 writes the bare timestamp, and older versions wrap it as DateTime'…'. In this
            /// custom format the trailing Z is literal text, so the value is written as stored,
            /// with no conversion.
            /// </summary>
            public override void Visit(Elteno.Dxp.Data.Access.Query.SqlDateTimeValue value)
            {
                if (isV4)
                {
                    stack.Push(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:yyyy-MM-ddTHH:mm:ssZ}", value.Value));
                }
                else
                {
                    stack.Push(string.Format(System.Globalization.CultureInfo.InvariantCulture, "DateTime'{0:yyyy-MM-ddTHH:mm:ssZ}'", value.Value));
                }
            }

            /// <summary>
            /// A date gets the same format as a date-time, so its time part is written as well.
            /// </summary>
            public override void Visit(Elteno.Dxp.Data.Access.Query.SqlDateValue value)
            {
                if (isV4)
                {
                    stack.Push(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:yyyy-MM-ddTHH:mm:ssZ}", value.Value));
                }
                else
                {
                    stack.Push(string.Format(System.Globalization.CultureInfo.InvariantCulture, "DateTime'{0:yyyy-MM-ddTHH:mm:ssZ}'", value.Value));
                }
            }

            /// <summary>
            /// Function-import parameters get the bare number. Query filters get an OData type
            /// suffix: an Edm.Decimal external type or a Decimal expected type gives "M", Float
            /// gives "F", and Double gives "D". For example, 1.5 expected as Double becomes "1.5D".
            /// </summary>
            public override void Visit(Elteno.Dxp.Data.Access.Query.SqlFloatingPointValue value)
            {
                if (currentContext.TableType == ODataTableType.FunctionImport)
                {
                    stack.Push(value.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
                else
                {
                    if ((value.ExpectedExternalTypeInfo != null && value.ExpectedExternalTypeInfo.TypeName == "Edm.Decimal")
                        || value.ExpectedType == Elteno.Dxp.Data.Access.DataValueType.Decimal)
                    {
                        stack.Push(value.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) + "M");
                    }
                    else if (value.ExpectedType == Elteno.Dxp.Data.Access.DataValueType.Float)
                    {
                        stack.Push(value.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) + "F");
                    }
                    else if (value.ExpectedType == Elteno.Dxp.Data.Access.DataValueType.Double)
                    {
                        stack.Push(value.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) + "D");
                    }
                    else
                    {
                        stack.Push(value.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    }
                }
            }

            /// <summary>
            /// Function imports get the bare integer. For query filters, Decimal adds "M", Long
            /// adds "L", and everything else stays bare, so 42 expected as Long becomes "42L".
            /// </summary>
            public override void Visit(Elteno.Dxp.Data.Access.Query.SqlIntegerValue value)
            {
                if (currentContext.TableType == ODataTableType.FunctionImport)
                {
                    stack.Push(value.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
                else
                {
                    if (value.ExpectedType == Elteno.Dxp.Data.Access.DataValueType.Decimal)
                    {
                        stack.Push(value.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) + "M");
                    }
                    else if (value.ExpectedType == Elteno.Dxp.Data.Access.DataValueType.Long)
                    {
                        stack.Push(value.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) + "L");
                    }
                    else
                    {
                        stack.Push(value.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    }
                }
            }

            public override void Visit(Elteno.Dxp.Data.Access.Query.SqlLiteralValue value)
            {
                // Literal values are only wrapped in single quotes; unlike string values, quotes
                // inside them are not doubled.
                stack.Push("'" + value.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) + "'");
            }

            public override void Visit(Elteno.Dxp.Data.Access.Query.SqlStringValue value)
            {
                // Single quotes inside the text are doubled, as OData string literals require, so
                // it's becomes 'it''s'.
                stack.Push("'" + value.Value.ToString(System.Globalization.CultureInfo.InvariantCulture).Replace("'", "''") + "'");
            }

            public override void Visit(Elteno.Dxp.Data.Access.Query.SqlTimeSpanValue value)
            {
                // XmlConvert writes the span as an ISO 8601 duration, so 90 minutes becomes
                // Time'PT1H30M'.
                var vstr = System.Xml.XmlConvert.ToString(value.Value);
                stack.Push("Time'" + vstr + "'");
            }

            public override void Visit(Elteno.Dxp.Data.Access.Query.SqlTimeValue value)
            {
                // Only the time-of-day part of the value is kept, written as a duration since
                // midnight.
                stack.Push("Time'" + System.Xml.XmlConvert.ToString(value.Value.TimeOfDay) + "'");
            }

            public override void Visit(Elteno.Dxp.Data.Access.Query.SqlTruthValue value)
            {
                // Booleans are pushed as the bare literals true or false; an unknown truth value
                // is the OData null literal.
                stack.Push(value.Value.HasValue ? (value.Value.Value ? "true" : "false") : "null");
            }

            public override void Visit(Elteno.Dxp.Data.Access.Query.SqlNull sqlNull)
            {
                // A NULL constant is pushed as the uppercase text NULL. The IS NULL visits emit a
                // lowercase null of their own.
                stack.Push("NULL");
            }

            /// <summary>
            /// Works like the floating-point visit, but also handles an Int expected type, which
            /// stays bare, and a Long expected type, which gets "L". For example, 3 expected as
            /// Decimal becomes "3M".
            /// </summary>
            public override void Visit(Elteno.Dxp.Data.Access.Query.SqlDecimalValue value)
            {
                if (currentContext.TableType == ODataTableType.FunctionImport)
                {
                    stack.Push(value.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
                else
                {
                    if ((value.ExpectedExternalTypeInfo != null && value.ExpectedExternalTypeInfo.TypeName == "Edm.Decimal")
                        || value.ExpectedType == Elteno.Dxp.Data.Access.DataValueType.Decimal)
                    {
                        stack.Push(value.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) + "M");
                    }
                    else if (value.ExpectedType == Elteno.Dxp.Data.Access.DataValueType.Long)
                    {
                        stack.Push(value.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) + "L");
                    }
                    else if (value.ExpectedType == Elteno.Dxp.Data.Access.DataValueType.Int)
                    {
                        stack.Push(value.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    }
                    else if (value.ExpectedType == Elteno.Dxp.Data.Access.DataValueType.Float)
                    {
                        stack.Push(value.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) + "F");
                    }
                    else if (value.ExpectedType == Elteno.Dxp.Data.Access.DataValueType.Double)
                    {
                        stack.Push(value.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) + "D");
                    }
                    else
                    {
                        stack.Push(value.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    }
                }
            }

            /// <summary>
            /// Set-function calls produce no fragment and push nothing onto the stack.
            /// </summary>
            public override void Visit(Elteno.Dxp.Data.Access.Query.SqlSetFunctionCall sqlSetFunctionCall)
            {
            }

            /// <summary>
            /// Function calls likewise produce no fragment and push nothing.
            /// </summary>
            public override void Visit(Elteno.Dxp.Data.Access.Query.SqlFunctionCall sqlFunctionCall)
            {
            }

            /// <summary>
            /// Visits the left side first and takes the current context as the parent, then visits
            /// the right side and takes it as the child. The relation is created before the
            /// condition is visited so that currentRelation makes its "=" terms record key columns.
            /// If Left is itself a join, the parent is the table visited last within it.
            /// </summary>
            public override void Visit(Elteno.Dxp.Data.Access.Query.SqlLeftOuterJoinOperation leftOuterJoinOperation)
            {
                ((Elteno.Dxp.Data.Access.Query.SqlTreeNode)leftOuterJoinOperation.Left).Accept((Elteno.Dxp.Data.Access.Query.SqlQueryVisitor)this);
                var parent = this.currentContext;

                ((Elteno.Dxp.Data.Access.Query.SqlTreeNode)leftOuterJoinOperation.Right).Accept((Elteno.Dxp.Data.Access.Query.SqlQueryVisitor)this);
                var child = this.currentContext;

                this.currentRelation = ODataQueryContextRelation.CreateRelation(parent, child);

                ((Elteno.Dxp.Data.Access.Query.SqlTreeNode)leftOuterJoinOperation.Condition).Accept((Elteno.Dxp.Data.Access.Query.SqlQueryVisitor)this);
                // The condition's top expression leaves one empty placeholder, which is popped
                // here to keep the stack balanced.
                this.stack.Pop();

                // Clearing the relation lets the later WHERE visit format its binary expressions
                // as filters.
                this.currentRelation = null;
            }

            public override void Visit(Elteno.Dxp.Data.Access.Query.SqlBinaryExpression binaryOperatorExpression)
            {
                ((Elteno.Dxp.Data.Access.Query.SqlTreeNode)binaryOperatorExpression.Left).Accept((Elteno.Dxp.Data.Access.Query.SqlQueryVisitor)this);
                // The left column is saved at once, because visiting the right operand overwrites
                // CurrentSqlColumnName.
                string left = stack.Pop();
                var leftColumnName = this.CurrentSqlColumnName;

                ((Elteno.Dxp.Data.Access.Query.SqlTreeNode)binaryOperatorExpression.Right).Accept((Elteno.Dxp.Data.Access.Query.SqlQueryVisitor)this);
                string right2 = stack.Pop();

                // The guid prefix goes on the right operand based on the left column's metadata,
                // turning '…' into guid'…'; leftColumnName is null when the left side was not a
                // column, so only a column on the left gets the prefix.
                if (binaryOperatorExpression.Left is Elteno.Dxp.Data.Access.Query.SqlColumnName && leftColumnName != null && leftColumnName.Metadata != null && leftColumnName.Metadata.Attributes["ExternalDataType"] == "Edm.Guid")
                {
                    right2 = "guid" + right2;
                }

                // The right column equals leftColumnName when the right operand is a constant. The
                // key recording below relies on it only for column-to-column terms.
                var rightColumnName = this.CurrentSqlColumnName;

                // Inside a join condition, only "=" terms record key columns; every term pushes an
                // empty placeholder, so AND pops its operands' placeholders and adds nothing.
                if (this.currentRelation != null)
                {
                    // Which side belongs to the parent is decided by comparing the left column's
                    // table with the parent's table, both after the HrefMapping rename. For
                    // example, with Lines.OrderId = Orders.Id and parent Orders, the left table
                    // differs, so the parent gets Id and the child gets OrderId.
                    if (binaryOperatorExpression.OperatorName == "=")
                    {
                        var parentTName = this.currentRelation.ParentContext.TableName;

                        string r;
                        if (this.HrefMapping.TryGetValue(parentTName, out r))
                        {
                            parentTName = r;
                        }

                        var leftTName = leftColumnName.TableName;

                        string l;
                        if (this.HrefMapping.TryGetValue(leftTName, out l))
                        {
                            leftTName = l;
                        }

                        if (parentTName == leftTName)
                        {
                            this.currentRelation.ParentFKColumnNames.Add(leftColumnName.ColumnName);
                            this.currentRelation.ChildFKColumnNames.Add(rightColumnName.ColumnName);
                        }
                        else
                        {
                            this.currentRelation.ParentFKColumnNames.Add(rightColumnName.ColumnName);
                            this.currentRelation.ChildFKColumnNames.Add(leftColumnName.ColumnName);
                        }
                    }
                    // Every term inside a join condition pushes an empty placeholder, including
                    // AND and non-"=" terms, so each enclosing term pops exactly what it expects.
                    stack.Push(string.Empty);
                }
                else 
                {
                    // The operator is matched case-insensitively, and its translation depends on
                    // the current context's table type.
                    string newOperatorName = null;
                    switch (currentContext.TableType)
                    {
                        case ODataTableType.FunctionImport:
                            // Function imports become query-string style parameters: "=" stays "="
                            // and AND becomes "&", with no spaces, so a=1 AND b=2 gives "a=1&b=2".
                            // Any other operator throws FormatException.
                            switch (binaryOperatorExpression.OperatorName.ToUpperInvariant())
                            {
                                case "=":
                                    newOperatorName = "=";
                                    break;
                                case "AND":
                                    newOperatorName = "&";
                                    break;
                            }
                            if (!string.IsNullOrEmpty(newOperatorName))
                            {
                                stack.Push(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}{1}{2}", left, newOperatorName, right2));
                                return;
                            }
                            throw new System.FormatException();
                        case ODataTableType.Query:
                            // Query tables map SQL comparisons and logic to OData words and wrap
                            // each result in parentheses, so Price > 10 expected as Double becomes
                            // "(Price gt 10D)". An operator not listed throws FormatException.
                            switch (binaryOperatorExpression.OperatorName.ToUpperInvariant())
                            {
                                case "=":
                                    newOperatorName = "eq";
                                    break;
                                case "<>":
                                    newOperatorName = "ne";
                                    break;
                                case ">":
                                    newOperatorName = "gt";
                                    break;
                                case ">=":
                                    newOperatorName = "ge";
                                    break;
                                case "<":
                                    newOperatorName = "lt";
                                    break;
                                case "<=":
                                    newOperatorName = "le";
                                    break;
                                case "AND":
                                    newOperatorName = "and";
                                    break;
                                case "OR":
                                    newOperatorName = "or";
                                    break;
                            }
                            if (!string.IsNullOrEmpty(newOperatorName))
                            {
                                stack.Push(string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0} {1} {2})", left, newOperatorName, right2));
                                return;
                            }
                            throw new System.FormatException();
                    }
                }
            }

            /// <summary>
            /// For function imports, only the first IN value is used, giving "left=value", and an
            /// empty list throws FormatException. For query tables, each value becomes "(left eq
            /// value)", joined with " or " inside parentheses, so x IN (1, 2) gives "((x eq 1) or
            /// (x eq 2))".
            /// </summary>
            public override void Visit(Elteno.Dxp.Data.Access.Query.SqlInValuesExpression sqlInValuesExpression)
            {
                ((Elteno.Dxp.Data.Access.Query.SqlTreeNode)sqlInValuesExpression.Left).Accept((Elteno.Dxp.Data.Access.Query.SqlQueryVisitor)this);
                string left = stack.Pop();

                switch (currentContext.TableType)
                {
                    case ODataTableType.FunctionImport:
                        if (sqlInValuesExpression.Right.Count > 0)
                        {
                            ((Elteno.Dxp.Data.Access.Query.SqlTreeNode)sqlInValuesExpression.Right[0]).Accept((Elteno.Dxp.Data.Access.Query.SqlQueryVisitor)this);
                            string right = stack.Pop();

                            stack.Push(left + "=" + right);
                            break;
                        }
                        throw new System.FormatException();
                    case ODataTableType.Query:
                        {
                            List<string> rights = new List<string>();
                            foreach (var right in sqlInValuesExpression.Right)
                            {
                                ((Elteno.Dxp.Data.Access.Query.SqlTreeNode)right).Accept((Elteno.Dxp.Data.Access.Query.SqlQueryVisitor)this);
                                string rightStr = stack.Pop();

                                // CurrentSqlColumnName still holds the left column when the value
                                // is a constant, so the guid prefix follows the left column's
                                // external type.
                                if (this.CurrentSqlColumnName.Metadata != null && this.CurrentSqlColumnName.Metadata.Attributes["ExternalDataType"] == "Edm.Guid")
                                {
                                    rightStr = "guid" + rightStr;
                                }

                                rights.Add(string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0} eq {1})", left, rightStr));
                            }
                            // An empty value list gives string.Join of nothing, so the pushed
                            // fragment is "()".
                            stack.Push("(" + string.Join(" or ", rights) + ")");
                        }
                        break;
                }
            }

            public override void Visit(Elteno.Dxp.Data.Access.Query.SqlNotExpression notExpression)
            {
                ((Elteno.Dxp.Data.Access.Query.SqlTreeNode)notExpression.Expression).Accept((Elteno.Dxp.Data.Access.Query.SqlQueryVisitor)this);
                // Wraps the single operand fragment, so NOT (a eq 1) becomes "(not (a eq 1))".
                stack.Push(string.Format(System.Globalization.CultureInfo.InvariantCulture, "(not {0})", stack.Pop()));
            }

            public override void Visit(Elteno.Dxp.Data.Access.Query.SqlIsNotNullExpression sqlIsNotNullExpression)
            {
                ((Elteno.Dxp.Data.Access.Query.SqlTreeNode)sqlIsNotNullExpression.Expression).Accept((Elteno.Dxp.Data.Access.Query.SqlQueryVisitor)this);
                // IS NOT NULL becomes an OData comparison with the null literal, for example
                // "(Name ne null)".
                stack.Push("(" + stack.Pop() + " ne null)");
            }

            public override void Visit(Elteno.Dxp.Data.Access.Query.SqlIsNullExpression sqlIsNullExpression)
            {
                ((Elteno.Dxp.Data.Access.Query.SqlTreeNode)sqlIsNullExpression.Expression).Accept((Elteno.Dxp.Data.Access.Query.SqlQueryVisitor)this);
                // IS NULL becomes an equality test against null, for example "(Name eq null)".
                stack.Push("(" + stack.Pop() + " eq null)");
            }
        }
    }
    /// <summary>
    /// Describes the requests of one query as blocks, each holding a URL, its column count and the
    /// block number of each of its columns. The key delegates use that number to pick which result
    /// node or dictionary holds a column.
    /// </summary>
    internal class QueryUrlInfo
    {
        /// <summary>
        /// Counts AddBlock calls and is the block number given to the next block's columns;
        /// replacing Urls does not reset it.
        /// </summary>
        private int blockCount;
        public QueryUrlInfo()
        {
            this.Urls = new List<string>();
            this.ColumnCounts = new List<int>();
            this.ColumnIndexMapping = new Dictionary<string, int>();
        }

        public List<string> Urls { get; set; }

        public List<int> ColumnCounts { get; private set; }

        public Dictionary<string, int> ColumnIndexMapping { get; private set; }

        /// <summary>
        /// Block numbers start at 0 and follow call order. Adding [Id, Name] and then [Qty] maps Id
        /// and Name to 0 and Qty to 1, and leaves ColumnCounts as [2, 1]. A column name already
        /// mapped by an earlier block makes Dictionary.Add throw ArgumentException.
        /// </summary>
        public void AddBlock(string url, System.Collections.ObjectModel.ReadOnlyCollection<string> columnNameList)
        {
            this.Urls.Add(url);
            this.ColumnCounts.Add(columnNameList.Count);
            foreach (var columnName in columnNameList)
            {
                ColumnIndexMapping.Add(columnName, blockCount);
            }
            blockCount++;
        }
    }

    /// <summary>
    /// One result row of a context, held as string values in column order, together with the
    /// composed action that writes it.
    /// </summary>
    internal class ODataResultDataRow
    {
        public ODataResultDataRow(ODataQueryContext context)
        {
            this.Context = context;
            this.Items = new System.Collections.Generic.List<string>();
        }

        public ODataQueryContext Context { get; private set; }

        public System.Collections.Generic.List<string> Items { get; private set; }

        public Action WriteSbdfAction { get; set; }

        /// <summary>
        /// Joins the items as "*value", with "__Null__" for null or empty items, so ["5", ""] gives
        /// "*5*__Null__". This marker's casing differs from the "__NULL__" used in the relation
        /// keys.
        /// </summary>
        public string DistinctKey
        {
            get
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                foreach (var value in this.Items)
                {
                    sb.Append('*');
                    if (!String.IsNullOrEmpty(value))
                    {
                        sb.Append(value);
                    }
                    else
                    {
                        sb.Append("__Null__");
                    }
                }
                return sb.ToString();
            }
        }
        /// <summary>
        /// Pairs writer i with Items[i] and appends either a call with that value or
        /// voidWriteAction for a null or empty value. The result runs the writers in order when
        /// invoked. Items needs at least as many entries as valueWriters, or the indexer throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void SaveWriteSbdfAction(System.Collections.Generic.List<System.Action<string>> valueWriters, System.Action voidWriteAction)
        {
            // Starting from an empty lambda gives += a non-null base, so WriteSbdfAction is
            // callable even when there are no writers.
            Action writeSbdfAction = () => { };
            int index = 0;
            foreach (var valueWriter in valueWriters)
            {
                // The value is read into a fresh local on each pass, so each closure writes its
                // own item, and later changes to Items do not reach the saved action.
                var value = this.Items[index];
                if (!String.IsNullOrEmpty(value))
                {
                    writeSbdfAction += () => { valueWriter(value); };
                }
                else
                {
                    writeSbdfAction += voidWriteAction;
                }
                index++;
            }
            WriteSbdfAction = writeSbdfAction;
        }
    }

    /// <summary>
    /// Plain holder for connection settings: the service address, the authentication method and
    /// credentials, and the accepted response type. It does no validation of its own.
    /// </summary>
    internal sealed class ODataSetting
    {
        public string ServiceUrl { get; set; }

        public ODataAuthenticationMethod AuthenticationMethod { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public AcceptType AcceptType { get; set; }
    }
}
