/*
 * Lets an expression editor work on a data column's display-value expression, reading and writing
 * the string kept in the column's DisplayValueSettings. The string is reparsed with the column as
 * context whenever it is read. It is type checked against the column's table plus every non-cube
 * table that a column relation links to this column, and failures become user messages. For each
 * such related table, GetExtraExpressionsForTable can suggest two label expressions, and
 * GetDisplayName uses their aliases. Only a single continuous, non-aggregated string expression is
 * supported, so the setters keep just the first axis expression.
 */
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.Parser;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Computations;
using System.Drawing;


namespace Elteno.Dxp.Application.ExpressionAdapter
{
   /// <summary>
   /// Holds no state but the column, so every property is recomputed from the column's context on
   /// each read and follows document changes.
   /// </summary>
   internal class LabelExpressionAdapter : IExpressionAdapter
   {
      /// <summary>
      /// The column whose display value is edited; its Context supplies both the services and the
      /// owning table.
      /// </summary>
      private readonly DataColumn column;
      public LabelExpressionAdapter(DataColumn column)
      {
         this.column = column;
      }

      /// <summary>
      /// Yields nothing in five cases: the table is the column's own table, no relation matches,
      /// the matched expression refers to other than exactly one column, the table is external, or
      /// the table has other than exactly one string column besides that id column. Otherwise it
      /// yields two expressions, label then id and id then label. For example, label column Name
      /// and id column Code give the aliases "Name (Code)" and "Code: Name".
      /// </summary>
      public IEnumerable<AxisExpressionParsed> GetExtraExpressionsForTable(DataTable table)
      {
         DataTable targetTable = column.Context.GetAncestor<DataTable>();
         if (table == targetTable)
         {
            yield break;
         }

         DataManager dm = GetService<DataManager>();
         // Only the first match is used, so further relations to the same table never produce
         // suggestions.
         Pair<MatchedColumnRelation, ColumnRelation> match = dm.ColumnRelations
            .GetMatches(targetTable, ColumnExpressionParsed.Column(column.QualifiedName), table,
               Array.Empty<ColumnRelationNode>())
            .FirstOrDefault();

         if (match == null)
         {
            yield break;
         }

         IImmutableSet<QualifiedName> namesQualified = match.First.MatchedExpression.ColumnNamesQualified;
         if (namesQualified.Count != 1)
         {
            yield break;
         }

         // Unqualified name, because it is compared with plain column names of the related table
         // below.
         string targetIdColumn = namesQualified.First().Name;
         List<DataColumn> labelColumns = table.Columns
            .Where(col => col.DataType == DataType.String && col.Name != targetIdColumn)
            .ToList();

         if (table.IsExternal || labelColumns.Count != 1)
         {
            yield break;
         }

         DataColumn labelColumn = labelColumns.First();
         // Row-wise string concatenation: label column, " (", the matched id expression, then ")".
         ParsedSelectItem postExp = ParsedSelectItem.ConcatenateRow(ParsedSelectItem.Column(labelColumn.QualifiedName),
            ParsedSelectItem.Constant(" (", DataType.String),
            match.First.MatchedExpression.SyntaxTree,
            ParsedSelectItem.Constant(")", DataType.String));
         string postAlias = Localization.Format("{0} ({1})", labelColumn.Name, targetIdColumn);
         // Both suggestions are wrapped as continuous post-aggregating expressions with empty
         // layout and select lists, carrying only their alias.
         yield return AxisExpressionParsed.CreateContinuous(
            new ParsedPostAggregatingExpression(postExp,
               Elteno.Dxp.Framework.ImmutableCollections.ImmutableList<ASTLayoutInformation>.Empty,
               Elteno.Dxp.Framework.ImmutableCollections.ImmutableList<ParsedSelectItem>.Empty,
               new ParsedAlias(postAlias)));

         ParsedSelectItem preExp = ParsedSelectItem.ConcatenateRow(match.First.MatchedExpression.SyntaxTree,
            ParsedSelectItem.Constant(": ", DataType.String),
            ParsedSelectItem.Column(labelColumn.QualifiedName));
         string preAlias = Localization.Format("{0}: {1}", targetIdColumn, labelColumn.Name);
         yield return AxisExpressionParsed.CreateContinuous(
            new ParsedPostAggregatingExpression(preExp,
               Elteno.Dxp.Framework.ImmutableCollections.ImmutableList<ASTLayoutInformation>.Empty,
               Elteno.Dxp.Framework.ImmutableCollections.ImmutableList<ParsedSelectItem>.Empty,
               new ParsedAlias(preAlias)));
      }

