/*
 * Checks a curve expression before it is used, reporting the outcome as a bool plus a user-facing
 * errorMessage instead of throwing. Both overloads follow the same steps: parse, qualify names
 * against a table, and register that table as a fake table in a type-check context. Next they
 * check that each method is a public column or aggregation method and each column exists. Last,
 * the return type must be numeric. The first overload invents a table holding only Real columns X
 * and x. The second uses the real table's non-hierarchy columns and adds X and x only where
 * missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Visuals.FittingModels {
	internal class CurveExpressionValidator {
		public static bool IsExpressionValid(IMethodRegistry methodRegistry, GlobalMethodRegistry globalMethodRegistry, IDataPropertyRegistry propertyRegistry, string expression, CxxSession session, out string errorMessage) {
			Robustness.ValidateArgumentNotNull("methodRegistry", methodRegistry);

			var parsedExpression = GetExpressionHandle(expression, out errorMessage);

			if(parsedExpression == null) {
				return false;
			}

			// A fresh GUID string names the fake table, so the qualified names can only resolve
			// against the table added below.
			var table = Guid.NewGuid().ToString();

			parsedExpression = parsedExpression.QualifyNames(table);
			var f = new QualifiedTypeCheckContext(globalMethodRegistry, propertyRegistry, session);

			// The names, properties and origin lists are matched by position, so X and x each get
			// Real default properties and a Temporary origin.
			var columnProperties = new ImmutableList<ImmutableDataColumnProperties>(
				DataType.Real.DefaultProperties,
				DataType.Real.DefaultProperties
				);
			var columnOrigins = new ImmutableList<ColumnOrigin>(ColumnOrigin.Temporary, ColumnOrigin.Temporary);

			f.AddFakeTable(table, new ImmutableList<string>("X", "x"), columnProperties, columnOrigins, methodRegistry.TypeCheckMethodRegistry);

			if (!ValidateExpressionMethodsAndColumns(parsedExpression, methodRegistry, f, out errorMessage)) {
				return false;
			}

			var returnColumnOrigin = ColumnOrigin.Temporary;
			try {
				// The type check can throw ExpressionException, for example on mismatched argument
				// types, which becomes an error message rather than escaping.
				DataType dataType = parsedExpression.GetExpressionReturnType(f, table, out returnColumnOrigin);
				if (!dataType.IsNumeric) {
					errorMessage = Elteno.Dxp.Application.Properties.Resources.ExpressionErrorNonNumeric.FormatInvariant(dataType.Name);
					return false;
				}
			}
			catch (ExpressionException ee) {
				errorMessage = GetExpressionExceptionErrorMessage(ee);
				return false;
			}
			return true;
		}

		public static bool IsExpressionValid(DataTable table, GlobalMethodRegistry globalMethodRegistry, string expression, out string errorMessage) {
			Robustness.ValidateArgumentNotNull("table", table);

			var parsedExpression = GetExpressionHandle(expression, out errorMessage);

			if (parsedExpression == null) {
				return false;
			}

			parsedExpression = parsedExpression.QualifyNames(table.Name);
			var session = table.Context.GetService<CxxSession>();
			var typeRegistry = table.Context.GetService<IDataPropertyRegistry>();
			var f = new QualifiedTypeCheckContext(globalMethodRegistry, typeRegistry, session);
			var columnNames = new ImmutableListBuilder<string>();
			var columnTypes = new ImmutableListBuilder<ImmutableDataColumnProperties>();
			var columnOrigins = new ImmutableListBuilder<ColumnOrigin>();

			var tableColNames = new Set<string>();
			foreach (DataColumn dc in table.Columns) {
				// Hierarchy columns are left out, so an expression naming one fails the column
				// check as an unknown variable.
				if (!dc.IsHierarchyColumn) {
					columnNames.Add(dc.Name);
					tableColNames.Add(dc.Name);
					columnTypes.Add(ImmutableDataColumnProperties.CreateForTypeCheck(dc.ImplementationColumn.Properties, typeRegistry));
					columnOrigins.Add(dc.ImplementationColumn.ColumnOrigin);
				}
			}

			// X and x are added only when absent, so a table column already called "x" keeps its
			// own type while a Real "X" is still appended.
			if (!tableColNames.Contains("X")) {
				columnNames.Add("X");
				columnTypes.Add(DataType.Real.DefaultProperties);
				columnOrigins.Add(ColumnOrigin.Temporary);
			}

			if (!tableColNames.Contains("x")) {
				columnNames.Add("x");
				columnTypes.Add(DataType.Real.DefaultProperties);
				columnOrigins.Add(ColumnOrigin.Temporary);
			}

			// The three builders were filled in the same order, keeping each name aligned with its
			// properties and origin.
			f.AddFakeTable(table.Name, columnNames.Build(), columnTypes.Build(), columnOrigins.Build(), table.Capabilites.MethodRegistry.TypeCheckMethodRegistry);

			if (!ValidateExpressionMethodsAndColumns(parsedExpression, table.Capabilites.MethodRegistry, f, out errorMessage)) {
				return false;
			}

			var returnColumnOrigin = ColumnOrigin.Temporary;
			try {
				DataType dataType = parsedExpression.GetExpressionReturnType(f, table.Name, out returnColumnOrigin);
				if (!dataType.IsNumeric) {
					errorMessage = Elteno.Dxp.Application.Properties.Resources.ExpressionErrorNonNumeric.FormatInvariant(dataType.Name);
					return false;
				}
			}
			catch (ExpressionException ee) {
				errorMessage = GetExpressionExceptionErrorMessage(ee);
				return false;
			}
			return true;
		}

		private static ColumnExpressionParsed GetExpressionHandle(string expression, out string errorMessage) {
			// Stays empty on a successful parse; callers rely on errorMessage being set on every
			// path.
			errorMessage = String.Empty;

			try {
				var parsedExpression = ExpressionParser.ParseColumnExpressionWithException(expression);
				return parsedExpression;
			}
			catch (ExpressionException ee) {
				errorMessage = GetExpressionExceptionErrorMessage(ee);
				return null;
			}
		}

		private static bool ValidateExpressionMethodsAndColumns(ColumnExpressionParsed handle, IMethodRegistry methodRegistry, QualifiedTypeCheckContext validator, out string errorMessage) {
			// Method names match ignoring case, so "SIN" and "sin" both pass; columns are checked
			// by the type-check context instead.
			var methods = new Set<string>(StringComparer.OrdinalIgnoreCase);
			methods.AddRange(methodRegistry.GetPublicMethods(DataMethodCategory.ColumnMethod, DataMethodCategory.AggregationMethod).Select(m => m.Name));
			// Methods are checked before columns, and the first unknown name alone is reported.
			foreach (var name in handle.MethodNames) {
				if (!methods.Contains(name)) {
					// Method not in the list of available methods
					errorMessage = Elteno.Dxp.Application.Properties.Resources.ExpressionErrorUnknownMethod.FormatInvariant(name);
					return false;
				}
			}
			foreach (QualifiedName col in handle.ColumnNamesQualified) {
				// validate that we cann find the column
				if (!validator.ContainsColumn(col)) {
					// Column not found
					errorMessage = Elteno.Dxp.Application.Properties.Resources.ExpressionErrorUnknownVariable.FormatInvariant(col.Name);
					return false;
				}
			}
			errorMessage = String.Empty;
			return true;
		}

		private static string GetExpressionExceptionErrorMessage(ExpressionException ee) {
			string errorMessage;
			var message = ExceptionHelper.GetUserMessage(ee);
			// Uses the generic parse-failure text when the exception carries no user message.
			if (String.IsNullOrEmpty(message)) {
				errorMessage = Elteno.Dxp.Application.Properties.Resources.UnableToParseExpression;
			}
			else {
				errorMessage = message;
			}
			return errorMessage;
		}
	}
}
