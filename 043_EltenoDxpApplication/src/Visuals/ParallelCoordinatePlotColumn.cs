using System;
using System.Runtime.Serialization;

using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Represents a value column in a parallel coordinate plot.
	/// </summary>
	/// <remarks>
	/// This class is instantiable directly by the user.
	/// </remarks>
	[Serializable]
	[ApiVersion("2.0")]
	[PersistenceVersion(2, 0)]
	public sealed class ParallelCoordinatePlotColumn : ExpressionColumn
	{

		#region Constructors

		/// <summary>
		/// Constructs a parallel coordinate plot column.
		/// </summary>
		/// <param name="expression">The expression of the plot axes.</param>
		/// <exception cref="System.ArgumentNullException"><paramref name="expression"/> is <see langword="null"/>.</exception>
		[ApiVersion("2.0")]
		public ParallelCoordinatePlotColumn(string expression)
			: base(expression)
		{

		}

		/// <summary>
		/// Used by AddSubset when it builds a column from a parsed plot expression, plain or with a
		/// default aggregation method.
		/// </summary>
		internal ParallelCoordinatePlotColumn(PlotExpressionParsed expression)
			: base(expression)
		{
		}

		internal ParallelCoordinatePlotColumn(AxisExpressionParsed expression)
			: base(expression)
		{
		}

		#endregion

		#region Public members

		/// <summary>
		/// Gets the name of the column.
		/// </summary>
		public string Name
		{
			[ApiVersion("2.0")]
			get { return DisplayName; }
		}

		/// <summary>
		/// Gets the name of the data column that is used in column subset configuration.
		/// </summary>
		public string DataColumnName
		{
			[ApiVersion("2.0")]
			get
			{
				// Uses the first column reference in the expression, so an aggregated expression
				// still reports its underlying data column name. This is the value GetColumnByName
				// compares against.
				return InternalExpression.FirstColumnNameQualified.Name;
			}
		}

		internal override bool GenerateNumericColumn
		{
			// Always true, so the values of every axis are generated as a numeric column.
			get { return true; }
		}

		/// <summary>
		/// String representation of the parallel coordinate plot column
		/// </summary>
		public override string ToString()
		{
			// Returns the display name, so list views show the same text as the axis label.
			return Name;
		}
		#endregion

		#region Serialization

		/// <summary>
		/// Deserialization constructor; the base class restores the expression and this type adds
		/// no state of its own.
		/// </summary>
		private ParallelCoordinatePlotColumn(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// Puts serialized properties into a provided serialization info.
		/// </summary>
		/// <param name="info">The holder for serialized properties.</param>
		/// <param name="context">The streaming context to serialize to.</param>
		protected override void GetObjectData(SerializationInfo info,
			StreamingContext context)
		{
			// Nothing is added beyond the base state, so the saved form matches the base column.
			base.GetObjectData(info, context);
		}

		#endregion
	}
}
