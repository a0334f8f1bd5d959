/*
 * Defines the heatmap's measure axis as a document node configured through
 * AxisConfiguration.NumericAndTimeSpanMultipleAxis. It persists a single undoable ShowAxisSelector
 * flag and keeps two non-serialized runtime properties derived from the plot expression. Both
 * constructors call InitRuntimeProperties, because runtime properties are not written to the
 * stream and would otherwise be absent after deserialization. The axis presents itself only as
 * continuous, with no row mapper and no categorical counterpart.
 */
namespace Elteno.Dxp.Application.Visuals
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;
	using Elteno.Dxp.Application.Visuals.Components;
	using Elteno.Dxp.Data;
	using Elteno.Dxp.Data.Expressions;
	using Elteno.Dxp.Data.Visuals;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Framework.ImmutableCollections;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal;

	/// <summary>
	/// Represents a measure axis on a heatmap.
	/// </summary>
	[Serializable]
	[PersistenceVersion(6, 0)]
	[ApiVersion("3.1.0")]
	public sealed class HeatMapMeasureAxis : Axis, IContinuousAxis
	{
		#region Construction
		internal HeatMapMeasureAxis(string name)
			: base(name, AxisConfiguration.NumericAndTimeSpanMultipleAxis(true, true, false, false))
		{
			// A newly created axis starts with the axis selector shown.
			CreateProperty(PropertyNames.ShowAxisSelector, out showAxisSelector, true);
			InitRuntimeProperties(out axisExpressionDisplayNameToDataType, out axisExpressionDisplayNames);
		}

		private HeatMapMeasureAxis(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Only ShowAxisSelector is read from the stream; the runtime properties are rebuilt on
			// the next line rather than restored.
			DeserializeProperty(info, context, PropertyNames.ShowAxisSelector, out showAxisSelector);
			InitRuntimeProperties(out axisExpressionDisplayNameToDataType, out axisExpressionDisplayNames);
		}
		#endregion

		#region Public properties
		/// <summary>
		/// Gets or sets if the axis selector should be shown.
		/// </summary>
		public bool ShowAxisSelector
		{
			[ApiVersion("3.1.0")]
			get { return this.showAxisSelector.Value; }
			[ApiVersion("3.1.0")]
			set { this.showAxisSelector.Value = value; }
		}
		#endregion

		#region Implements IContinuousAxis interface
		ContinuousRowMapper IContinuousAxis.RowMapper
		{
			// Callers going through the continuous-axis interface get no row mapper from this
			// axis.
			get { return null; }
		}
		#endregion

		/// <summary>
		/// The value is kept current by the base Axis trigger and compute pair wired up in
		/// InitRuntimeProperties.
		/// </summary>
		internal ImmutableDictionary<string, DataType> AxisExpressionDisplayNameToDataType
		{
			get { return this.axisExpressionDisplayNameToDataType.Value; }
		}

		[DoNotUseOutsideAssembly]
		internal IList<string> AxisExpressionDisplayNames
		{
			get { return this.axisExpressionDisplayNames.Value; }
		}

		/// <summary>
		/// Names for serializable properties.
		/// </summary>
		[ApiVersion("3.1.0")]
		public new abstract class PropertyNames : Axis.PropertyNames
		{
			#region Construction
			/// <summary/>
			protected PropertyNames()
			{ }
			#endregion

			#region Public properties

			/// <summary>
			/// Name of the ShowAxisSelector property.
			/// </summary>
			[ApiVersion("3.1.0")]
			public static readonly PropertyName ShowAxisSelector = DocumentNode.PropertyNames.CreatePropertyName("ShowAxisSelector");
			#endregion
		}

		/// <summary>
		/// Names of private properties.
		/// </summary>
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			#region Construction
			protected PrivatePropertyNames()
			{ }
			#endregion

			#region Public properties
			/// <summary>
			/// Name of the axis expression display name to data type property.
			/// </summary>
			public static readonly PropertyName AxisExpressionDisplayNameToDataType = CreatePropertyName("AxisExpressionDisplayNameToIndex");

			/// <summary>
			/// Name of the axis expression display names property.
			/// </summary>
			public static readonly PropertyName AxisExpressionDisplayNames = CreatePropertyName("AxisExpressionDisplayNames");
			#endregion
		}

		/// <summary>
		/// Static delegates shared by every instance; binding them once lets each node's runtime
		/// property reuse the same trigger and compute logic.
		/// </summary>
		private static readonly StatelessDependencyDeclarer AxisExpressionDisplayNamesTrigger = AxisExpressionDisplayNamesTrigger_;
		private static readonly StatelessPropertyComputer<ImmutableList<string>> AxisExpressionDisplayNamesCompute = ComputeAxisExpressionDisplayNames;

		/// <summary>
		/// The only field saved with the document; the two runtime fields below are NonSerialized
		/// and are recreated in each constructor.
		/// </summary>
		private readonly UndoableProperty<bool> showAxisSelector;
		[NonSerialized]
		private readonly RuntimeProperty<ImmutableDictionary<string, DataType>> axisExpressionDisplayNameToDataType;
		[NonSerialized]
		private readonly RuntimeProperty<ImmutableList<string>> axisExpressionDisplayNames;

		private static Trigger AxisExpressionDisplayNamesTrigger_(DocumentNode node)
		{
			// Ties recomputation of the display-name list to changes of the PlotExpression
			// property, so the names follow the current axis expressions.
			return Trigger.CreatePropertyTrigger((HeatMapMeasureAxis)node, Axis.PropertyNames.PlotExpression);
		}

		/// <summary>
		/// Produces one display name per axis expression, in the plot expression's order; an
		/// expression with no axis expressions yields an empty list.
		/// </summary>
		private static ImmutableList<string> ComputeAxisExpressionDisplayNames(DocumentNode node)
		{
			HeatMapMeasureAxis axis = (HeatMapMeasureAxis)node;
			// Pre-sized to the expression count, since exactly one name is added per expression.
			List<string> displayNames = new List<string>(axis.PlotExpression.AxisExpressions.Count);
			foreach (AxisExpressionParsed aep in axis.PlotExpression.AxisExpressions)
			{
				displayNames.Add(aep.GetDisplayName(null, false, false, null));
			}

			return new ImmutableList<string>(displayNames);
		}

		private void InitRuntimeProperties(out RuntimeProperty<ImmutableDictionary<string, DataType>> axisExpressionDisplayNameToDataType,
			out RuntimeProperty<ImmutableList<string>> axisExpressionDisplayNames)
		{
			// The name-to-type dictionary reuses the base Axis trigger and compute, while the name
			// list below uses this class's own pair.
			CreateRuntimeProperty(PrivatePropertyNames.AxisExpressionDisplayNameToDataType, out axisExpressionDisplayNameToDataType,
			                      Axis.AxisExpressionDisplayNameToDataTypeTrigger,
			                      Axis.AxisExpressionDisplayNameToDataTypeCompute);
			CreateRuntimeProperty(PrivatePropertyNames.AxisExpressionDisplayNames, out axisExpressionDisplayNames,
								  HeatMapMeasureAxis.AxisExpressionDisplayNamesTrigger,
								  HeatMapMeasureAxis.AxisExpressionDisplayNamesCompute);
		}

		internal override ICategoricalAxis GetCategoricalAxis()
		{
			// Returning null here and this from GetContinuousAxis marks the axis as continuous
			// only.
			return null;
		}

		internal override IContinuousAxis GetContinuousAxis()
		{
			return this;
		}

		/// <summary>
		/// Gets a object data for serialization.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Base state is written first, then ShowAxisSelector under its property name, matching
			// what the deserialization constructor reads back.
			base.GetObjectData(info, context);
			SerializeProperty(info, context, this.showAxisSelector);
		}
	}
}
