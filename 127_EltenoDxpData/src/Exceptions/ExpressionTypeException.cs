using System;
using System.Globalization;
using Elteno.Dxp.Data.Expressions.Parser;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.Properties;
using System.Runtime.Serialization;
using ExceptionHelper = Elteno.Dxp.Internal.Utilities.ExceptionHelper;

namespace Elteno.Dxp.Data.Exceptions
{
	/// <summary>
	/// Exception that indicates the presence of one or several type violations in an expression.
	/// </summary>
	[Serializable]
	[ApiVersion("2.0")]
	public class ExpressionTypeException : ExpressionException, IExpressionLayoutInformation
	{
		/// <summary>
		/// Null when the message-only constructor is used; every accessor below checks for that and
		/// falls back to null text or zero.
		/// </summary>
		private readonly ASTLayoutInformation layoutInformation;

		/// <summary>
		/// Initializes a new instance of the <see cref="ExpressionTypeException"/> class.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		[DoNotUseOutsideAssembly]
		internal ExpressionTypeException(string message) : base(message)
		{
		}

		[DoNotUseOutsideAssembly]
		internal ExpressionTypeException(string message, ASTLayoutInformation layoutInformation) : base(message)
		{
			this.layoutInformation = layoutInformation;
		}

		[DoNotUseOutsideAssembly]
		internal ExpressionTypeException(SerializationInfo serializationInfo, StreamingContext streamingContext)
			: base(serializationInfo, streamingContext)
		{
			// GetValue throws if "LayoutInformation" is absent, so data written without that entry
			// cannot be read back.
			layoutInformation = (ASTLayoutInformation)serializationInfo.GetValue("LayoutInformation", typeof(ASTLayoutInformation));
		}

		/// <summary>
		/// Explicit implementations forward to the internal properties so the public surface of
		/// this class does not gain Line and Column.
		/// </summary>
		int IExpressionLayoutInformation.Column { get { return Column; } }

		int IExpressionLayoutInformation.Line { get { return Line; } }

		string IExpressionLayoutInformation.Text
		{
			get { return (layoutInformation != null) ? layoutInformation.Text : null; }
		}

		internal int Column
		{
			// Zero stands for an unknown position when no layout was supplied.
			get { return (layoutInformation != null) ? layoutInformation.Column : 0; }
		}

		internal int Line
		{
			get { return (layoutInformation != null) ? layoutInformation.Line : 0; }
		}

		#region ISerializable Members

		[ApiVersion("2.0")]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Base data is written first and the layout entry afterwards; order does not matter
			// for reading because values are looked up by name.
			base.GetObjectData(info, context);
			info.AddValue("LayoutInformation", layoutInformation);
		}

		#endregion

		/// <summary>
		/// Unlike the other factories this one throws rather than returning, so callers cannot use
		/// its declared return value.
		/// </summary>
		internal static ExpressionTypeException CouldNotFindHierarchy(ParsedHierarchyObject hierarchyObject)
		{
			// The same object is named either an axis or a hierarchy in both the diagnostic and
			// the user message, e.g. "Could not find axis X."
			var hierarchyType = hierarchyObject.IsAxisHierarchy ? "axis" : "hierarchy";
			var resourceString = hierarchyObject.IsAxisHierarchy ? Resources.Expression_CouldNotFindAxis : Resources.Expression_CouldNotFindHierarchy;

			var exception = new ExpressionTypeException(string.Format(CultureInfo.InvariantCulture, "Could not find {0} {1}.", hierarchyType, hierarchyObject.Name));
			ExceptionHelper.SetUserMessage(exception, Localization.Format(resourceString, hierarchyObject.Name));
			throw exception;
		}

		/// <summary>
		/// Constructs an <see cref="ExpressionTypeException"/> with a general message about the expression being recursive.
		/// </summary>
		/// <param name="reason">Nonlocalized, diagnostic reason.</param>
		/// <returns>The new <see cref="ExpressionTypeException"/>.</returns>
		internal static ExpressionTypeException CyclicExpression(string reason)
		{
			// No user message is set here, so only the invariant diagnostic text is available.
			return new ExpressionTypeException(string.Format(CultureInfo.InvariantCulture, "Recursive expression due to - {0}", reason));
		}

		/// <summary>
		/// Constructs an <see cref="ExpressionTypeException"/> with a message about the expression being recursive by a column.
		/// </summary>
		/// <param name="columnName">The name of the column that caused the exception.</param>
		/// <returns>The new <see cref="ExpressionTypeException"/>.</returns>
		internal static ExpressionTypeException RecursiveExpressionDueToColumn(string columnName)
		{
			// Two messages: an invariant one for logs and a localized one shown to the user
			// through ExceptionHelper.
			var exception = new ExpressionTypeException(Localization.FormatInvariant("Recursive expression, the column '{0}' used causes the expression to be recursive.", columnName));
			ExceptionHelper.SetUserMessage(exception, Localization.Format(Resources.Expression_RecursiveExpressionByColumn, columnName));
			return exception;
		}

		/// <summary>
		/// Constructs an <see cref="ExpressionTypeException"/> with a message about group by over expression not being allowed in an aggregated view.
		/// </summary>
		/// <returns>The new <see cref="ExpressionTypeException"/>.</returns>
		internal static ExpressionTypeException GroupByOverInAggregatedView()
		{
			var exception = new ExpressionTypeException("Group by over expression not allowed in aggregated view");
			ExceptionHelper.SetUserMessage(exception, Resources.Expression_GroupByOverNotAllowed);
			return exception;
		}

		/// <summary>
		/// Constructs an <see cref="ExpressionTypeException"/> with a message about nested aggregation methods not being allowed.
		/// </summary>
		/// <returns>The new <see cref="ExpressionTypeException"/>.</returns>
		internal static ExpressionTypeException NestedAggregationMethods()
		{
			var exception = new ExpressionTypeException("Nested aggregation methods are not allowed.");
			ExceptionHelper.SetUserMessage(exception, Resources.Expression_NestedAggregationMethods);
			return exception;
		}

		/// <summary>
		/// Constructs an <see cref="ExpressionTypeException"/> with a message about a column not being in the group by clause.
		/// </summary>
		/// <param name="columnName">The name of the column that caused the exception.</param>
		/// <returns>The new <see cref="ExpressionTypeException"/>.</returns>
		internal static ExpressionTypeException ColumnNotInGroupByClause(string columnName)
		{
			var exception = new ExpressionTypeException(string.Format(CultureInfo.InvariantCulture, "Column {0} is not in group by clause and cannot be selected without aggregation method.", columnName));
			ExceptionHelper.SetUserMessage(exception, Localization.Format(Resources.Expression_ColumnNotInGroupBy, columnName));
			return exception;
		}

		/// <summary>
		/// Constructs an <see cref="ExpressionTypeException"/> with a message about using 
		/// aggregations with more than two arguments not being supported.
		/// </summary>
		/// <returns>The new <see cref="ExpressionTypeException"/>.</returns>
		internal static ExpressionTypeException AggregationsWithMoreThanTwoArgumentsNotSupportedInRules()
		{
			// Like CyclicExpression, this carries no localized user message.
			return new ExpressionTypeException("Aggregations with more than two arguments is not supported.");
		}
	}
}
