/*
 * Restricts an expression editor to row-based column methods on one fixed table. The constructor
 * locks the table and turns off qualified names. GetMethodSections builds the function list from
 * column methods that pass RowMethodFilter, and FilterPredicate applies the same filter plus a
 * preprocessor check. Validate parses the expression and throws on the first rule it finds broken:
 * parse errors, preprocessor syntax, no column reference, cube measure columns, and property
 * references when those are disabled. It then runs a type check that allows only row methods, and
 * finally the base validation. Execute does nothing, so this class only edits and validates.
 */
#nullable disable
namespace Elteno.Dxp.Forms.Visuals
{
	using Elteno.Dxp.Data;
	using Elteno.Dxp.Data.Computations;
	using Elteno.Dxp.Data.Exceptions;
	using Elteno.Dxp.Data.Expressions;
	using Data.Ncfe;
	using Elteno.Dxp.Framework.ImmutableCollections;
	using Elteno.Dxp.Internal.Utilities;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	
	/// <summary>
	/// An expression editing class that restricts the expression to allow referencing only column methods.	
	/// </summary>
	internal class ColumnRelationExpression : ExpressionBase
	{
		/// <summary>
		/// When true, ShowColumnProperties and ShowTableProperties report false, and Validate
		/// rejects expressions that reference column or data table properties.
		/// </summary>
		private readonly bool disableColumnAndTableProperties;

		/// <summary>
		/// Creates a new instance of <see cref="ColumnRelationExpression"/>.
		/// </summary>
		/// <param name="sourceTable">Table where the expression is evaluated.</param>		
		/// <param name="resultLabelName">The model property this expression will populate.</param>
		/// <param name="disableColumnAndTableProperties">True to disable information functions.</param>
		public ColumnRelationExpression(IDataTable sourceTable, string resultLabelName, bool disableColumnAndTableProperties)
			: base(sourceTable, false, resultLabelName)
		{
			this.disableColumnAndTableProperties = disableColumnAndTableProperties;
			// Keeps the editor on the sourceTable passed in. Validate later qualifies the
			// unqualified names itself with SourceTable.Name.
			this.AllowChangeDataTable = false;
			this.UseQualifiedColumnNames = false;
		}


		/// <inheritdoc />
		public override bool AllowsPreProcessorSyntax
		{
			get
			{
				// Because this returns false, FilterPredicate drops every preprocessor method and
				// Validate rejects any preprocessor syntax.
				return false;
			}
		}

		/// <inheritdoc />
		public override bool ShowColumnProperties
		{
			get
			{
				return !disableColumnAndTableProperties;
			}
		}

		/// <inheritdoc />
		public override bool ShowTableProperties
		{
			get
			{
				return !disableColumnAndTableProperties;
			}
		}

		/// <inheritdoc />
		public override bool FilterPredicate(IPublicMethod method)
		{
			// Uses the same row filter as GetMethodSections, so the methods the editor accepts
			// match the methods it lists.
			return RowMethodFilter.IsIncluded(method) && (AllowsPreProcessorSyntax || !method.IsPreprocessorMethod());
		}

		/// <inheritdoc />
		public override bool IsValidResultName(string testName)
		{
			//always valid since the options are passed in
			return true;
		}

		/// <inheritdoc />
		protected override void Execute()
		{
			//do nothing
		}

		internal override bool IsPreprocessorEntitiesUsed()
		{
			// Parses the current Expression on each call; no parse result is kept between calls.
			ColumnExpressionParsed parsed = ColumnExpressionParsed.Create(Expression);
			return parsed.IsPreprocessorEntitiesUsed;
		}

		/// <summary>
		/// A method is excluded when its section is empty or listed in InvalidSections, or when its
		/// name is in InvalidMethods. Past those checks, a DataAdapterMethodWrapper passes only if
		/// IsRowMethod, an INcfeMethod passes only if RowBased, and any other method type is
		/// excluded. Example: a method in the MathFunctions section is rejected before its type is
		/// examined.
		/// </summary>
		public static class RowMethodFilter
		{
			/// <summary>
			/// Compared ignoring case, so "columnproperty" is excluded as well.
			/// </summary>
			private static readonly HashSet<string> InvalidMethods = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase)
			{
				"DataTableProperty",
				"DocumentProperty",
				"ColumnProperty",
			};

			private static readonly HashSet<string> InvalidSections = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase)
			{
				Elteno.Dxp.Data.Computations.Sections.Operators,
				Elteno.Dxp.Data.Computations.Sections.BinningFunctions,
				Elteno.Dxp.Data.Computations.Sections.StatisticalFunctions,
				Elteno.Dxp.Data.Computations.Sections.MathFunctions,
				Elteno.Dxp.Data.Computations.Sections.LogicalFunctions,
				Elteno.Dxp.Data.Computations.Sections.RankingFunctions,
				Elteno.Dxp.Data.Computations.Sections.PropertyFunctions,
				Elteno.Dxp.Data.Computations.Sections.SpatialFunctions,
			};