      /// <summary>
      /// An empty expression passes unless it still has comments, which raises a localized user
      /// message. Otherwise only the first axis expression is checked as a display value expression
      /// against the column's table.
      /// </summary>
      public void Validate(PlotExpressionParsed expression)
      {
         if (expression.AxisExpressions.Count == 0)
         {
            if (expression.Comments.Any())
            {
               throw ExceptionHelper.SetUserMessage(
                  new ExpressionException("The display value expression is not valid."),
                  Elteno.Dxp.Data.Properties.Resources.DisplayValueExpression_NotValid,
                  true);
            }
         }
         else
         {
            ColumnExpressionParsed expr = expression.AxisExpressions[0].AsValidatedColumnExpression;
            DataColumn.ValidateDisplayValueExpression(DataTable, expr, true);
         }
      }

      public bool SupportsAlias => false;
      public bool AllowCategorical => false;
      public bool AllowContinuous => true;
      public bool AllowsPreProcessorSyntax => false;
      public bool HasColor => false;

      public IDataPropertyRegistry DataPropertyRegistry =>
         column.Context.GetService<IDataPropertyRegistry>();

      public DataTable DataTable =>
         column.Context.GetAncestor<DataTable>();

      /// <summary>
      /// Null when type checking succeeds; otherwise the exception's user message, or a generic
      /// invalid-expression text when it has none.
      /// </summary>
      public string ErrorMessage
      {
         get
         {
            ExpressionOrException<PlotExpressionTypeChecked, ExpressionException> t = TypeChecked;
            return t.IsValid ? null : (ExceptionHelper.GetUserMessage(t.Exception) ??
                                       Properties.Resources.ConfigurationError_InvalidExpression);
         }
      }

      public string Expression
      {
         get => column.DisplayValueSettings.Expression;
         set => column.DisplayValueSettings.Expression = value;
      }

      /// <summary>
      /// Parsed anew from the stored string on every access, so callers should not expect the same
      /// instance twice.
      /// </summary>
      public PlotExpressionParsed InternalExpressions =>
         PlotExpressionParsed.Create(Expression, column);

      public bool IsAggregationEnabled => false;
      /// <summary>
      /// Any comment in the parsed expression marks it as parameterized.
      /// </summary>
      public bool IsParameterized => InternalExpressions.Comments.Any();
      public string EmptyText => Properties.Resources.AxisSelectorMenuDefault;

      public LicensedMethodRegistry LicensedMethodRegistry =>
         column.Context.GetService<LicensedMethodRegistry>();

      /// <summary>
      /// Fires when the expression property changes or when column relations change, since
      /// relations decide which secondary tables and suggestions exist.
      /// </summary>
      public Trigger ModificationTrigger
      {
         get
         {
            DataManager manager = column.Context.GetService<DataManager>();

            Trigger propertyTrigger =
               Trigger.CreatePropertyTrigger(column.DisplayValueSettings,
                  DisplayValueSettings.PropertyNames.Expression);

            Trigger columnRelationsTrigger = manager.ColumnRelations.ColumnRelationsTrigger;

            return Trigger.CreateCompositeTrigger(propertyTrigger, columnRelationsTrigger);
         }
      }

      public DocumentNode Node => column;
      public bool ProhibitEditing => false;

      /// <summary>
      /// Lazily yields each data manager table, other than external cubes and the column's own
      /// table, for which at least one column relation matches this column.
      /// </summary>
      public IEnumerable<DataTable> SecondaryDataTables
      {
         get
         {
            DataManager dataManager = GetService<DataManager>();
            DataTable sourceTable = DataTable;
            ColumnExpressionParsed sourceExpression = ColumnExpressionParsed.Column(column.QualifiedName);
            foreach (DataTable table in dataManager.Tables.Where(dt => !dt.IsExternalCube && dt != sourceTable))
            {
               if (dataManager.ColumnRelations.GetMatches(sourceTable, sourceExpression, table,
                      Array.Empty<ColumnRelationNode>()).Any())
               {
                  yield return table;
               }
            }
         }
      }

      public bool SupportsMultipleTables => true;
      public bool SupportsBinary => false;
      public bool ShowAddButton => false;
      public bool AllowMultiple => false;
      public bool SupportsPostAggregation => false;
      public bool SupportsRemove => true;

      /// <summary>
      /// Starts from the owning table and adds each secondary table so columns from related tables
      /// can be type checked.
      /// </summary>
      public QualifiedTypeCheckContext TypeCheckContext
      {
         get
         {
            QualifiedTypeCheckContext context = new QualifiedTypeCheckContext(DataTable);
            SecondaryDataTables.ForEach(t => context.Add(t));
            return context;
         }
      }

