using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Represents a group-by axis on e.g. the bar chart visualization.
	/// </summary>
	[Serializable]
	[PersistenceVersion(2, 10)]
	[ApiVersion("2.0")]
	public sealed class GroupByAxis : CategoricalAxisBase
	{
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Key under which the legend item is stored in the property bag and in serialized
			/// data; renaming it changes the persisted name.
			/// </summary>
			public static readonly PropertyName LegendItem = CreatePropertyName("LegendItem");
		}

		readonly LegendGroupByItem legendItem;

		internal GroupByAxis(string name) : base(name)
		{
			// Created once as a read-only property, so the legend item lives as long as the axis
			// and is never replaced.
			this.CreateReadOnlyProperty<LegendGroupByItem>(PrivatePropertyNames.LegendItem, new LegendGroupByItem(true), out legendItem);
		}

		internal override bool OnConfigureAxis(Visualization plot, PlotHeuristics heuristics)
		{
			// Group-by axes allow automatic binning before the base configuration runs.
			heuristics.SetProperty("AllowAutoBin", true);
			return base.OnConfigureAxis(plot, heuristics);
		}

		/// <summary>
		/// Gets the legend representing this axis.
		/// </summary>
		public LegendGroupByItem LegendItem
		{
			[ApiVersion("2.0")]
			get { return legendItem;  }
		}

		internal void SetTitle(string newTitle)
		{
			legendItem.SetTitle(newTitle);
		}

		#region Serialization

		GroupByAxis(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Restores the legend item under the same property name that GetObjectData writes, so
			// both sides must stay in step.
			this.DeserializeReadOnlyProperty<LegendGroupByItem>(info, context, PrivatePropertyNames.LegendItem, out legendItem);
		}

		/// <summary>
		/// Returns data from this node as a set of serialized name-value pairs.
		/// </summary>
		/// <param name="info">A <see cref="SerializationInfo"/> that holds the name-value pairs of this node.</param>
		/// <param name="context">The destination <see cref="StreamingContext"/> for the serialization.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// The base data is written first, then the legend item under its property name.
			this.SerializeReadOnlyProperty<LegendGroupByItem>(info, context, PrivatePropertyNames.LegendItem, legendItem);
		}
		#endregion
	}
}
