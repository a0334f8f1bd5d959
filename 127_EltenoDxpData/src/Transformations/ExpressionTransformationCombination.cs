/*
 * Folds a chain of expression transformation steps into one nested query over a single first input
 * view. It tracks which input columns still pass through unchanged (name to column id), which
 * output names are computed and must be kept, whether any step filtered rows, and the last step's
 * load report. Add applies each step in order: it updates those maps, then wraps the step's query
 * around the previous query as a subquery. Reset starts over from a new view and disposes the
 * previous one if it was created here. CreateInput then yields either the bare input or the
 * combined, type-checked query.
 */
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Elteno.Dxp.Data.Transformations
{
    [DoNotUseOutsideAssembly]
    internal sealed class ExpressionTransformationCombination
    {
        /// <summary>
        /// Disposed by Reset only when wasCreated is true, since an input owned elsewhere must not
        /// be disposed here.
        /// </summary>
        private CxxViewResult firstInput;
        private readonly HashSet<string> columnsToKeep;
        /// <summary>
        /// Holds the input columns that pass through untouched, under their current names after
        /// renames.
        /// </summary>
        private readonly Dictionary<string, CxxColumnId> nameToId;
        private QueryExpressionParsed query;
        /// <summary>
        /// Stays true once any step added since the last Reset has a where clause.
        /// </summary>
        private bool containsWhereClause = false;
        private bool wasCreated;
        private PartialDataLoadReport lastNotifications;
        private ExpressionTransformationInfo lastTransformation;

        public ExpressionTransformationCombination(CxxViewResult firstInput, bool inputWasCreated)
        {
            this.firstInput = firstInput;
            nameToId = new Dictionary<string, CxxColumnId>();
            // Names and ids are paired by position.
            nameToId.AddRange(Enumerable.Zip(firstInput.View.ColumnNames,
                firstInput.View.ColumnIds, (a, b) => new KeyValuePair<string, CxxColumnId>(a, b)));
            columnsToKeep = new HashSet<string>();

            wasCreated = inputWasCreated;
            lastNotifications = new PartialDataLoadReport();
            query = null;
        }

        public HashSet<string> ColumnsToKeep => columnsToKeep;

        public Dictionary<string, CxxColumnId> NameToId => nameToId;

        public QueryExpressionParsed Query => query;

        public bool ContainsWhereClause => containsWhereClause;

        public bool WasCreated => wasCreated;

        public CxxViewResult FirstInput => firstInput;

        public ExpressionTransformationInfo LastTransformation => lastTransformation;

        public PartialDataLoadReport LastNotifications => lastNotifications;

        public void Reset(CxxViewResult newStart, bool inputWasCreated, PartialDataLoadReport notifications)
        {
            // The report of the step that caused the reset is kept as the latest notifications.
            lastNotifications = notifications;

            // free a resource that is no longer used.
            if (wasCreated)
                firstInput.Dispose();

            firstInput = newStart;
            nameToId.Clear();
            nameToId.AddRange(Enumerable.Zip(newStart.View.ColumnNames,
                newStart.View.ColumnIds, (a, b) => new KeyValuePair<string, CxxColumnId>(a, b)));

            wasCreated = inputWasCreated;
            query = null;
            containsWhereClause = false;
        }

        /// <summary>
        /// Before any step is folded in, the first input is used as is. Otherwise the combined
        /// query is type-checked against that view and carries the last step's column properties.
        /// </summary>
        public ExpressionTransformationInput CreateInput(IDataPropertyRegistry propertyRegistry, GlobalMethodRegistry globalMethodRegistry)
        {
            if (query == null)
                return ExpressionTransformationInput.Create(firstInput);

            return ExpressionTransformationInput.Create(TypeCheck(propertyRegistry, globalMethodRegistry), firstInput.View.ViewName, firstInput.ResultProperties, LastTransformation.ColumnProperties);
        }

        private QueryExpressionTypeChecked TypeCheck(IDataPropertyRegistry propertyRegistry, GlobalMethodRegistry globalMethodRegistry)
        {
            var context = new QualifiedTypeCheckContext(firstInput.View, propertyRegistry, globalMethodRegistry, firstInput.Session);
            return query.CreateTypecheckedExpression(context, firstInput.View.ViewName);
        }

        /// <summary>
        /// A step with no columns replaces everything with an empty view created here and stops.
        /// Otherwise the kept columns become the renamed kept ones, the added ones and the
        /// replacement targets. Replaced and removed columns stop passing through, and the
        /// survivors take their new names. For example, with pass-through {A, B}, renaming A to X
        /// and removing B leaves {X}.
        /// </summary>
        public void Add(ExpressionTransformationInfo transformation)
        {
            lastTransformation = transformation;
            // OR-ed in, so one filtering step marks the whole chain.
            this.containsWhereClause |= transformation.ContainsWhereClause;

            PartialDataLoadReport notifications = transformation.LoadReport;

            if (transformation.ColumnNames.Count == 0)
            {
                Reset(CxxViewResult.CreateEmpty(transformation.Session, transformation.GlobalMethodRegistry), true, notifications);
                return;
            }

            lastNotifications = notifications;

            var newColumnsToKeep = new HashSet<string>();
            foreach (var renamed in transformation.Renamed)
            {
                // Only columns that were kept before carry over under their new name; other
                // renames are handled by the pass-through map below.
                if (columnsToKeep.Contains(renamed.Key))
                {
                    newColumnsToKeep.Add(renamed.Value);
                }
            }

            foreach (var added in transformation.Added)
                newColumnsToKeep.Add(added);

            foreach (var replaced in transformation.Replaced)
            {
                nameToId.Remove(replaced.Key.Name);
                newColumnsToKeep.Add(replaced.Value);
            }

            foreach (var removed in transformation.Removed)
            {
                nameToId.Remove(removed.Name);
            }
            Dictionary<string, CxxColumnId> renamedMap = new Dictionary<string, CxxColumnId>();
            foreach (var nameToIdItem in nameToId)
            {
                string newName;
                string oldName = nameToIdItem.Key;
                if (transformation.Renamed.TryGetValue(oldName, out newName))
                    renamedMap.Add(newName, nameToIdItem.Value);
                else
                    renamedMap.Add(oldName, nameToIdItem.Value);
            }
            // The map is rebuilt in a separate dictionary so that it is not changed while it is
            // being enumerated.
            nameToId.Replace(renamedMap);

            columnsToKeep.Clear();
            columnsToKeep.AddRange(newColumnsToKeep);

            QueryExpressionParsed transformed = transformation.Query.AsQueryExpression();
            // if first step, then the first input is the base. If it is a subquery, then instead of replacing an empty string with the subquery
            // replace the input table name.
            if (query != null)
                transformed = transformed.ReplaceTableWithSubQuery(transformation.Input.TableName, query);
            else
            {
                // The first step reads the first input directly, so its input table name is
                // renamed to that view's name when they differ.
                if (transformation.Input.TableName != firstInput.View.ViewName)
                    transformed = transformed.RenameTable(transformation.Input.TableName, firstInput.View.ViewName);
            }
            query = transformed.WithCaching();
        }
    }
}
