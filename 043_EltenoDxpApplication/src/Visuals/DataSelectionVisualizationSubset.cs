using System;
using System.Collections.Generic;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals {
	/// <summary>
	/// VisualizationSubset for subsetting by a <see cref="DataMarkingSelection"/> or <see cref="DataFilteringSelection"/>.
	/// Can be the entire complement selection.
	/// </summary>
	[Serializable]
	[PersistenceVersion(12, 0)] //NOTE! Update constant if persistence changes
	[ApiVersion("5.5.0")]
	public sealed class DataSelectionVisualizationSubset : VisualizationSubset {
		private readonly UndoableProperty<bool> showComplement;
		private readonly UndoableCrossReferenceProperty<DataSelection> selectionReference;

		/// <summary>The names of the properties in the node.</summary>
		[ApiVersion("5.5.0")]
		public new abstract class PropertyNames : VisualizationSubset.PropertyNames {
			protected PropertyNames() {
			}

			[ApiVersion("5.5.0")]
			public static readonly PropertyName ShowComplement = CreatePropertyName("ShowComplement");

			[ApiVersion("5.5.0")]
			public static readonly PropertyName DataSelectionReference = CreatePropertyName("DataSelection");

			[DoNotUseOutsideAssembly]
			internal static readonly PropertyName Selection = CreatePropertyName("Selection");
		}

		/// <summary>
		/// The constructor takes the selection without the type check the SelectionReference setter
		/// applies, so callers inside the assembly must pass a marking or filtering selection
		/// themselves.
		/// </summary>
		internal DataSelectionVisualizationSubset(DataSelection selection) {
			CreateProperty(PropertyNames.ShowComplement, out showComplement, false);
			CreateProperty(PropertyNames.DataSelectionReference, out selectionReference, selection);

			// The event relay must be created in both constructors, after the properties exist,
			// since it is not serialized and reads the DataSelection reference property.
			InitRuntimeNodes();
		}

		private DataSelectionVisualizationSubset(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context) {
			DeserializeProperty(info, context, PropertyNames.ShowComplement, out showComplement);
			DeserializeProperty(info, context, PropertyNames.DataSelectionReference, out selectionReference);

			InitRuntimeNodes();
		}

		/// <summary>
		/// Gets or sets the value indicating if the complement of the <see cref="SelectionReference"/> should be shown.
		/// </summary>
		[ApiVersion("5.5.0")]
		public bool ShowComplement {
			[ApiVersion("5.5.0")]
			get { return showComplement.Value; }
			[ApiVersion("5.5.0")]
			set { showComplement.Value = value; }
		}

		/// <summary>
		/// Gets or sets the reference to the <see cref="DataSelection"/> used in this subset.
		/// It can be either a <see cref="DataMarkingSelection"/> or a <see cref="DataFilteringSelection"/>, and must not be null.
		/// </summary>
		public DataSelection SelectionReference {
			[ApiVersion("5.5.0")]
			get { return selectionReference.Value; }
			[ApiVersion("5.5.0")]
			set {
				// Null fails both type tests, so assigning null throws here as well.
				if (!(value is DataFilteringSelection) && !(value is DataMarkingSelection)) { throw new ArgumentException("Value can only be a DataFilteringSelection or DataMarkingSelection."); }
				selectionReference.Value = value;
			}
		}

		/// <summary>
		/// User friendly display name of this subset
		/// </summary>
		protected override string DisplayNameCore {
			get {
				// The reference can still be null when it was deserialized or the referenced
				// selection was removed, so the name falls back to an empty string.
				if (SelectionReference != null) {
					var n = SelectionReference.Name;
					return showComplement.Value ? Elteno.Dxp.Internal.Utilities.Localization.Format(Resources.VisualizationSubset_NotInSubset, n) : n;
				} else {
					return string.Empty;
				}
			}
		}

		internal override void ConfigurePlotData(PlotDataConfigurationBuilder conf, string name, IEnumerable<DataMarkingSelection> detailsVisMarkings, DataSelectionCombinationMethod markingCombinationMethod, string ambientWhereClause) {
			if (!Enabled) { return; }

			// Without a selection no selection configuration is added, so the chart query is left
			// unchanged rather than filtered to nothing.
			if (SelectionReference == null) { return; }

			var selections = new List<DataSelection>();
			if (SelectionReference != null) { selections.Add(SelectionReference); }
			// The complement flag goes into the query configuration, so inverting happens in the
			// data query rather than here.
			var selConfig = new PlotDataSelectionConfiguration(selections, detailsVisMarkings, markingCombinationMethod, showComplement.Value, name, null, ambientWhereClause, Interactive, false);
			conf.AddSelectionConfiguration(selConfig);
		}

		internal override bool SameAs(VisualizationSubset otherSubset) {
			var otherSelectionSubset = otherSubset as DataSelectionVisualizationSubset;
			if (otherSelectionSubset == null) { return false; }
			if (showComplement.Value != otherSelectionSubset.showComplement.Value) { return false; }
			// Identity is compared, not name, so two subsets over separately created selections
			// with equal names count as different.
			if (!ReferenceEquals(selectionReference.Value, otherSelectionSubset.selectionReference.Value)) { return false; }

			return base.SameAs(otherSubset);
		}

		/// <summary>
		/// Gets object data for serialization
		/// </summary>
		protected override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {
			// These property names are part of the saved format; renaming or removing one breaks
			// reading documents saved with persistence version 12.0.
			SerializeProperty(info, context, showComplement);
			SerializeProperty(info, context, selectionReference);
			base.GetObjectData(info, context);
		}

		private void InitRuntimeNodes() {
			// Relays changes of the referenced selection's own Selection property under this
			// node's Selection name, so charts using this subset react when the marking or filter
			// contents change, not only when the reference is replaced.
			CreateEventRelay(PropertyNames.Selection, n => Trigger.CreateMutablePropertyTrigger<DataSelection>(n, PropertyNames.DataSelectionReference, DataSelection.PropertyNames.Selection), EventRelayMode.PropagateEventsInAffectedViews);
		}
	}
}
