using System;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data {
	/// <summary>
	/// Holds on to parameters used by GetPrunedHierarchy().
	/// </summary>
	internal class PrunedHierarchyParameters {
		private readonly string hierarchyName;
		private readonly int pruneLevel;

		/// <summary>
		/// Gets name of hierarchy to use
		/// </summary>
		public string HierarchyName {
			get { return this.hierarchyName; }
		}

		/// <summary>
		/// Gets prune level.
		/// </summary>
		public int PruneLevel {
			get { return this.pruneLevel; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PrunedHierarchyParameters"/> class.
		/// </summary>
		/// <param name="hierarchyName">Defines the column hierarchy that should be used. Must not be null.</param>
		/// <param name="pruneLevel">Defines the desired prune level as a zero based value. 0 returns only top levels.</param>
		[DoNotUseOutsideAssembly]
		internal PrunedHierarchyParameters(string hierarchyName, int pruneLevel) {
			// Null or empty names are rejected; a negative prune level is accepted but raised to 0
			// on the next line.
			Robustness.ValidateArgumentNotNullOrEmptyString("hierarchyName", hierarchyName);
			this.hierarchyName = hierarchyName;
			// Clamped so the level is never below zero, for example -3 becomes 0, which returns
			// only the top levels.
			this.pruneLevel = Math.Max(0, pruneLevel);
		}
	}
}
