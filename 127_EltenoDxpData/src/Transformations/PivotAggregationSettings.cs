/*
 * A user preference holding the aggregation method names treated as standard for pivots. It is
 * stored with local scope for the user group and defaults to a list of thirteen names.
 * StandardMethods copies values in both directions, so the stored list cannot be changed through a
 * reference held by a caller. The factory supplies new instances to the preference system.
 */
using System.Collections.Generic;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Transformations {
	/// <summary>
	/// Preferences for defining which aggregation methods are commonly used in the product.
	/// </summary>
	[PersistenceVersion(2, 0)]
	internal class PivotAggregationSettings : PreferenceBase {
		private readonly PreferenceProperty<List<string>> standardMethods;

		internal PivotAggregationSettings() {
			// The preference is registered through AddPreference, which links the field to
			// persistence under the key "StandardMethods".
			standardMethods = AddPreference(new PreferenceProperty<List<string>>("StandardMethods", "1.1", PreferencePersistenceScope.Local, PreferenceUsage.UserGroup, DefaultStandardMethods));
		}

		/// <summary>
		/// Gets or sets the standard methods
		/// </summary>
		public IList<string> StandardMethods {
			get { 
				// Returns a read-only copy, so any change has to go through the setter.
				return new List<string>(standardMethods.Value).AsReadOnly();
			}
			set {
				Robustness.ValidateArgumentNotNull("value", value);
				// Null is rejected before the copy is made, and the copy keeps later edits to the
				// caller's list out of the stored value.
				standardMethods.Value = new List<string>(value);
			}
		}
		
		private static List<string> DefaultStandardMethods {
			get {
				// A new list is built on each access, so changing one copy never changes the
				// default.
				return new List<string> {
					"Sum",
					"Avg",
					"Count",
					"UniqueCount",
					"Min",
					"Max",
					"Median",
					"StdDev",
					"UniqueConcatenate",
					"Concatenate",
					"MostCommon",
					"First",
					"Last",
				};	
			}
		}

		/// <inheritdoc/>
		public override string Category {
			get { return "Transformations"; }
		}
		
		/// <inheritdoc/>
		public override string SubCategory {
			get { return "Pivot"; }
		}
	}

	[DoNotUseOutsideAssembly]
	internal class PivotAggregationSettingsFactory : PreferenceFactory<PivotAggregationSettings> {
		public override PreferenceBase CreatePreference() {
			// Each call creates a separate settings instance.
			return new PivotAggregationSettings();
		}
	}
}
