/*
 * Implements a dialog view for editing a boolean where-clause expression that lives on an
 * expression adapter. The client calls read methods to fetch the starting expression, request
 * autocomplete items and validate text, and modify methods to commit or close. GetExpression
 * returns the expression captured at construction. SetExpression writes to the live adapter and
 * closes the dialog. Validation and intellisense do not use the live adapter; each read builds a
 * new WhereClauseExpressionAdapter over the snapshot node it is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Elteno.Dxp.Application.ExpressionAdapter;
using Elteno.Dxp.Application.SyntaxHighlight;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Visuals.WhereClauseExpression;
using ValidationResult = Elteno.Dxp.Visuals.WhereClauseExpression.ValidationResult;

namespace Elteno.Dxp.Web.Forms.Visuals
{
	internal sealed class WhereClauseExpressionWebView : DialogWebView<DocumentNode>
	{
		private readonly IExpressionAdapter liveAdapter;
		private readonly string expression;

		public WhereClauseExpressionWebView(DocumentNode model, IExpressionAdapter liveAdapter)
			: base(model)
		{
			this.liveAdapter = liveAdapter;
			// Captured once, so later changes to the live adapter do not change what GetExpression
			// reports.
			this.expression = this.liveAdapter.Expression;
		}

		public IExpressionAdapter LiveAdapter
		{
			get { return this.liveAdapter; }
		}

		/// <inheritdoc />
		protected override void GetInitializationScriptCore(StringBuilder scriptBuilder, DocumentNode snapshotNode)
		{
			scriptBuilder.AppendFormat("Elteno.Visuals.WhereClauseExpression.initialize('{0}');", this.Id);
		}

		/// <inheritdoc />
		protected override void InvokeModifyImpl(string method, string args)
		{
			// Method names are matched with ordinal, case-sensitive comparison.
			if ("Close".Equals(method, StringComparison.Ordinal))
			{
				this.Close();
				return;
			}

			if ("SetExpression".Equals(method, StringComparison.Ordinal))
			{
				var data = DialogData.FromJson(args);

				// The committed text is assigned as received; this path does not call Validate.
				this.liveAdapter.Expression = data.Expression;
				this.Close();

				return;
			}

			// Any other method name is passed to the base implementation.
			base.InvokeModifyImpl(method, args);
		}

		protected override IReadResult InvokeReadImpl(string method, string args, DocumentNode snapshotNode, ReadContext readContext)
		{
			if ("GetExpression".Equals(method, StringComparison.Ordinal))
			{
				// A null starting expression is sent to the client as an empty string.
				var result = new DialogData(this.expression ?? string.Empty);
				return result.AsReadResult();
			}

			// Built for every read other than GetExpression, including unrecognised methods that
			// end up in the base.
			var expressionAdapter = new WhereClauseExpressionAdapter(snapshotNode);

			if ("ProvideIntellisense".Equals(method, StringComparison.Ordinal))
			{
				var result = ProvideIntellisense(args, expressionAdapter);
				return result.AsReadResult();
			}

			if ("ValidateExpression".Equals(method, StringComparison.Ordinal))
			{
				var result = this.Validate(args, expressionAdapter);
				return result.AsReadResult();
			}

			return base.InvokeReadImpl(method, args, snapshotNode, readContext);
		}

		/// <summary>
		/// Left empty, so model update notifications cause no client refresh for this dialog.
		/// </summary>
		protected override void OnUpdateRequired(bool isStreaming)
		{
		}

		/// <summary>
		/// Minimal IScintilla over a single string: every line request returns the whole
		/// expression, the line number is always 0, and styling calls do nothing.
		/// </summary>
		private sealed class DummyScintilla : IScintilla
		{
			private readonly string expression;
			private readonly int location;

			public DummyScintilla(string expression, int location)
			{
				this.expression = expression;
				this.location = location;
			}

			public Encoding Encoding
			{
				get { return Encoding.UTF8; }
			}

			public void SetStyling(int lengthInBytes, int style)
			{
			}

			public char CharAt(int position)
			{
				// Indexes the string directly, so a position outside the expression throws
				// IndexOutOfRangeException.
				return this.expression[position];
			}

			public void StartStyling(int position, int mask)
			{
			}

			public string GetCurrentLine(out int caretPositionInBytesRelative, out int startPositionInBytesAbsolute, out int lineNumber)
			{
				lineNumber = 0;
				// Both the line start and the caret are reported as the client's location.
				startPositionInBytesAbsolute = this.location;
				caretPositionInBytesRelative = this.location;
				return this.expression;
			}

			public string GetLine(int lineNumber)
			{
				return this.expression;
			}
		}

		public void Close()
		{
			base.OnDialogClosed();
		}

		public static IExpressionAdapter CreateExpressionAdapter(DocumentNode model)
		{
			return new WhereClauseExpressionAdapter(model);
		}

		/// <summary>
		/// Checks run in order: blank text is accepted; then come parse errors, an alias,
		/// qualification with the table name, type checking, and finally the return type. For
		/// example, an expression comparing a column to a number type-checks to Boolean and passes,
		/// while one multiplying a column by 2 fails with a message naming its actual type and
		/// Boolean.
		/// </summary>
		private ValidationResult Validate(string expression, IExpressionAdapter adapter)
		{
			// Whitespace-only input trims to empty and is reported as valid with no message.
			var expr = expression.Trim();
			if (string.IsNullOrEmpty(expr))
			{
				return new ValidationResult(true, string.Empty);
			}

			var parsed = ColumnExpressionParsed.Create(expr, adapter.DataTable);
			if (!parsed.IsValid)
			{
				return new ValidationResult(false, parsed.ParseException.Message);
			}

			if (parsed.Alias != null)
			{
				return new ValidationResult(false, WebControlResources.ExpressionAliasNotAllowed);
			}

			// Check for extra expressions, e.g. "Year; Country Title" is considered a valid expression list for the axis selector
			parsed.ValidateNoPlotExpressionParts();

			// Names are qualified with the adapter's data table name before type checking.
			var qualifiedParsed = parsed.QualifyNames(adapter.DataTable.Name);
			ColumnExpressionTypeChecked typeChecked;
			// Any exception thrown by type checking becomes a failed result that carries the
			// exception's message.
			try
			{
				typeChecked = qualifiedParsed.CreateTypecheckedExpression(adapter.TypeCheckContext, adapter.DataTable.Name);
			}
			catch (Exception e)
			{
				return new ValidationResult(false, e.Message);
			}

			if (typeChecked.ReturnType.DataType != DataType.Boolean)
			{
				var msg = Localization.FormatInvariant(WebControlResources.WrongExpressionTypeOneTypeAllowed, typeChecked.ReturnType.DataType, DataType.Boolean);
				return new ValidationResult(false, msg);
			}

			return new ValidationResult(true, string.Empty);
		}

		/// <summary>
		/// Reads expression, location, line and generation from the JSON arguments; missing numbers
		/// default to 0 and a missing expression to null. Line and generation are echoed unchanged
		/// in the response.
		/// </summary>
		private static JsonBundle ProvideIntellisense(string args, IExpressionAdapter adapter)
		{
			var bundle = JsonBundle.Deserialize(args);

			var expression = bundle.GetString("expression", null);
			var position = bundle.GetInt("location", 0);
			var line = bundle.GetInt("line", 0);
			var generation = bundle.GetInt("generation", 0);

			var scintilla = new DummyScintilla(expression, position);
			var styler = new NcfeStyler(scintilla);

			var intellisense = new NcfeIntellisense(scintilla, styler);
			// The intellisense gets the adapter's table, type-check context, licensed methods and
			// pre-processor setting; the styler is then bound to that intellisense.
			intellisense.SetNcfeContext(adapter.DataTable, adapter.TypeCheckContext, adapter.LicensedMethodRegistry, adapter.AllowsPreProcessorSyntax, null);

			if (adapter.AllowCategorical)
			{
				intellisense.EnableCategoricalKeywordsAutoComplete();
			}

			styler.SetNcfeContext(intellisense);

			NcfeIntellisenseContext nIc;
			var items = intellisense.GetAutoCompleteListEx(out nIc);

			// Only return auto complete matches.
			if (!string.IsNullOrWhiteSpace(nIc.PartialWord))
			{
				var newItems = new List<NcfeIntellisense.Item>();

				foreach (var item in items)
				{
					// Case-insensitive prefix match: a partial word "su" keeps an item "Sum" and
					// drops "Avg".
					if (item.Text.StartsWith(nIc.PartialWord, StringComparison.OrdinalIgnoreCase))
					{
						newItems.Add(item);
					}
				}

				items = newItems;
			}
			else if (!nIc.InColumn)
			{
				// With no partial word and the caret outside a column, no items are returned.
				items = new List<NcfeIntellisense.Item>();
			}

			// "valid" is always true here; the items' texts and descriptions are sent as two
			// parallel lists in the same order.
			var response = new JsonBundle
			{
				["valid"] = true,
				["result"] = items.Select(i => i.Text).ToList(),
				["tooltips"] = items.Select(i => i.Description).ToList(),
				["expression"] = expression,
				["line"] = line,
				["generation"] = generation,
				["location"] = position,
				["inColumn"] = nIc.InColumn,
				["partialWord"] = nIc.PartialWord
			};

			return response;
		}
	}
}
