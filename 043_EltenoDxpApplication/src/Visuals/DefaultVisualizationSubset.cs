using System;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals {
	/// <summary>
	/// A non-removable VisualizationSubset with enhanced semantics, like "Current Filtering" and "All Data".
	/// </summary>
	[Serializable]
	[PersistenceVersion(12, 0)] //NOTE! Update constant if persistence changes
	[ApiVersion("5.5.0")]
	public sealed class DefaultVisualizationSubset : VisualizationSubset {
		/// <summary>The names of the properties in the node.</summary>
		[ApiVersion("5.5.0")]
		public new abstract class PropertyNames : VisualizationSubset.PropertyNames {
			protected PropertyNames() {
			}
		}
		/// <summary>
		/// Kept private so the Type key stays out of the public property-name list while still
		/// being used as the persistence key.
		/// </summary>
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames {
			protected PrivatePropertyNames() {
			}
			public static readonly PropertyName Type = CreatePropertyName("Type");
		}

		/// <summary>
		/// Enum values are persisted, so existing members must keep their order and values; append
		/// new ones at the end.
		/// </summary>
		[PersistenceVersion(12, 0)]
		[DoNotUseOutsideAssembly]
		internal enum SubsetType {
			All,
			Default,
			DefaultComplement,
		}

		/// <summary>
		/// Fixed for the object's lifetime: the type is chosen only by the factory methods and read
		/// back unchanged on deserialization.
		/// </summary>
		private readonly SubsetType subsetType;

		private DefaultVisualizationSubset(SubsetType subsetType) {
			this.subsetType = subsetType;
		}


		private DefaultVisualizationSubset(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context) {
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Type, out subsetType);
		}

		/// <summary>
		/// Gets the type of this subset: All, Default or DefaultComplement
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal SubsetType Type {
			get { return subsetType; }
		}

		/// <summary>
		/// Localized user friendly display name for one of the three possible cases.
		/// </summary>
		protected override string DisplayNameCore {
			get {
				switch (subsetType) {
					case SubsetType.All:
						return Resources.VisualizationSubset_AllData;
					case SubsetType.Default:
						return Resources.VisualizationSubset_CurrentFiltering;
					case SubsetType.DefaultComplement:
						return Resources.VisualizationSubset_NotInCurrentFiltering;
					default:
						// Reached only if a new SubsetType member is added without a matching
						// display name here.
						throw new NotImplementedException("DefaultVisualizationSubset.DisplayNameCore subsetType=" + subsetType);
				}
			}
		}

		internal static DefaultVisualizationSubset CreateAll() {
			// Of the three default subsets only the current filtering one starts enabled, so a new
			// chart shows filtered data unless the user turns on another subset.
			return new DefaultVisualizationSubset(SubsetType.All) { Enabled = false };
		}

		internal static DefaultVisualizationSubset CreateDefault() {
			return new DefaultVisualizationSubset(SubsetType.Default) { Enabled = true };
		}

		internal static DefaultVisualizationSubset CreateDefaultComplement() {
			return new DefaultVisualizationSubset(SubsetType.DefaultComplement) { Enabled = false };
		}

		/// <summary>
		/// All selects every row of the table; Default selects the rows of the current filtering
		/// and DefaultComplement the rows outside it, as the owning visualization data configures
		/// them.
		/// </summary>
		internal override void ConfigurePlotData(PlotDataConfigurationBuilder conf, string name, System.Collections.Generic.IEnumerable<DataMarkingSelection> detailsVisMarkings, DataSelectionCombinationMethod markingCombinationMethod, string ambientWhereClause) {
			if (subsetType == SubsetType.All) {
				conf.AddSelectionConfiguration(new PlotDataSelectionConfiguration(new System.Collections.Generic.List<DataSelection> { Context.GetService<DataManager>().AllRows },
					detailsVisMarkings, markingCombinationMethod, false, name, null, ambientWhereClause, Interactive, false));
				return;
			}

			var data = Context.GetAncestor<VisualizationData>();
			conf.AddSelectionConfiguration(data.CreateDefaultSelectionConfiguration(subsetType == SubsetType.DefaultComplement, name, Interactive, subsetType == SubsetType.Default));
		}

		internal override bool SameAs(VisualizationSubset otherSubset) {
			var otherSelectionSubset = otherSubset as DefaultVisualizationSubset;
			if (otherSelectionSubset == null) { return false; }
			if (subsetType != otherSelectionSubset.subsetType) { return false; }

			return base.SameAs(otherSubset);
		}

		/// <summary>
		/// Gets object data for serialization
		/// </summary>
		protected override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {
			base.GetObjectData(info, context);
			// Unlike the selection subset, the base data is written first here; the key names, not
			// the order, let the deserializing constructor find each value.
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Type, subsetType);
		}
	}
}