      /// <summary>
      /// Parse failures are returned as the parse exception without throwing, and type-check
      /// exceptions are caught and returned the same way.
      /// </summary>
      public ExpressionOrException<PlotExpressionTypeChecked, ExpressionException> TypeChecked
      {
         get
         {
            PlotExpressionParsed exp = InternalExpressions;
            if (!exp.IsValid)
            {
               return new ExpressionOrException<PlotExpressionTypeChecked,
                  ExpressionException>(exp.ParseException);
            }

            try
            {
               // The first table named in the expression becomes the default table for checking,
               // falling back to the column's table; unqualified names are then qualified with the
               // column's table.
               string tableName = exp.TableNames.FirstOrDefault() ?? DataTable.Name;
               exp = exp.QualifyNames(DataTable.Name);
               var tc = exp.CreateTypecheckedExpression(TypeCheckContext, tableName);
               return new ExpressionOrException<PlotExpressionTypeChecked, ExpressionException>(tc);
            }
            catch (ExpressionException ex)
            {
               return new ExpressionOrException<PlotExpressionTypeChecked, ExpressionException>(ex);
            }
         }
      }

      public Visualization Visualization => null;
      public bool IsInner => false;

      /// <summary>
      /// Looks in order for the explicit alias unless excluded, then the alias of an equal
      /// suggested expression from any secondary table, then the default name.
      /// </summary>
      public string GetDisplayName(int expressionIndex,
         bool excludeAlias,
         bool useShortName)
      {
         AxisExpressionParsed parsedExpression = InternalExpressions.AxisExpressions[expressionIndex];
         if (!excludeAlias && !String.IsNullOrEmpty(parsedExpression.Alias))
         {
            return parsedExpression.Alias;
         }

         foreach (DataTable table in SecondaryDataTables)
         {
            IEnumerable<AxisExpressionParsed> extraExpressions = GetExtraExpressionsForTable(table);
            foreach (AxisExpressionParsed e in extraExpressions)
            {
               // The first suggestion that compares equal wins, even if a later table offers the
               // same expression.
               if (parsedExpression.IsEqualTo(e, false, false))
               {
                  return e.Alias;
               }
            }
         }

         return this.GetDefaultDisplayName(expressionIndex, excludeAlias, useShortName);
      }

      public bool SupportsDataType(DataType dataType) =>
         dataType == DataType.String;

      public string GetAxisName() =>
         string.Empty;

      public Color GetColor(int index) =>
         Color.Empty;

      public T GetService<T>()
         where T : class =>
         column.Context.GetService<T>();

      /// <summary>
      /// Clears the whole expression whatever the index, since only one expression is held.
      /// </summary>
      public void RemoveExpression(int index) =>
         column.DisplayValueSettings.Expression = string.Empty;

      /// <summary>
      /// Always throws, in line with IsAggregationEnabled being false.
      /// </summary>
      public void SetAggregationMethod(int index, string aggregationMethodName) =>
         throw ExceptionHelper.InvalidOperation("Label expressions should not be aggregated");

      /// <summary>
      /// The heuristic and non-heuristic variants behave the same, and the index is ignored.
      /// </summary>
      public void SetExpressionWithHeuristics(AxisExpressionParsed expression, int index) =>
         SetExpression(expression.AsValidatedColumnExpression);

      public void SetExpressionWithoutHeuristics(AxisExpressionParsed expression, int index) =>
         SetExpression(expression.AsValidatedColumnExpression);

      /// <summary>
      /// Empty input clears the expression; otherwise only the first axis expression is stored, and
      /// firstIndex and lastIndex are ignored.
      /// </summary>
      public void SetExpressionsWithHeuristics(PlotExpressionParsed expressions,
         int firstIndex,
         int lastIndex)
      {
         if (expressions.IsEmpty)
         {
            Expression = string.Empty;
            return;
         }

         SetExpression(expressions.AxisExpressions[0].AsValidatedColumnExpression);
      }

      public void SetExpressionsWithoutHeuristics(PlotExpressionParsed expressions)
      {
         if (expressions.IsEmpty)
         {
            Expression = string.Empty;
            return;
         }

         SetExpression(expressions.AxisExpressions[0].AsValidatedColumnExpression);
      }

      /// <summary>
      /// Stores the expression's input text, so the column settings keep a string that
      /// InternalExpressions reparses later.
      /// </summary>
      private void SetExpression(ColumnExpressionParsed expression) =>
         Expression = expression.InputString;
   }
}
