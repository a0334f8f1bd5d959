/*
 * Holds a text search string as an undoable, persisted property and derives the filtered row
 * selection from it through a runtime property that is recomputed when the value, the old data
 * column or the table name changes. ComputeFilteredRows snapshots the value into a TextFilterState
 * and hands it to NewTextFilterCalculator, which builds a query over the filter's column.
 * Initialize and Update write script calls that create and refresh the client widget with the
 * current value, and Modify writes client input back into Value.
 */
namespace Elteno.Dxp.Application.Filters
{
	using System;
	using System.Runtime.Serialization;
	using System.Text;
	using Elteno.Dxp.Application.Tools;
	using Elteno.Dxp.Application.Properties;
	using Elteno.Dxp.Application.Visuals.Components;
	using Elteno.Dxp.Application.WebView;
	using Elteno.Dxp.Data;
	using Elteno.Dxp.Data.Computations.Internals;
	using Elteno.Dxp.Data.Expressions;
	using Elteno.Dxp.Data.Expressions.Search;
	using Elteno.Dxp.Data.Selections;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Diagnostics;
	using Elteno.Dxp.Internal.Search.SyntaxTree;
	using Elteno.Dxp.Json;
	using Elteno.Dxp.Framework.ApplicationModel;

/// <summary>
	/// A text search filter.
	/// </summary>
	[Serializable]
	[ApiVersion("2.0")]
	[PersistenceVersion(2, 0)]
	[ToolContext]
	public sealed class TextFilter : ColumnFilter, ITextFilter
	{
		/// <summary>
		/// Defines the property names of <c>TextFilter</c>.
		/// </summary>
		[ApiVersion("2.0")]
		public new abstract class PropertyNames : ColumnFilter.PropertyNames
		{
			/// <summary>
			/// Protects class from being instantiated.
			/// </summary>
			protected PropertyNames() { }

			/// <summary>
			/// The value of the filter.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName Value = CreatePropertyName("Value");
		}

		/// <summary>
		/// Shared static delegates; the framework passes the owning node in, so each compute or
		/// trigger call casts it back to the filter type.
		/// </summary>
		static readonly StatelessPropertyComputer<Selection> FilteredRowsCompute = ComputeFilteredRows;
		static readonly StatelessDependencyDeclarer FilteredRowsTrigger = GetFilteredRowsTrigger;

		/// <summary>
		/// Not serialized, so both constructors must rebuild it through InitRuntimeProperties after
		/// the base and value properties exist.
		/// </summary>
		[NonSerialized]
		private readonly RuntimeProperty<Selection> filteredRows;
		private readonly UndoableProperty<string> value;

		/// <exclude/>
		[DoNotUseOutsideAssembly]
		internal TextFilter(DataColumn dataColumn)
			: base(dataColumn)
		{
			// An empty default makes ModifiedSymbols false and makes the calculator return a full
			// selection.
			CreateProperty(PropertyNames.Value, out this.value, string.Empty);
			InitRuntimeProperties(out this.filteredRows);
		}

		TextFilter(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.Value, out this.value);

			InitRuntimeProperties(out this.filteredRows);
		}

		/// <summary>
		/// Gets the <see cref="Elteno"/> type.
		/// </summary>
		[ApiVersion("2.0")]
		public override TypeIdentifier TypeId
		{
			get { return FilterTypeIdentifiers.TextFilter; }
		}


		/// <summary>
		/// Gets or sets the value of this filter.
		/// </summary>
		[ApiVersion("2.0")]
		public string Value
		{
			[ApiVersion("2.0")]
			get
			{
				return value.Value;
			}
			[ApiVersion("2.0")]
			set
			{
				// A null assignment is ignored, so the stored value stays non-null through this
				// setter; Reset and Modify clear it with an empty string instead.
				if (value == null)
					return;
				// Counted on every non-null assignment, including one that repeats the current
				// value.
				CorePerformanceCounters.Filter.IncrementTextFilterChangeCount();
				this.value.Value = value;
			}
		}