			public static bool IsIncluded(IPublicMethod method)
			{
				if (string.IsNullOrEmpty(method.Section))
				{
					return false;
				}
				if (InvalidSections.Contains(method.Section))
				{
					return false;
				}
				if (InvalidMethods.Contains(method.Name))
				{
					return false;
				}
				// The wrapper check comes before the INcfeMethod check, so a wrapper is judged
				// only by IsRowMethod.
				if (method is DataAdapterMethodWrapper wrapper)
				{
					return wrapper.IsRowMethod;
				}
				if (!(method is Elteno.Dxp.Data.Computations.Internals.INcfeMethod emAdapter))
				{
					return false;
				}
				return emAdapter.RowBased;
			}
		}

		/// <inheritdoc />
		protected override MethodSections GetMethodSections()
		{
			var sections = new MethodSections();

			// Takes only column methods from the table's registry and drops those RowMethodFilter
			// rejects.
			var methods = SourceTable.MethodRegistry.GetPublicMethods(DataMethodCategory.ColumnMethod).Where(RowMethodFilter.IsIncluded);

			var noDups = RemoveDuplicates(methods);

			// Every section is registered in this first pass, before the second pass adds any
			// method under it.
			foreach (IPublicMethod method in noDups.Values)
			{
				sections.AddSection(method.Section);
			}

			foreach (IPublicMethod method in noDups.Values)
			{
				sections.AddMethod(method.Section, method);
			}

			// Sorting runs once, after every section and method has been added.
			sections.Sort();

			return sections;
		}

		/// <inheritdoc />
		protected override void Validate()
		{
			ColumnExpressionParsed parsed = ColumnExpressionParsed.Create(Expression);
			if (!parsed.IsValid)
			{
				throw parsed.ParseException;
			}

			// Preprocessor syntax is checked right after parsing, so it is reported ahead of the
			// other rules.
			if (!AllowsPreProcessorSyntax && parsed.IsPreprocessorEntitiesUsed)
			{
				throw new ExpressionException("Preprocessor syntax is not supported.").SetUserMessage(Elteno.Dxp.Data.Properties.Resources.PreprocessorSyntaxIsNotSupported);
			}

			// do not allow empty expressions 
			if (parsed.ColumnNamesQualified.Count == 0)
			{
				throw new ExpressionException("The expression must reference a column.").SetUserMessage(Properties.Resources.ExpressionMustReferenceColumn);
			}

			// The user should not have the possibility to enter cube column name
			foreach (QualifiedName qn in parsed.ColumnNamesQualified)
			{
				// Only names that resolve to a DataColumn are checked here. Unresolved names, and
				// columns of other types, pass through to the type check below.
				if (SourceTable.TryGetColumn(qn.Name, out var col) && col is DataColumn dataColumn)
				{
					if (dataColumn.Values.IsCubeMeasure)
					{
						throw new ExpressionException($"Column '{qn.Name}' is not allowed to use.").SetUserMessage(Localization.Format(Properties.Resources.ColumnNotAllowed, qn.Name));
					}
				}
			}

			if (disableColumnAndTableProperties)
			{
				// Parses again from Expression. The third out value of
				// IsReferencingPropertiesOfType is discarded, so only column and table property
				// references are rejected.
				ColumnExpressionParsed p = ColumnExpressionParsed.Create(Expression);
				if (p.IsValid)
				{
					p.IsReferencingPropertiesOfType(out var refColumnProperty, out var refTableProperty, out _);
					if (refColumnProperty)
					{
						throw new ExpressionException("Column properties are not supported.").SetUserMessage(Properties.Resources.ColumnPropertiesNotSupported);
					}

					if (refTableProperty)
					{
						throw new ExpressionException("Data table properties are not supported.").SetUserMessage(Properties.Resources.DataTablePropertiesNotSupported);
					}
				}
			}

			parsed.ValidateNoPlotExpressionParts();

			QualifiedTypeCheckContext typeCheckContext;
			// A real DataTable supplies its own type context. Any other IDataTable is described
			// through a fake table of the same name, with one entry per column: its name, a copy
			// of its properties, and a Temporary origin.
			if (SourceTable is DataTable dataTable)
			{
				typeCheckContext = new QualifiedTypeCheckContext(dataTable, (Elteno.Dxp.Data.DataProperties.IDataPropertyRegistry)null);
			}
			else
			{
				// Set up a fake table for validation
				var colNames = new ImmutableListBuilder<string>();
				var properties = new ImmutableListBuilder<Elteno.Dxp.Data.DataProperties.ImmutableDataColumnProperties>();
				var colOrigins = new ImmutableListBuilder<ColumnOrigin>();
				for (int i = 0, n = SourceTable.ColumnCount; i < n; i++)
				{
					IDataColumn col = SourceTable[i];
					colNames.Add(col.Properties.Name);
					properties.Add(new Elteno.Dxp.Data.DataProperties.ImmutableDataColumnProperties(col.Properties));
					colOrigins.Add(ColumnOrigin.Temporary);
				}
				typeCheckContext = new QualifiedTypeCheckContext(SourceTable.GlobalMethodRegistry, SourceTable.PropertyRegistry, SourceTable.CxxSession);
				typeCheckContext.AddFakeTable(SourceTable.Name, colNames.Build(), properties.Build(), colOrigins.Build(),
					SourceTable.GlobalMethodRegistry);
			}


			try
			{
				// Names are qualified with SourceTable.Name to match the table the type context
				// registers under that name.
				var typedExpression = parsed.QualifyNames(SourceTable.Name).CreateTypecheckedExpression(typeCheckContext, SourceTable.Name);

				if (!typedExpression.ContainsOnlyRowMethods())
				{
					throw new ExpressionException("One or more methods used in this expression are not valid.").SetUserMessage(Properties.Resources.CustomExpression_OnlyRowMethods);
				}
			}
			catch (ExpressionTypeException exception)
			{
				// Type errors are rewrapped as ExpressionException, keeping the original as inner
				// exception and its message for the user.
				throw new ExpressionException("Invalid expression.", exception).SetUserMessage(exception.Message);
			}

			// The base validation runs only after every check above has passed.
			base.Validate();
		}
	}
}
