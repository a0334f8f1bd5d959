/*
 * Rewrites a joined query into a single-table query before formatting. Apply analyzes which schema
 * relations the FROM clause uses and, when there is a main table, copies the tree with this
 * visitor. Columns of related aliases become marker function calls whose string parameters give
 * the path from the main table, and FROM is reduced to the main table. SalesforceQueryFormatter
 * later expands these markers into SOQL.
 */
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Query.Visitors;
using Elteno.Dxp.Data.Adapters.Internals.Visitors;
using Elteno.Dxp.Data.Adapters.Salesforce.Properties;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Elteno.Dxp.Data.Adapters.Salesforce.Salesforce2
{
    /// <summary>
    /// Adds support for querying data from multiple tables at once.
    /// Salesforce queries are formatted using the query's FROM clause and references to columns from all used tables. 
    /// </summary>
    internal sealed class SalesforceRelations : CopyVisitor
    {
        /// <summary>
        /// Relation attribute key for a standard relationship; its value becomes one path segment.
        /// </summary>
        public const string RelationAttributeName = "SalesforceTableName";
        /// <summary>
        /// Function name that SalesforceQueryFormatter joins into a dotted path.
        /// </summary>
        public const string RelationQualifiedNameMarker = "RelationQualifiedName";

        /// <summary>
        /// Relation attribute key for custom relations; its value forms the relation name segment.
        /// </summary>
        public const string CustomRelationAttributeName = "CustomRelationName";
        /// <summary>
        /// Function name that the formatter turns into a subquery or a list of child-to-parent
        /// fields.
        /// </summary>
        public const string CustomRelationQualifiedNameMarker = "CustomRelationQualifiedName";

        /// <summary>
        /// Holds the alias-to-relation map and the main table found by
        /// QuerySchemaRelations.Analyze.
        /// </summary>
        readonly QuerySchemaRelations usedRelations;
        private readonly SalesforceRelationType relationType;

        SalesforceRelations(QuerySchemaRelations usedRelations, SalesforceRelationType relationType)
        {
            this.usedRelations = usedRelations;
            this.relationType = relationType;
        }

        /// <summary>
        /// Returns the query unchanged when no relation is used or no main table is found;
        /// otherwise returns the copied, rewritten tree.
        /// </summary>
        public static SqlQuery Apply(DataRelationSchemaCollection relations, SqlQuery query, SalesforceRelationType relationType)
        {
            var usedRelations = QuerySchemaRelations.Analyze(query.FromClause, relations);
            if (usedRelations.TableAliasToRelation.Count == 0 || usedRelations.MainTable == null)
            {
                //Unrelated or no main table.
                return query;
            }

            var salesforceRelations = new SalesforceRelations(usedRelations, relationType);
            query.Accept(salesforceRelations);

            return (SqlQuery)salesforceRelations.Result;
        }

        /// <summary>
        /// A column whose alias is not a relation's child is copied unchanged. Otherwise the loop
        /// climbs from the alias toward the main table, pushing one segment per relation. A Stack
        /// enumerates the last push first, so parameters run from the outermost relation down to
        /// the column. For example, column Name under a relation whose SalesforceTableName is
        /// Account pushes Name, then Account, and yields RelationQualifiedName(Account, Name).
        /// </summary>
        public override void Visit(SqlColumnName columnName)
        {
            var tableName = columnName.TableName;
            if (!usedRelations.TableAliasToRelation.ContainsKey(tableName))
            {
                base.Visit(columnName);
                return;
            }


            bool isRelationShipName = false;
            bool isCustomRelationName = false;
            var childNames = new Stack<string>();
            childNames.Push(columnName.ColumnName);
            // The loop ends when a table alias isn't a relation's child, or at a custom relation
            // that the relation type can't express. Chained relations climb through each parent.
            while (usedRelations.TableAliasToRelation.TryGetValue(tableName, out var relation))
            {
                string childName;
                if (relation.Item2.Attributes.TryGetValue(RelationAttributeName, out childName))
                {
                    childNames.Push(childName);
                    isRelationShipName = true;
                    tableName = relation.Item1;

                    continue;
                }
  
                // A relation with neither attribute cannot be expressed, so it throws.
                if (!relation.Item2.Attributes.TryGetValue(CustomRelationAttributeName, out var customRelationName))
                {
                    throw new DataAdapterMethodException(DataAdapterMethodError.CreateQueryTransformationError(Resources.CustomRelationError));
                }

                // Any other relation type ends the path here; such queries are partitioned by the
                // caller.
                if(relationType == SalesforceRelationType.CustomRelation)
                {
                    // The segment joins the right table's display name and the custom relation
                    // name with a dot.
                    var childRelation = $"{relation.Item2.RightTable.DisplayName}.{customRelationName}";
                    childNames.Push(childRelation);
                    isCustomRelationName = true;
                    tableName = relation.Item1;
                }
                else if (relationType == SalesforceRelationType.ChildToParentRelation)
                {
                    isCustomRelationName = true;
                    // The segment is the first value among the relation's attributes.
                    childNames.Push(relation.Item2.Attributes.Values.FirstOrDefault());
                    tableName = relation.Item1;
                }
                else
                {
                    break;
                }
            }
            
            // Standard and custom relations cannot be mixed on one path.
            if (isRelationShipName && isCustomRelationName)
            {
                throw new DataAdapterMethodException(DataAdapterMethodError.CreateQueryTransformationError(Resources.CustomRelationError));
            }

            // If the first relation breaks the loop, neither flag is set, and the custom marker is
            // used with only the column name as its parameter.
            var customMarker = isRelationShipName ?
                RelationQualifiedNameMarker : CustomRelationQualifiedNameMarker;
            var arguments = childNames.Select(p => SqlQueryFactory.CreateValue(p, DataValueType.String)).ToList<SqlExpression>();
            var functionCall = SqlQueryFactory.CreateFunctionCall(customMarker, arguments, columnName.ExpectedType);
            // Visiting the new call copies it into the result in place of the column.
            functionCall.Accept(this);
        }

        /// <summary>
        /// Joins are dropped: FROM keeps only the main table, and related columns are addressed
        /// through their path markers.
        /// </summary>
        public override void Visit(SqlFromClause fromClause)
        {
            var fromClauseMain = SqlQueryFactory.CreateFromClause((SqlTableReference)usedRelations.MainTable);
            base.Visit(fromClauseMain);
        }
    }
}