		internal override Selection FilterSelection
		{
			get
			{
				return filteredRows.Value;
			}
		}

		internal override bool ModifiedSymbols
		{
			get
			{
				// Any non-empty value counts as modified, including "*", although "*" still yields
				// a full selection.
				return !string.IsNullOrEmpty(Value);
			}
		}

		/// <summary>
		/// Clears this filter, making is invisible.
		/// </summary>
		[ApiVersion("2.0")]
		public override void Reset()
		{
			Value = string.Empty;
		}

		/// <summary>
		/// Provides a textual description of the filter.
		/// </summary>
		[ApiVersion("2.0")]
		public override string ToString()
		{
			// Requires a Filter ancestor in the document; for a value abc the text ends with the
			// resource text followed by 'abc' in single quotes.
			return Context.GetAncestor<Filter>().Name + Elteno.Dxp.Application.Properties.Resources.TextFilterToString + "'" + Value + "'";
		}

		internal override int GetClientHeightCore()
		{
			return 24;
		}

		internal override Trigger GetAdditionalDescriptionTrigger()
		{
			return Trigger.NeverTrigger;
		}

		internal override string GetFilteringDescription()
		{
			return ToString();
		}

		internal override Trigger GetUpdateTrigger()
		{
			return Trigger.CreatePropertyTrigger(this, PropertyNames.Value);
		}

		/// <summary>
		/// The returned delegate ignores its column values and always hands back a dummy handle.
		/// </summary>
		internal override Func<DataColumnValues, StreamingSubscriptionHandle> GetSubscriptionDelegate()
		{
			return delegate(Elteno.Dxp.Data.DataColumnValues dcv)
			{
				return new DummyStreamingSubscriptionHandle();
			};
		}

		private static Selection ComputeFilteredRows(DocumentNode node)
		{
			TextFilter tf = (TextFilter)node;
			NewTextFilterCalculator calculator = new NewTextFilterCalculator(tf.DataColumnReference);
			TextFilterState state = tf.GetState();
			return calculator.CalculateFilterSelection(state);
		}

