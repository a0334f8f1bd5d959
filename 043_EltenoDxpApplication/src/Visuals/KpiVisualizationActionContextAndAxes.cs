using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary><para>This class contains information about an action from a KPI Visualization instance.</para></summary>
	/// <remarks><para>An action context contains all relevant information about an
	/// action made from a certain Elteno KPI Visualization.</para></remarks>
	/// <seealso cref="KpiVisualization"/>
	[ApiVersionAttribute("7.6.0")]
	public sealed class KpiVisualizationActionContext : PlotActionContext
	{
		/// <summary>
		/// Initializes a new instance of the
		/// <see cref="KpiVisualizationActionContext"/> class.
		/// </summary>
		internal KpiVisualizationActionContext(IList<object> hierarchyPathValues, object value, object comparativeValue, KpiVisualization kpiVisualization)
		{
			// The path list is stored as given, not copied, so later changes by the caller show
			// through HierarchyPathValues.
			this.hierarchyPathValues = hierarchyPathValues;
			this.value = value;
			this.comparativeValue = comparativeValue;
			this.kpiVisualization = kpiVisualization;
		}

		private readonly IList<object> hierarchyPathValues;
		private readonly object value;
		private readonly object comparativeValue;
		private readonly KpiVisualization kpiVisualization;

		/// <summary>
		/// The hierarchy path, containing the column and their values from the hierarchy axis (including color by).
		/// </summary>
		public IList<object> HierarchyPathValues { [ApiVersionAttribute("7.6.0")] get => this.hierarchyPathValues; }

		/// <summary>
		/// The value of the value column, or null if not yet set.
		/// </summary>
		public object Value { [ApiVersionAttribute("7.6.0")] get => value; }

		/// <summary>
		/// The comparison value of the value column, or null if not yet set.
		/// </summary>
		public object ComparativeValue { [ApiVersionAttribute("7.6.0")] get => comparativeValue; }

		/// <summary>
		/// Gets the KPI in which the action was made.
		/// </summary>
		public KpiVisualization Visualization { [ApiVersionAttribute("7.8.0")] get => this.kpiVisualization; }

		/// <summary>
		/// The action log names the visualization type by its display name; this throws if the
		/// context was built with a null visualization.
		/// </summary>
		internal override string ActionLogOrigin => Visualization.TypeId.DisplayName;
	}

	/// <summary>
	/// Contains all properties for the x-axis of a <see cref="KpiVisualization"/>.
	/// </summary>
	[Serializable]
	[PersistenceVersion(25, 0)]
	[PersistenceCompatibilityTypeAdded(25, 0)]
	[ApiVersion("7.8.0")]
	public sealed class KpiXAxis : SparklineXAxisBase {
				
		internal KpiXAxis() { }

		/// <summary>
		/// Deserialization constructor; all persisted state is restored by the sparkline base axis.
		/// </summary>
		private KpiXAxis(SerializationInfo info, StreamingContext context) : base(info, context) { }		

		/// <summary>
		/// Contains the names of the properties in a KpiXAxis.
		/// </summary>
		[ApiVersion("7.8.0")]
		public new abstract class PropertyNames : SparklineXAxisBase.PropertyNames { }

		/// <summary>
		/// Hides the base private names so this axis declares no private persisted properties of
		/// its own.
		/// </summary>
		private new abstract class PrivatePropertyNames : DocumentNode.PropertyNames { }		
	}

	/// <summary>
	/// Contains all properties for the y-axis of a <see cref="KpiVisualization"/>.
	/// </summary>
	[Serializable]
	[PersistenceCompatibilityTypeAdded(25, 0)]
	[PersistenceVersion(25, 0)]
	[ApiVersion("7.8.0")]
	public sealed class KpiYAxis : SparklineYAxisBase
	{
		internal KpiYAxis() { }

		private KpiYAxis(SerializationInfo info, StreamingContext context) : base(info, context) { }

		/// <summary>
		/// The y-axis maps to the feature axis named "Tile"; a new list is built on every read.
		/// </summary>
		internal override IEnumerable<string> FeatureMapAxes => new List<string>() { "Tile" };

		/// <summary>
		/// Contains the names of the properties in a KpiYAxis.
		/// </summary>
		[ApiVersion("7.8.0")]
		public new abstract class PropertyNames : SparklineYAxisBase.PropertyNames { }
		private new abstract class PrivatePropertyNames : DocumentNode.PropertyNames { }
	}
}
