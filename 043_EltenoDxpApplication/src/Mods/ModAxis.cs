/*
 * Axis for mod visualizations. Depending on its configuration it holds a categorical axis, a
 * continuous axis, or both. It also holds a legend item, a placement fixed at construction and a
 * ShowAxisSelector flag. Each part is a document property, so it serializes with the axis under
 * the keys in PrivatePropertyNames and PropertyNames. The static ToBundle turns any Axis into a
 * JsonBundle of its name, mode, expression and expression parts.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.Mods {

	[Serializable]
	[PersistenceVersion(47)]
	[PersistenceCompatibilityTypeAdded(47)]
	internal sealed class ModAxis : Axis {
		/// <summary>
		/// Null when the configuration neither prefers categorical mode nor supports switching
		/// modes.
		/// </summary>
		private readonly CategoricalAxis categoricalAxis;
		/// <summary>
		/// Null when the configuration neither prefers continuous mode nor supports switching
		/// modes.
		/// </summary>
		private readonly ContinuousAxis continuousAxis;
		private readonly ModLegendAxisItem legendItem;
		/// <summary>
		/// Set once at construction and only read afterwards. It is serialized but is not an
		/// undoable property.
		/// </summary>
		private readonly ModDefinition.AxisPlacement placement;
		private readonly UndoableProperty<bool> showAxisSelector;

		public ModAxis(string name, AxisConfiguration configuration, ModDefinition.AxisPlacement axisPlacement) : base(name, configuration) {
			placement = axisPlacement;

			// With SupportsAxisModes both sub-axes exist; otherwise only the one for the preferred
			// mode does. For example, PreferredAxisMode Continuous with SupportsAxisModes false
			// gives a continuous axis and a null categorical one.
			if (configuration.PreferredAxisMode == AxisMode.Categorical
				|| configuration.SupportsAxisModes) {
				CreateReadOnlyProperty(PrivatePropertyNames.AxisCategorical, new CategoricalAxis(configuration), out categoricalAxis);
			}

			if (configuration.PreferredAxisMode == AxisMode.Continuous || configuration.SupportsAxisModes) {
				CreateReadOnlyProperty(PrivatePropertyNames.AxisContinuous, new ContinuousAxis(configuration), out continuousAxis);
			}

			CreateReadOnlyProperty(PrivatePropertyNames.LegendItem, new ModLegendAxisItem(), out legendItem);
			CreateProperty(PropertyNames.ShowAxisSelector, out showAxisSelector, true);
		}

		[SuppressMessage("SAUCE", "CA2002: Method 'ModAxis.ModAxis(SerializationInfo, StreamingContext)' is protected. Change accessibility to private or internal.", Justification = "NamedMembers")]
		private ModAxis(SerializationInfo info, StreamingContext context) : base(info, context) {
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.AxisCategorical, out categoricalAxis);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.AxisContinuous, out continuousAxis);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Placement, out placement);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.LegendItem, out legendItem);
			// Streams without this property get true, the same default a newly constructed axis
			// has.
			if (info.HasProperty(PropertyNames.ShowAxisSelector)) {
				DeserializeProperty(info, context, PropertyNames.ShowAxisSelector, out showAxisSelector);
			} else {
				CreateProperty(PropertyNames.ShowAxisSelector, out showAxisSelector, true);
			}
		}

		public ModLegendAxisItem LegendItem => legendItem;
		public ModDefinition.AxisPlacement Placement => placement;

		public bool ShowAxisSelector {
			get {
				return showAxisSelector.Value;
			}
			set {
				showAxisSelector.Value = value;
			}
		}

		/// <returns><see cref="JsonBundle"/> as a dictionary</returns>
		public static JsonBundle ToBundle(Axis axis) {
			// Each expression part gets its pretty-printed expression and a display name.
			JsonBundle CreatePartBundle(Data.Expressions.AxisExpressionParsed ae) {
				return new JsonBundle()
					.Add("expression", ae.PrettyPrint())
					.Add("displayName", ae.GetDisplayName(null, false, false, null));
			}

			// isCategorical is true only for categorical mode; every other mode reports false.
			return new JsonBundle()
				.Add("name", axis.Name)
				.Add("isCategorical", axis.AxisMode == AxisMode.Categorical)
				.Add("expression", axis.Expression)
				.Add("parts", axis.PlotExpression.AxisExpressions.Select(CreatePartBundle).ToArray());
		}

		internal override ICategoricalAxis GetCategoricalAxis() {
			// May return null when the configuration did not create a categorical axis; the same
			// holds for the continuous one below.
			return categoricalAxis;
		}

		internal override IContinuousAxis GetContinuousAxis() {
			return continuousAxis;
		}

		internal override bool SupportsCategoryMode(CategoryMode categoryMode) {
			// Accepts every category mode without checking the configuration.
			return true;
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
			// Writes the same keys the deserializing constructor reads, null sub-axes included.
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.AxisCategorical, categoricalAxis);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.AxisContinuous, continuousAxis);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Placement, placement);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.LegendItem, legendItem);
			SerializeProperty(info, context, showAxisSelector);
		}

		protected override object GetService(Type serviceType) {
			// Lets service lookups for IDataAxis resolve to this axis itself.
			if (serviceType == typeof(IDataAxis)) {
				return this;
			}

			return base.GetService(serviceType);
		}

		private class PrivatePropertyNames : DocumentNode.PropertyNames {
			public PrivatePropertyNames() {
			}

			/// <remarks><para>Type: CategoricalAxis</para></remarks>
			/// <remarks><para>Serialized: true</para></remarks>
			public static readonly PropertyName AxisCategorical = CreatePropertyName("CategoricalAxis");
			/// <remarks><para>Type: ContinuousAxis</para></remarks>
			/// <remarks><para>Serialized: true</para></remarks>
			public static readonly PropertyName AxisContinuous = CreatePropertyName("ContinuousAxis");
			/// <remarks><para>Type: <see cref="ModLegendAxisItem"/></para></remarks>
			/// <remarks><para>Serialized: <c>true</c></para></remarks>
			public static readonly PropertyName LegendItem = CreatePropertyName(nameof(LegendItem));
			/// <remarks><para>Type: <see cref="ModDefinition.AxisPlacement"/></para></remarks>
			/// <remarks><para>Serialized: <c>true</c></para></remarks>
			public static readonly PropertyName Placement = CreatePropertyName(nameof(Placement));
		}

		public abstract new class PropertyNames : Axis.PropertyNames {
			public static readonly PropertyName ShowAxisSelector = CreatePropertyName(nameof(ShowAxisSelector));
		}
	}
}