		/// <summary>
		/// The table name is part of the qualified column name in the generated query, so a rename
		/// must also recompute the selection.
		/// </summary>
		private static Trigger GetFilteredRowsTrigger(DocumentNode node)
		{
			ColumnFilter filter = (ColumnFilter)node;
			return Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(filter.DataTable, Elteno.Dxp.Data.DataTable.PropertyNames.Name),
				Trigger.CreatePropertyTrigger(node, PropertyNames.Value, PropertyNames.OldDataColumn)
				);
		}

		internal override void Initialize(StringBuilder scriptBuilder, string id, RenderPurpose renderPurpose, long token)
		{
			base.Initialize(scriptBuilder, id, renderPurpose, token);
			// Strings are JSON-serialized so they can be embedded as script literals; a null value
			// is sent as an empty string.
			scriptBuilder.AppendFormat("Elteno.Filters.TextFilter.create('#{0}',{1},{2});",
				id,
				JsonSerializer.Serialize(Elteno.Dxp.Application.Properties.Resources.TextFilterEmptyText),
				JsonSerializer.Serialize(Value ?? string.Empty));
		}

		/// <summary>
		/// A null or empty argument clears the filter; any other text is stored verbatim. The
		/// result is true in both cases.
		/// </summary>
		internal override bool Modify(string arguments, FilterViewContext viewContext)
		{
			if (string.IsNullOrEmpty(arguments))
			{
				Value = string.Empty;
			}
			else
			{
				Value = arguments;
			}
			return true;
		}

		internal override void Update(StringBuilder scriptBuilder, string id, UrlGenerator urlGenerator, int clientGeneration, long token, bool isStreaming)
		{
			base.Update(scriptBuilder, id, urlGenerator, clientGeneration, token, isStreaming);
			scriptBuilder.AppendFormat("Elteno.Filters.TextFilter.update('#{0}',{1});", id, JsonSerializer.Serialize(Value ?? string.Empty));
		}

		/// <summary>
		/// Serializes this node when it is serialized.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, value);
		}


		internal override Action<FilterBase> GetColumnValuesMaterializer()
		{
			return null;
		}

		private TextFilterState GetState()
		{
			return new TextFilterState(value.Value);
		}

		private void InitRuntimeProperties(out RuntimeProperty<Selection> filteredRowsRtp)
		{
			CreateRuntimeProperty(PropertyNames.FilteredRows, out filteredRowsRtp, FilteredRowsTrigger, FilteredRowsCompute);
		}

     /// <summary>
     /// Turns one search string into a row selection for a single column.
     /// </summary>
     private class NewTextFilterCalculator
     {
         private readonly DataColumn dataColumn;

			public NewTextFilterCalculator(DataColumn dataColumn)
			{
				this.dataColumn = dataColumn;
			}

			public Selection CalculateFilterSelection(TextFilterState state)
			{
				// Empty and "*" skip parsing and select every row.
				if ("*".Equals(state.SearchString) || string.IsNullOrEmpty(state.SearchString))
				{
            return Selection.CreateFull();
				}
            var fixedExpr = ExpressionParser.FixSearchExpression(state.SearchString);
				try
				{
               DataTable table = dataColumn.Context.GetAncestor<DataTable>();
               // Built from the column name and its ancestor table's name; used both by the
               // visitor and in the trailing IS NOT NULL test.
               QualifiedName qname = new QualifiedName(dataColumn.Properties.Name, table.Name);

               var expression = ExpressionParser.ParseSearchExpression(fixedExpr);
               // An unparsable or invalid search selects no rows rather than every row.
               if (expression == null || !expression.IsValid)
               {
                  return Selection.CreateEmpty();
               }
               // The flag is true for any column whose data type is not String.
               GenerateExpressionVisitor visitor = new GenerateExpressionVisitor(qname, dataColumn.DataType != DataType.String);
					if (table.IsExternal)
					{
						// Without MATCH_TEXT support each match term becomes TRUE, so only the IS
						// NOT NULL clause restricts the rows.
						if (!table.Capabilites.SupportsMatchTextFunction(dataColumn))
						{
							visitor.CreateMatchFunctionCall = delegate(QualifiedName qualifiedColumnName, ColumnSearchName columnSearchName)
							{	return "TRUE";};
						}
						else
						{
							visitor.CreateMatchFunctionCall = delegate(QualifiedName qualifiedColumnName, ColumnSearchName columnSearchName)
							{
								string name = columnSearchName.Name;
								// Order matters: backslashes are doubled first so the escapes
								// added next are not doubled again, and literal % and _ are
								// escaped before * is turned into the % wildcard. Example: a_b*
								// becomes a\_b%.
								name = name.Replace("\\", "\\\\");
								name = name.Replace("%", "\\%");
								name = name.Replace("_", "\\_");
								name = name.Replace("*", "%");
								return "MATCH_TEXT(" + ExpressionUtilities.EscapeQualifiedName(qualifiedColumnName) + ", " + ExpressionUtilities.EscapeStringLiteral(name) + ")";
							};
						}
					}
					
					// The final query has the form (search expression) AND column IS NOT NULL, so
					// rows with a null in the column never match.
					StringBuilder builder = new StringBuilder("(");
					builder.Append(expression.SyntaxTree.Accept(visitor));
					builder.Append(") AND ");
                  Utilities.AppendIdentifier(builder, qname);
					builder.Append(" IS NOT NULL");
					return Selection.CreateFromQuery(builder.ToString(), table, 1);
				}
				catch (Elteno.Dxp.Data.Exceptions.ExpressionException)
				{
					return Selection.CreateEmpty();
				}
				catch (ArgumentException)
				{
					return Selection.CreateEmpty();
				}
			}
		}

		/// <summary>
		/// Immutable snapshot of the search string, taken from the stored value when the selection
		/// is computed.
		/// </summary>
		private class TextFilterState
		{
			private readonly string searchString;

			public TextFilterState(string searchString)
			{
				this.searchString = searchString;
			}

			public string SearchString
			{
				get
				{
					return searchString;
				}
			}
		}
	}
}
