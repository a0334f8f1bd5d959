/*
 * Visualization subset whose rows are limited by a custom where-clause expression, stored as an
 * undoable ManagedExpression bound to the visualization's data table reference. The string
 * property wraps that managed expression: setting an empty value clears it, and reading a cleared
 * one gives null. ConfigurePlotData passes the preprocessed expression together with the ambient
 * clause into a selection configuration. SameAs compares subsets by input text before deferring to
 * the base comparison, and this class serializes only the managed expression.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Represents an interactive where-clause subset of a visualization.
	/// </summary>
	[Serializable]
	[PersistenceVersion(12)]
	[ApiVersion("5.5.0")]
	public sealed class WhereClauseVisualizationSubset : VisualizationSubset
	{
		/// <summary>
		/// Null when no where clause is set.
		/// </summary>
		private readonly UndoableProperty<ManagedExpression> whereClauseExpression;

		internal WhereClauseVisualizationSubset()
		{
			CreateProperty(PropertyNames.WhereClauseExpression, out whereClauseExpression);
		}

		private WhereClauseVisualizationSubset(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.WhereClauseExpression, out whereClauseExpression);
		}

		/// <summary>
		/// Gets or sets the custom WHERE clause expression for this visualization subset.
		/// </summary>
		public string WhereClauseExpression
		{
			[ApiVersion("5.5.0")]
			get
			{
				// A cleared expression reads as null, not as an empty string.
				if (whereClauseExpression.Value == null)
				{
					return null;
				}
				return whereClauseExpression.Value.InputExpression;
			}
			[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Null values are handled.")]
			[ApiVersion("5.5.0")]
			set
			{
				// Null and "" both clear the clause; whitespace-only text is not treated as empty
				// and creates an expression.
				if (string.IsNullOrEmpty(value))
				{
					whereClauseExpression.Value = null;
					return;
				}
				// Requires a VisualizationData ancestor; each set creates a new ManagedExpression
				// bound to that ancestor's data table reference.
				VisualizationData data = Context.GetAncestor<VisualizationData>();
				whereClauseExpression.Value = new ManagedExpression(value, data.DataTableReference);
			}
		}

		[DoNotUseOutsideAssembly]
		internal ManagedExpression ManagedWhereClauseExpression
		{
			get { return whereClauseExpression.Value; }
		}

		/// <summary>
		/// The subset's display name
		/// </summary>
		protected override string DisplayNameCore
		{
			get
			{
				// Shows the expression text itself, or the resource name for an empty custom
				// expression when none is set.
				if (!string.IsNullOrEmpty(WhereClauseExpression))
				{
					return WhereClauseExpression;
				}
				return Properties.Resources.VisualizationSubset_EmptyCustomExpressionDisplayName;
			}
		}

		/// <summary>
		/// Adds a selection configuration derived from this subset and the provided name to the plot data configuration
		/// </summary>
		internal override void ConfigurePlotData(PlotDataConfigurationBuilder conf, string name, System.Collections.Generic.IEnumerable<DataMarkingSelection> detailsVisMarkings, DataSelectionCombinationMethod markingCombinationMethod, string ambientWhereClause)
		{
			// Starts from an empty list of data selections. The where clause passed is the
			// preprocessed form, or null when none is set, alongside the ambient clause and this
			// subset's Interactive flag.
			PlotDataSelectionConfiguration selConf = new PlotDataSelectionConfiguration(new System.Collections.Generic.List<DataSelection>(), detailsVisMarkings, markingCombinationMethod, false, name, ManagedWhereClauseExpression != null ? ManagedWhereClauseExpression.PreProcessedExpression : null, ambientWhereClause, Interactive, false);
			conf.AddSelectionConfiguration(selConf);
		}

		internal override bool SameAs(VisualizationSubset otherSubset)
		{
			WhereClauseVisualizationSubset other = otherSubset as WhereClauseVisualizationSubset;
			if (other == null)
			{
				return false;
			}
			// When either side has no expression, the subsets match only if both lack one, and the
			// base comparison is not consulted.
			if (whereClauseExpression.Value == null || other.whereClauseExpression.Value == null)
			{
				return object.Equals(whereClauseExpression.Value, other.whereClauseExpression.Value);
			}
			// Exact string comparison of input text, so "A > 1" and "A>1" count as different.
			if (whereClauseExpression.Value.InputExpression != other.whereClauseExpression.Value.InputExpression)
			{
				return false;
			}
			return base.SameAs(otherSubset);
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			// Persists the expression property; the base class writes its own state first.
			SerializeProperty(info, context, whereClauseExpression);
		}

		[ApiVersion("5.5.0")]
		public new abstract class PropertyNames : VisualizationSubset.PropertyNames
		{
			protected PropertyNames()
			{
			}

			[ApiVersion("5.5.0")]
			public static readonly PropertyName WhereClauseExpression = CreatePropertyName("WhereClauseExpression");
		}
	}
}
