using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Forms.Data.Relations
{
    /// <summary>
    /// Represents a way to join data from two tables.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Holds information about two tables, two columns(one of each table) and two methods(set to null if they should not be used).
    /// </para>
    /// </remarks>
    [DoNotUseOutsideAssembly]
    [DebuggerDisplay("Expression: {GetExpression(true)}")]
    internal sealed class RelationColumnPair
    {
        private string _leftTable;
        private string _rightTable;
        private readonly string _leftColumn;
        private readonly string _rightColumn;
        private readonly string _leftMethodId;
        private readonly string _rightMethodId;
        private readonly string _leftMethodTitle;
        private readonly string _rightMethodTitle;
        private readonly bool _isValid;
        private readonly DataType _leftCastType;
        private readonly DataType _rightCastType;

        /// <summary>
        /// Creates a relation based on the existing <see cref="DataRelation"/> for a specific <see cref="DataManager"/>.
        /// </summary>
        /// <param name="dataRelation">The relation to dissect.</param>
        /// <param name="dataManager">The <paramref name="dataRelation"/>'s data manager.</param>
        /// <returns>A list of <see cref="RelationColumnPair"/> found in the <paramref name="dataRelation"/>.</returns>
        private static List<RelationColumnPair> DissectRelation(DataRelation dataRelation, DataManager dataManager)
        {
            // One entry is added per matched column pair, so a relation joining on three columns
            // yields three pairs sharing the same two tables.
            var relationColumnPairs = new List<RelationColumnPair>();

            RelationExpressionParsed relationExpression = RelationExpressionParsed.Create(dataRelation.Expression);

            var methodRegistry = dataManager.Context.GetService<GlobalMethodRegistry>();
            var propertyRegistry = dataManager.Context.GetService<IDataPropertyRegistry>();
            var cxxSession = dataManager.Context.GetService<CxxSession>();
            var context = new QualifiedTypeCheckContext(methodRegistry, propertyRegistry, cxxSession);
            context.AddAllTables(dataManager);

            var leftExpressions = new List<string>();
            var rightExpressions = new List<string>();
            // The second table name tells the parser which side of each equality belongs to the
            // right; leftExpressions and rightExpressions come back index-aligned, so the loop
            // below relies on both lists having the same count.
            relationExpression.GetExpressionParts(relationExpression.SecondTableName, leftExpressions, rightExpressions, true);

            for (int propertyIndex = 0; propertyIndex < leftExpressions.Count; propertyIndex++)
            {
                bool isValid = true;

                // A pair naming a table no longer in the data manager is kept as an invalid pair
                // without method titles, since there is no table to supply a method registry.
                if (!dataManager.Tables.TryGetValue(relationExpression.FirstTableName, out _) || !dataManager.Tables.TryGetValue(relationExpression.SecondTableName, out _))
                {
                    string leftColumn = DissectExpression(ColumnExpressionParsed.Create(leftExpressions[propertyIndex], dataManager), out string leftTable, out string leftMethodId, out DataType leftCastType);
                    string rightColumn = DissectExpression(ColumnExpressionParsed.Create(rightExpressions[propertyIndex], dataManager), out string rightTable, out string rightMethodId, out DataType rightCastType);
                    relationColumnPairs.Add(new RelationColumnPair(leftTable, rightTable, leftColumn, rightColumn, leftMethodId, rightMethodId, null, null, false, leftCastType, rightCastType));
                    continue;
                }

                // Relations the document already reports as valid are taken as valid without
                // further checks; only an invalid relation is re-examined pair by pair, so one
                // broken column does not mark every pair of the relation invalid.
                if (!dataRelation.IsValid)
                {
                    // Table and column existence is checked for both sides before type checking,
                    // so a missing column marks the pair invalid even when the expression itself
                    // would parse.
                    isValid &= ValidateTableAndColumnExists(dataManager, relationExpression.FirstTableName, relationExpression.GetColumnName(propertyIndex, relationExpression.FirstTableName));
                    isValid &= ValidateTableAndColumnExists(dataManager, relationExpression.SecondTableName, relationExpression.GetColumnName(propertyIndex, relationExpression.SecondTableName));

                    // A throwaway pair is built only to run the type check; the pair kept in the
                    // list is rebuilt below with the final validity flag because _isValid is
                    // readonly.
                    RelationColumnPair columnPair = new RelationColumnPair(ColumnExpressionParsed.Create(leftExpressions[propertyIndex], dataManager), ColumnExpressionParsed.Create(rightExpressions[propertyIndex], dataManager), dataManager.Tables[relationExpression.FirstTableName].Capabilites.MethodRegistry, dataManager.Tables[relationExpression.SecondTableName].Capabilites.MethodRegistry, isValid);
                    // Type-check errors are collected but not used here; only the success flag is
                    // folded into isValid.
                    isValid &= RelationsPairUtilities.TryValidateRelationPair(context, columnPair, out IList<Exception> errors);
                }

                // Both relation tables are known to exist here, so Tables can be indexed by name.
                RelationColumnPair relationColumnPair = new RelationColumnPair(ColumnExpressionParsed.Create(leftExpressions[propertyIndex], dataManager), ColumnExpressionParsed.Create(rightExpressions[propertyIndex], dataManager), dataManager.Tables[relationExpression.FirstTableName].Capabilites.MethodRegistry, dataManager.Tables[relationExpression.SecondTableName].Capabilites.MethodRegistry, isValid);
                relationColumnPairs.Add(relationColumnPair);
            }

            return relationColumnPairs;
        }

        private static bool ValidateTableAndColumnExists(DataManager dataManager, string tableName, QualifiedName columnName)
        {
            // Only the column name is compared; the table part of the qualified name is ignored,
            // so the lookup always uses the tableName argument.
            if (dataManager.Tables.TryGetValue(tableName, out var table) && table.Columns.Contains(columnName.Name))
                return true;

            return false;
        }

        /// <summary>
        /// Constructor for this class.
        /// </summary>
        /// <param name="leftTable">The left table for this relation pair.</param>
        /// <param name="rightTable">The right table for this relation pair.</param>
        /// <param name="leftColumn">The left column for this relation pair.</param>
        /// <param name="rightColumn">The right column for this relation pair.</param>
        /// <param name="leftMethodId">The left <see cref="IMethod"/> for this relation pair or null if no method shall be used.</param>
        /// <param name="rightMethodId">The right <see cref="IMethod"/> for this relation pair or null if no method shall be used.</param>
        /// <param name="leftMethodTitle">The title of the left <see cref="IMethod"/> for this relation pair or null if no method shall be used.</param>
        /// <param name="rightMethodTitle">The title of the right <see cref="IMethod"/> for this relation pair or null if no method shall be used.</param>
        /// <param name="isValid">True if this relation is still considered valid.</param>
        /// /// <param name="leftCastType">The left cast type if relevant, otherwise null.</param>
        /// /// <param name="rightCastType">The right cast type if relevant, otherwise null.</param>
        public RelationColumnPair(string leftTable, string rightTable, string leftColumn, string rightColumn, string leftMethodId, string rightMethodId, string leftMethodTitle, string rightMethodTitle, bool isValid, DataType leftCastType, DataType rightCastType)
        {
            _leftTable = leftTable;
            _rightTable = rightTable;
            _leftColumn = leftColumn;
            _rightColumn = rightColumn;
            // Empty method ids and titles are normalised to null, because the expression builders
            // test only for null and would otherwise emit an empty call such as "(T.C)".
            _leftMethodId = !string.IsNullOrEmpty(leftMethodId) ? leftMethodId : null;
            _rightMethodId = !string.IsNullOrEmpty(rightMethodId) ? rightMethodId : null;
            _leftMethodTitle = !string.IsNullOrEmpty(leftMethodTitle) ? leftMethodTitle : null;
            _rightMethodTitle = !string.IsNullOrEmpty(rightMethodTitle) ? rightMethodTitle : null;
            _isValid = isValid;
            _leftCastType = leftCastType;
            _rightCastType = rightCastType;
        }
        /// <summary>
        /// Splits two parsed column expressions into table, column, method and cast, then looks up
        /// display titles in each side's own registry, since left and right tables may offer
        /// different methods.
        /// </summary>
        private RelationColumnPair(ColumnExpressionParsed leftExpression, ColumnExpressionParsed rightExpression, IMethodRegistry leftMethodRegistry, IMethodRegistry rightMethodRegistry, bool isValid)
        {
            Robustness.ValidateArgumentNotNull(nameof(leftExpression), leftExpression);
            Robustness.ValidateArgumentNotNull(nameof(rightExpression), rightExpression);
            Robustness.ValidateArgumentNotNull(nameof(leftMethodRegistry), leftMethodRegistry);
            Robustness.ValidateArgumentNotNull(nameof(rightMethodRegistry), rightMethodRegistry);

            // The table fields are filled from the parsed expression, not taken from the relation,
            // so a column qualified with another table name keeps that name here.
            _leftColumn = DissectExpression(leftExpression, out _leftTable, out _leftMethodId, out _leftCastType);
            _rightColumn = DissectExpression(rightExpression, out _rightTable, out _rightMethodId, out _rightCastType);

            // The title is null when the method id is null or is not found among the registry's
            // public methods; pretty printing would then append nothing before "(".
            _leftMethodTitle = GetMethodDisplayName(leftMethodRegistry, _leftMethodId);
            _rightMethodTitle = GetMethodDisplayName(rightMethodRegistry, _rightMethodId);
            _isValid = isValid;

        }

        /// <summary>
        /// Indicates whether this column pair is still considered valid. It is invalid if one of the columns referenced by it is no longer present in the data model or has a changed type.
        /// </summary>
        public bool IsValid { get { return _isValid; } }

        /// <summary>
        /// Gets or sets the name of the left table for this relation pair.
        /// </summary>
        public string LeftTable
        {
            get { return _leftTable; }
            set { _leftTable = value; }
        }

        /// <summary>
        /// Gets or sets the name of the right table for this relation pair.
        /// </summary>
        public string RightTable
        {
            get { return _rightTable; }
            set { _rightTable = value; }
        }

        /// <summary>
        /// Gets the name of the left column for this relation pair.
        /// </summary>
        public string LeftColumn { get { return _leftColumn; } }

        /// <summary>
        /// Gets the name of the right column for this relation pair.
        /// </summary>
        public string RightColumn { get { return _rightColumn; } }

        /// <summary>
        /// Gets the name of the left <see cref="IMethod"/> for this relation pair or null if no method is to be used.
        /// </summary>
        public string LeftMethodId { get { return _leftMethodId; } }

        /// <summary>
        /// Gets the name of the right <see cref="IMethod"/> for this relation pair or null if no method is to be used.
        /// </summary>
        public string RightMethodId { get { return _rightMethodId; } }

        /// <summary>
        /// Gets the title of the left <see cref="IMethod"/> for this relation pair or null if no method is to be used.
        /// </summary>
        public string LeftMethodTitle { get { return _leftMethodTitle; } }

        /// <summary>
        /// Gets the title of the right <see cref="IMethod"/> for this relation pair or null if no method is to be used.
        /// </summary>
        public string RightMethodTitle { get { return _rightMethodTitle; } }

        /// <summary>
        /// Gets the left <see cref="DataType"/> for this relation pair or null if no method is to be used.
        /// </summary>
        public DataType LeftCastType { get { return _leftCastType; } }

        /// <summary>
        /// Gets the right <see cref="DataType"/> for this relation pair or null if no method is to be used.
        /// </summary>
        public DataType RightCastType { get { return _rightCastType; } }

        /// <summary>
        /// Get the relation expression for this relation pair.
        /// </summary>
        /// <param name="prettyPrint">True to use display names instead of escaped identifiers.</param>
        /// <returns>The relation expression.</returns>
        public string GetExpression(bool prettyPrint)
        {
            // Produces "left = right" when pretty printed and "left=right" otherwise; the compact
            // form is the one used for equality, hashing and building document relations.
            StringBuilder relation = new StringBuilder();
            GetLeftExpression(relation, prettyPrint);
            if (prettyPrint)
            {
                relation.Append(" ");
            }
            relation.Append("=");
            if (prettyPrint)
            {
                relation.Append(" ");
            }
            GetRightExpression(relation, prettyPrint);
            return relation.ToString();
        }

        /// <summary>
        /// Get the parsed column expression for the left column.
        /// This is not available in pretty print format since then method names would not parse correctly.
        /// </summary>
        /// <returns>The parsed expression.</returns>
        public ColumnExpressionParsed GetLeftExpression()
        {
            return ColumnExpressionParsed.Create(GetLeftExpression(false));
        }

        /// <summary>
        /// Gets the left expression in string format.
        /// </summary>
        /// <param name="prettyPrint">True to use display names instead of escaped identifiers.</param>
        /// <returns>The left expression.</returns>
        public string GetLeftExpression(bool prettyPrint)
        {
            StringBuilder expression = new StringBuilder();
            GetLeftExpression(expression, prettyPrint);
            return expression.ToString();
        }

        /// <summary>
        /// Get the parsed column expression for the right column.
        /// This is not available in pretty print format since then method names would not parse correctly.
        /// </summary>
        /// <returns>The parsed expression.</returns>
        public ColumnExpressionParsed GetRightExpression()
        {
            return ColumnExpressionParsed.Create(GetRightExpression(false));
        }

        /// <summary>
        /// Gets the right expression in string format.
        /// </summary>
        /// <param name="prettyPrint">True to use display names instead of escaped identifiers.</param>
        /// <returns>The right expression.</returns>
        public string GetRightExpression(bool prettyPrint)
        {
            StringBuilder expression = new StringBuilder();
            GetRightExpression(expression, prettyPrint);
            return expression.ToString();
        }

        /// <summary>
        /// Adds the <see cref="LeftTable"/>, <see cref="LeftColumn"/> and <see cref="LeftMethodId"/> (if not null) to a <see cref="StringBuilder"/>.
        /// </summary>
        /// <param name="relation">The <see cref="StringBuilder"/> in which the parts should be added.</param>
        /// <param name="prettyPrint">True to use display names instead of escaped identifiers.</param>
        public void GetLeftExpression(StringBuilder relation, bool prettyPrint)
        {
            // The cast wraps the method call, giving the shape Cast(Method(Table.Column) as Type);
            // DissectExpression expects that same nesting when reading it back.
            if (LeftCastType != null)
            {
                relation.Append("Cast(");
            }
            if (_leftMethodId != null)
            {
                relation.Append(prettyPrint ? _leftMethodTitle : _leftMethodId);
                relation.Append("(");
            }
            // Escaping applies only in the exact form, because display names may contain spaces or
            // symbols that would not parse; the pretty form is for showing to users only.
            relation.Append(prettyPrint ? _leftTable : ExpressionUtilities.EscapeIdentifier(_leftTable));
            relation.Append(".");
            relation.Append(prettyPrint ? _leftColumn : ExpressionUtilities.EscapeIdentifier(_leftColumn));
            if (_leftMethodId != null)
            {
                relation.Append(")");
            }
            if (LeftCastType != null)
            {
                relation.Append(" as ");
                relation.Append(LeftCastType.Name);
                relation.Append(")");
            }
        }

        /// <summary>
        /// Adds the <see cref="RightTable"/>, <see cref="RightColumn"/> and <see cref="RightMethodId"/> (if not null) to a <see cref="StringBuilder"/>.
        /// </summary>
        /// <param name="relation">The <see cref="StringBuilder"/> in which the parts should be added.</param>
        /// <param name="prettyPrint">True to use display names instead of escaped identifiers.</param>
        public void GetRightExpression(StringBuilder relation, bool prettyPrint)
        {
            if (RightCastType != null)
            {
                relation.Append("Cast(");
            }

            if (_rightMethodId != null)
            {
                relation.Append(prettyPrint ? _rightMethodTitle : _rightMethodId);
                relation.Append("(");
            }

            relation.Append(prettyPrint ? _rightTable : ExpressionUtilities.EscapeIdentifier(_rightTable));
            relation.Append(".");
            relation.Append(prettyPrint ? _rightColumn : ExpressionUtilities.EscapeIdentifier(_rightColumn));

            if (_rightMethodId != null)
            {
                relation.Append(")");
            }

            if (RightCastType != null)
            {
                relation.Append(" as ");
                relation.Append(RightCastType.Name);
                relation.Append(")");
            }
        }

        /// <summary>
        /// Gets the title of the method in the <see cref="IMethodRegistry"/> with the given id.
        /// </summary>
        /// <param name="methodRegistry">The method registry containing the method.</param>
        /// <param name="methodId">The method id.</param>
        private static string GetMethodDisplayName(IMethodRegistry methodRegistry, string methodId)
        {
            // Method names match case-insensitively, and when several public methods share a name
            // the first one found supplies the title.
            if (methodId == null)
            {
                return null;
            }

            IPublicMethod method = methodRegistry.TypeCheckMethodRegistry.GetPublicMethods().Where(m => m.Name.Equals(methodId, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            if (method == null)
            {
                return null;
            }

            return method.DisplayName;
        }

        /// <summary>
        /// Dissects a column expression into its column, table, method and cast type.
        /// </summary>
        /// <param name="expression">The expression that should be dissected.</param>
        /// <param name="tableName">The expression's table name.</param>
        /// <param name="methodId">The expression's method name.</param>
        /// <param name="castType">The datatype to which the expression is cast.</param>
        private static string DissectExpression(ColumnExpressionParsed expression, out string tableName, out string methodId, out DataType castType)
        {
            // Accepts three shapes: a plain column, a single method call around a column, and
            // either of those inside a cast, written with the Cast syntax or as a cast-named
            // function.
            var selectItem = expression.SyntaxTree;

            var parsedCast = selectItem as ParsedCast;
            castType = null;

            if (parsedCast != null)
            {
                castType = parsedCast.ResultingDataType;
                selectItem = parsedCast.Expression;
            }
            else
            {
                // A cast written as a function is unwrapped only when its one argument is itself a
                // function call; a cast function directly around a column is left whole and is
                // then taken as the method below.
                if (selectItem is ParsedFunctionCall call && ColumnExpressionParsed.IsCastFunctionName(call.FunctionName))
                {
                    var arguments = call.Arguments;
                    if (arguments.Count == 1 && (arguments[0] is ParsedFunctionCall))
                    {
                        castType = DataType.GetDataType(call.FunctionName);
                        selectItem = (ParsedFunctionCall) arguments[0];
                    }
                }
            }

            methodId = null;
            var function = selectItem as ParsedFunctionCall;
            if (function != null)
            {
                methodId = function.FunctionName;
                // Only the first argument is kept, so any further method arguments are dropped and
                // do not come back when the expression is rebuilt.
                selectItem = function.Arguments[0];
            }

            // Anything other than a column at this point, such as a literal or nested call, throws
            // InvalidCastException instead of returning a result.
            var qualifiedName = ((ParsedColumnObject)selectItem).QualifiedColumnName;
            tableName = qualifiedName.TableName;
            return qualifiedName.Name;
        }

        /// <summary>
        /// Determines whether the specified <see cref="RelationColumnPair"/> is equal to the current <see cref="RelationColumnPair"/>.
        /// </summary>
        /// <param name="obj">The object to compare with the current <see cref="RelationColumnPair"/>.</param>
        /// <returns>True if the expression is equal.</returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as RelationColumnPair);
        }

        /// <summary>
        /// Determines whether the specified <see cref="RelationColumnPair"/> is equal to the current <see cref="RelationColumnPair"/>.
        /// </summary>
        /// <param name="relationColumnPair">The <see cref="RelationColumnPair"/> to compare with the current <see cref="RelationColumnPair"/>.</param>
        /// <returns>True if the expression is equal.</returns>
        public bool Equals(RelationColumnPair relationColumnPair)
        {
            if (relationColumnPair == null) return false;
            if (ReferenceEquals(relationColumnPair, this)) return true;

            // Two pairs are equal when their exact expressions match, so validity and method
            // titles are not compared, and table and column names compare by their escaped text.
            return relationColumnPair.GetExpression(false) == GetExpression(false);
        }

        /// <summary>
        /// Gets the hash code for this <see cref="RelationColumnPair"/>.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            // Hashing uses the same exact expression as Equals so that equal pairs hash alike; the
            // string is rebuilt on every call.
            return GetExpression(false).GetHashCode();
        }

        /// <summary>
        /// Gets an expression for a list of <see cref="RelationColumnPair"/>s.
        /// </summary>
        /// <param name="relationColumnPairs">The list of <see cref="RelationColumnPair"/> to build a relation from.</param>
        /// <param name="prettyPrint">True to use display names instead of escaped identifiers.</param>
        /// <returns>The expression.</returns>
        public static string GetExpression(IList<RelationColumnPair> relationColumnPairs, bool prettyPrint)
        {
            Robustness.ValidateArgumentNotNull(nameof(relationColumnPairs), relationColumnPairs);

            // The capacity argument is the pair count, not a character count, so it only seeds the
            // builder's size.
            var relation = new StringBuilder(relationColumnPairs.Count);
            for (var pairIndex = 0; pairIndex < relationColumnPairs.Count; pairIndex++)
            {
                if (pairIndex > 0)
                {
                    // Pairs are joined with " and " in list order; an empty list gives an empty
                    // string.
                    relation.Append(" and ");
                }
                relation.Append(relationColumnPairs[pairIndex].GetExpression(prettyPrint));
            }
            return relation.ToString();
        }

        /// <summary>
        /// Gets the relation column pairs for all relations in a data manager.
        /// </summary>
        /// <param name="dataManager">The data manager where the relations are defined.</param>
        /// <returns>A list of all relation column pairs in the data manager.</returns>
        public static List<RelationColumnPair> DissectRelations(DataManager dataManager)
        {
            // Pairs from all relations go into one flat list; each pair keeps its own table names,
            // which is how they are regrouped when relations are created.
            var relationColumnPairsList = new List<RelationColumnPair>();

            var relations = dataManager.Relations;
            foreach (var relation in relations)
            {
                relationColumnPairsList.AddRange(DissectRelation(relation, dataManager));
            }

            return relationColumnPairsList;
        }
    }
}
