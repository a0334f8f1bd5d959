/*
 * Gathers the settings for a RuleDefinitionContext through three static factories: single column,
 * several columns, or categories. Each factory fixes the column keys, display names, placeholder
 * column and, for categories, the category column and filter. Callers may then adjust the
 * evaluation flags before Build passes the builder itself to the RuleDefinitionContext
 * constructor. Whether categories are in use is fixed at creation, and it decides which evaluation
 * flag starts true and which field the EvaluatePerColumn setter writes.
 */
using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Data.Rules {
	/// <summary>
	/// A builder class for easily creating specialized instances of an <see cref="RuleDefinitionContext"/> class.
	/// </summary>
	internal class RuleDefinitionContextBuilder
	{
		/// <summary>
		/// Only the single-column factory can set this, through its isHide argument; the other
		/// factories pass false.
		/// </summary>
		private readonly bool isFiltering;
		private readonly Guid id;

		private readonly IList<ICategoryKey> columns;
		private readonly IList<ICategoryKey> columnDisplayNames;
		private readonly PlaceHolderColumn placeHolderColumn;

		private readonly string categoryColumn;
		private readonly string filter;

		/// <summary>
		/// Fixed at construction, and it routes the EvaluatePerColumn setter to the per-category
		/// flag when true.
		/// </summary>
		private readonly bool useCategories;

		private bool evaluatePerColumn;
		private bool evaluatePerTrellis;
		private bool evaluatePerCategory;
		private bool needsColumnNamesSmearing;

		private RuleDefinitionContextBuilder(Guid id, IList<ICategoryKey> columns, IList<ICategoryKey> columnDisplayNames, PlaceHolderColumn placeHolderColumn, string categoryColumn, string filter, bool useCategories, bool isFiltering) {
			this.id = id;
			this.columns = columns;
			this.columnDisplayNames = columnDisplayNames;
			this.placeHolderColumn = placeHolderColumn;
			this.filter = filter;

			// One of per-column and per-category evaluation starts true, chosen by useCategories,
			// and per-trellis starts false.
			this.evaluatePerColumn = !useCategories;
			this.evaluatePerTrellis = false;
			this.evaluatePerCategory = useCategories;

			this.categoryColumn = categoryColumn;

			this.useCategories = useCategories;
			this.isFiltering = isFiltering;
			needsColumnNamesSmearing = false;
		}

		public static RuleDefinitionContextBuilder CreateForSingleColumn(Guid id, ICategoryKey columnNameKey, PlaceHolderColumn placeHolderColumn) {
			return CreateForSingleColumn(id, columnNameKey, placeHolderColumn, false);
		}

		public static RuleDefinitionContextBuilder CreateForSingleColumn(Guid id, ICategoryKey columnNameKey, PlaceHolderColumn placeHolderColumn, bool isHide)
		{
			// One list backs both Columns and ColumnDisplayNames, so the display name key is the
			// column key itself.
			IList<ICategoryKey> tempCollectionForNow = new List<ICategoryKey>(new ICategoryKey[] { columnNameKey });
			// Category column and filter stay null, categories are off, and isHide becomes
			// IsFiltering.
			return new RuleDefinitionContextBuilder(id, tempCollectionForNow, tempCollectionForNow, placeHolderColumn, null, null, false, isHide);
		}

		public static RuleDefinitionContextBuilder CreateForMultipleColumns(Guid id, IList<ICategoryKey> columnNamesKeys, IList<ICategoryKey> columnDisplayNameKeys, PlaceHolderColumn placeHolderColumn) {
			return new RuleDefinitionContextBuilder(id, columnNamesKeys, columnDisplayNameKeys, placeHolderColumn, null, null, false, false);
		}

		public static RuleDefinitionContextBuilder CreateForCategories(Guid id, IList<ICategoryKey> columnNameKey, IList<ICategoryKey> columnDisplayNameKey, PlaceHolderColumn placeHolderColumn, string categoryColumn, string filter) {
			// Only this factory turns categories on, so evaluation starts per category instead of
			// per column.
			return new RuleDefinitionContextBuilder(id, columnNameKey, columnDisplayNameKey, placeHolderColumn, categoryColumn, filter, true, false);
		}

		public RuleDefinitionContext Build() {
			// The context constructor receives this builder, so flags set before this call are
			// visible to it.
			return new RuleDefinitionContext(this);
		}

		/// <summary>
		/// The Id associated with this <see cref="RuleDefinitionContext"/>.
		/// </summary>
		public Guid Id {
			get { return id; }
		}

		public string CategoryColumn {
			get { return categoryColumn; }
		}

		public string Filter {
			get { return filter; }
		}

		public bool IsFiltering {
			get { return isFiltering; }
		}

		public IList<ICategoryKey> Columns {
			get { return columns; }
		}

		public IList<ICategoryKey> ColumnDisplayNames {
			get { return columnDisplayNames; }
		}

		public bool EvaluatePerColumn {
			get { return evaluatePerColumn; }
			set {
				// For example, in a CreateForCategories builder, setting this to false makes
				// EvaluatePerCategory false. The getter here still returns evaluatePerColumn,
				// which stays false.
				if (useCategories) {
					evaluatePerCategory = value;
				} else {
					evaluatePerColumn = value;
				}
			}
		}

		public bool EvaluatePerTrellis {
			get { return evaluatePerTrellis; }
			set { evaluatePerTrellis = value; }
		}

		public bool EvaluatePerCategory {
			get { return evaluatePerCategory; }
			set { evaluatePerCategory = value; }
		}

		public PlaceHolderColumn PlaceHolderColumn {
			get { return placeHolderColumn; }
		}


		public bool NeedsColumnNamesSmearing {
			get { return needsColumnNamesSmearing; }
			set { needsColumnNamesSmearing = value; }
		}
	}
}
