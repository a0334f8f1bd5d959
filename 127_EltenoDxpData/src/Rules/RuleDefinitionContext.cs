/*
 * Holds the settings a rule needs, taken from a RuleDefinitionContextBuilder into readonly fields:
 * the columns to evaluate, the per-column, trellis and category grouping choices, the placeholder,
 * an optional filter and flags. RuleDefinition reads these while building its conditions, and
 * ColumnStrings turns each column key into text.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Rules {
	/// <summary>
	/// Definition of all the needed data for rule execution. 
	/// This object can be build either from a scorecard or from a marker.
	/// </summary>
	[Immutable]
	internal class RuleDefinitionContext {

		[DoNotUseOutsideAssembly]
		internal RuleDefinitionContext(RuleDefinitionContextBuilder builder) {
			this.id = builder.Id;
			this.columns = builder.Columns == null ? null : new ImmutableList<ICategoryKey>(builder.Columns);
			this.columnDisplayNames = builder.ColumnDisplayNames == null ? null : new ImmutableList<ICategoryKey>(builder.ColumnDisplayNames);
			this.evaluatePerColumn = builder.EvaluatePerColumn;
			this.evaluatePerTrellis = builder.EvaluatePerTrellis;
			this.evaluatePerCategory = builder.EvaluatePerCategory;
			this.placeHolderColumn = builder.PlaceHolderColumn;
			this.categoryColumn = builder.CategoryColumn;
			this.filter = builder.Filter;
			this.isFiltering = builder.IsFiltering;
			this.needsColumnNamesSmearing = builder.NeedsColumnNamesSmearing;
		}

		public Guid Id {
			get { return id; }
		}
		
		public String Filter {
			get { return this.filter; }
		}

		/// <summary>
		/// Column used for per-category grouping; RuleDefinition qualifies it with the table name
		/// and skips it if the table lacks it.
		/// </summary>
		public string CategoryColumn {
			get { return this.categoryColumn; }
		}

		public IList<ICategoryKey> ColumnDisplayNames { 
			get { return this.columnDisplayNames; }
		}

		/// <summary>
		/// Lazy: each enumeration calls ToString on every key again, and a null column list throws
		/// NullReferenceException only when enumerated, not when the property is read.
		/// </summary>
		public IEnumerable<string> ColumnStrings {
			get {
				foreach (ICategoryKey key in this.columns) {
					yield return key.ToString();
				}
			}
		}

		public bool IsFiltering {
			get { return this.isFiltering; }
		}

		public bool EvaluatePerColumn {
			get { return this.evaluatePerColumn; }
		}

		public bool EvaluatePerCategory {
			get { return this.evaluatePerCategory; }
		}

		public bool EvaluatePerTrellis {
			get { return this.evaluatePerTrellis; }
		}

		public PlaceHolderColumn PlaceHolderColumn {
			get { return this.placeHolderColumn; }
		}

		public bool NeedsColumnNamesSmearing {
			get { return this.needsColumnNamesSmearing; }
		}

		readonly Guid id;
		readonly ImmutableList<ICategoryKey> columns;
		readonly ImmutableList<ICategoryKey> columnDisplayNames;
		readonly bool evaluatePerColumn;
		readonly bool evaluatePerTrellis;
		readonly bool evaluatePerCategory;
		readonly string categoryColumn;
		readonly PlaceHolderColumn placeHolderColumn;
		readonly string filter;
		readonly bool isFiltering;
		readonly bool needsColumnNamesSmearing;
	}
}
