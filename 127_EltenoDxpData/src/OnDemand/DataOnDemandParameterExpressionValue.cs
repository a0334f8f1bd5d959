using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.Preprocessing;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.OnDemand {
	/// <summary>
	/// Expression based data on demand parameter value.
	/// </summary>
	/// <remarks>
	/// This class is immutable.
	/// </remarks>
	[Serializable]
	[PersistenceVersion(6, 0)]
	internal sealed class DataOnDemandParameterExpressionValue : DataOnDemandParameterSimpleValue {
		private readonly ImmutableList<string> selectionNames;

		/// <summary>
		/// Initializes a new instance of the <see cref="DataOnDemandParameterExpressionValue"/> class.
		/// </summary>
		/// <param name="expression">The parameter value expression.</param>
		/// <param name="selectionNames">The names of the selections to apply to the expression when the parameter is evaluated.</param>
		/// <param name="includeActiveFiltering">If <see latex="true"/>, all active filtering will be applied to the expression when the parameter is evaluated.</param>
		/// <param name="rowCountLimit">The number of rows to fetch. '0' means no limit.</param>
		/// <param name="includeNull">If <see latex="true"/>, an unencoded null value will be added to this parameter value.</param>
		/// <param name="distinctValues">If <see latex="true"/> constant values have to be unique; e.g. duplicates are not allowed.</param>
		public DataOnDemandParameterExpressionValue(string expression, ICollection<string> selectionNames, bool includeActiveFiltering, int rowCountLimit, bool includeNull, bool distinctValues)
			: base(includeNull, distinctValues) {
			// Rejects a null or empty expression up front, so every instance always has a
			// non-empty Expression to parse and wrap.
			Robustness.ValidateArgumentNotNullOrEmptyString("expression", expression);
			Expression = expression;
			// A null selection list is stored as an empty list, so SelectionNames is never null;
			// the list is copied into an immutable one, so later changes to the caller's
			// collection do not reach this value.
			this.selectionNames = new ImmutableList<string>(selectionNames ?? new List<string>());
			IncludeActiveFiltering = includeActiveFiltering;
			RowCountLimit = rowCountLimit;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DataOnDemandParameterExpressionValue"/> class.
		/// </summary>
		/// <param name="expression">The parameter value expression.</param>
		/// <param name="selectionName">The name of the selection to apply to the expression when the parameter is evaluated; may be <see latex="null"/> to apply empty selection.</param>
		/// <param name="includeActiveFiltering">If <see latex="true"/>, all active filtering will be applied to the expression when the parameter is evaluated.</param>
		/// <param name="rowCountLimit">The number of rows to fetch. '0' means no limit.</param>
		public DataOnDemandParameterExpressionValue(string expression, string selectionName, bool includeActiveFiltering, int rowCountLimit)
			: this(expression, Convert(selectionName), includeActiveFiltering, rowCountLimit, false, false) {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DataOnDemandParameterExpressionValue"/> class.
		/// </summary>
		/// <param name="expression">The parameter value expression.</param>
		/// <param name="selectionName">The name of the selection to apply to the expression when the parameter is evaluated; may be <see latex="null"/> to apply empty selection.</param>
		public DataOnDemandParameterExpressionValue(string expression, string selectionName)
			: this(expression, selectionName, false, 0) {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DataOnDemandParameterExpressionValue"/> class.
		/// </summary>
		/// <param name="expression">The parameter value expression.</param>
		public DataOnDemandParameterExpressionValue(string expression)
			: this(expression, new List<string>(), false, 0, false, false) {
		}

		#region Deserialization constructor

		private DataOnDemandParameterExpressionValue(SerializationInfo info, StreamingContext context)
			: base(info, context) {
			// These keys must match the ones written in GetObjectData; renaming either side breaks
			// loading of saved documents.
			Expression = info.GetString("Expression");
			selectionNames = (ImmutableList<string>)info.GetValue("SelectionNames", typeof(ImmutableList<string>));
			IncludeActiveFiltering = info.GetBoolean("IncludeActiveFiltering");
			RowCountLimit = info.GetInt32("RowCountLimit");
		}

		#endregion

		/// <summary>
		/// Gets the expression of this value.
		/// </summary>
		public string Expression { get; private set; }

		/// <summary>
		/// Gets the names of the selection schemes to be used when the expression is evaluated.
		/// </summary>
		public IList<string> SelectionNames {
			// Exposed as IList but backed by the immutable list, so callers can index it without
			// being able to edit the stored names.
			get { return selectionNames; }
		}

		/// <summary>
		/// Gets a value indicating whether the result of the parameter should be filtered according to the current active filtering schemes in the data set when evaluated or not.
		/// </summary>
		public bool IncludeActiveFiltering { get; private set; }

		/// <summary>
		/// Gets the limited number of rows to fetch.
		/// </summary>
		/// <remarks>A value of '0' means no limit.</remarks>
		public int RowCountLimit { get; private set; }

		/// <summary>
		/// Gets the name of the qualified column name (if an exact match).
		/// </summary>
		public bool TryGetQualifiedColumnName(out QualifiedName columnName) {
			columnName = null;
			// Parsed with an empty preprocessor context, so the expression is read as written,
			// without document-specific substitutions.
			var columnExpr = ColumnExpressionParsed.Create(Expression, PreprocessorContext.Empty);
			// Only a bare column reference counts: preprocessor entities or comments mean the text
			// is more than a plain column name, so no name is reported.
			if (columnExpr.IsValid && !columnExpr.IsPreprocessorEntitiesUsed && !columnExpr.Comments.Any()) {
				// Any other syntax tree shape, such as a function call or literal, yields null
				// here and falls through to false.
				var parsedColumnObj = columnExpr.SyntaxTree.As<ParsedColumnObject>();
				if (parsedColumnObj != null) {
					columnName = parsedColumnObj.QualifiedColumnName;
					return true;
				}
			}
			return false;
		}

		/// <see cref="DataOnDemandParameterValue.Accept"/>
		public override void Accept(IDataOnDemandParameterValueVisitor visitor) {
			visitor.Visit(this);
		}

		/// <see cref="DataOnDemandParameterSimpleValue.GetObjectData"/>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
			info.AddValue("Expression", Expression);
			info.AddValue("SelectionNames", selectionNames);
			info.AddValue("IncludeActiveFiltering", IncludeActiveFiltering);
			info.AddValue("RowCountLimit", RowCountLimit);
		}

		/// <summary>
		/// Turns an optional single selection into a list: null gives an empty list, meaning no
		/// selection is applied; any other value gives a one-item list.
		/// </summary>
		private static ICollection<string> Convert(string selectionName) {
			var selections = new List<string>();
			if (selectionName != null) {
				selections.Add(selectionName);
			}
			return selections;
		}
	}
}
