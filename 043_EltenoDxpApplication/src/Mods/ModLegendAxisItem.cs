using System;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Mods
{
	/// <summary>
	/// Custom legend "axis" item for mods.
	/// </summary>
	[Serializable]
	[PersistenceVersion(47, 0)]
	[PersistenceCompatibilityTypeAdded(47, 0)]
	internal sealed class ModLegendAxisItem : LegendAxisItem
	{
		/// <summary>
		/// Initializes a new instance of the mod legend axis item.
		/// </summary>
		public ModLegendAxisItem() : base(true, true)
		{
		}

		private ModLegendAxisItem(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		/// <summary>
		/// Returns data to be serialized.
		/// </summary>
		/// <param name="info"> Serialization info. </param>
		/// <param name="context"> Serialization context. </param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}

		/// <inheritdoc />
		public override string Title
		{
			get
			{
				// The title comes from the trusted definition of the owning mod visualization;
				// with no ancestor, reference or trusted definition, the base title is used.
				var tmd = Context.GetAncestor<ModVisualization>()?.ModReference?.ModDefinition.GetTrustedModDefinition();
				// The axis is matched by exact ordinal name, so a name differing only in case is
				// not found.
				var axisDefinition = tmd?.Axes.FirstOrDefault(a => Axis.Name.EqualsOrdinal(a.Name));
				var title = axisDefinition?.LegendItem?.Title;
				if (title != null) return title;
				// Falls back first to the legend title, then to the axis name, and only then to
				// the base title.
				return axisDefinition != null ? axisDefinition.Name : base.Title;
			}
		}
	}
}
