using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Calculations.DataRelationships
{
	/// <summary>
	/// Represents the settings for a data relationships calculation.
	/// </summary>
	[PersistenceVersion(3, 0)]
	[Serializable]
	[ApiVersion("2.1.0")]
	public sealed class DataRelationshipsCalculationSettings : CalculationSettings
	{
		/// <summary>
		/// Property names of the <see cref="DataRelationshipsCalculationSettings"/> class.
		/// </summary>
		[ApiVersion("2.1.0")]
		public new abstract class PropertyNames : CalculationSettings.PropertyNames
		{
			internal static readonly PropertyName ComparisonMethod = CreatePropertyName("ComparisonMethod");
		}

		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
		}

		[DoNotUseOutsideAssembly]
		internal new abstract class CalculationDependencyIdentifiers : CalculationSettings.CalculationDependencyIdentifiers
		{
			internal static readonly CalculationDependencyIdentifier XColumns = CreateIdentifier("XColumns");
			internal static readonly CalculationDependencyIdentifier YColumns = CreateIdentifier("YColumns");
			internal static readonly CalculationDependencyIdentifier DataFilteringSelection = CreateIdentifier("DataFilteringSelection");
		}

		private readonly UndoableProperty<ComparisonMethod> comparisonMethod;

		/// <summary>
		/// Column collections are not serialized; both constructors rebuild them on top of the
		/// dependencies the base class persists.
		/// </summary>
		[NonSerialized]
		private readonly DataRelationshipsColumnCollection xColumns;

		[NonSerialized]
		private readonly DataRelationshipsColumnCollection yColumns;

		/// <summary>
		/// The update behavior of the calculation.
		/// </summary>
		public override CalculationUpdateBehavior UpdateBehavior
		{
			get { return CalculationUpdateBehavior.Invalidate; }
		}

		/// <summary>
		/// The method to use, <see cref="ComparisonMethod"/>.
		/// </summary>
		[ApiVersion("2.1.0")]
		public ComparisonMethod ComparisonMethod
		{
			get { return comparisonMethod.Value; }
			set { comparisonMethod.Value = value; }
		}

		internal DataTable SourceDataTable
		{
			get
			{
				// The source table is taken from the X column dependency only, so with no X
				// columns there is no source table even if Y columns exist.
				var depIdCollection = GetColumnDependencies(CalculationDependencyIdentifiers.XColumns);
				if (depIdCollection != null)
				{
					return depIdCollection.DataTable;
				}
				return null;
			}
		}

		/// <summary>
		/// The <see cref="Elteno.Dxp.Data.DataFilteringSelection"/>.
		/// </summary>
		[ApiVersion("2.1.0")]
		public DataFilteringSelection DataFilteringSelectionReference
		{
			get
			{
				var ret = GetDataSelectionDependency(CalculationDependencyIdentifiers.DataFilteringSelection);
				if (ret != null)
					return (DataFilteringSelection)ret.DataSelection;
				return null;
			}
			set
			{
				AddDependency(CalculationDependencyIdentifiers.DataFilteringSelection, value);
			}
		}

		/// <summary>
		/// The columns to use as X variables. What they represent depends on the <see cref="ComparisonMethod"/>used, for example for linear the independens variable, for anova they are considered as categorical factors.
		/// </summary>
		[ApiVersion("2.1.0")]
		public DataRelationshipsColumnCollection XColumns
		{
			get
			{
				return xColumns;
			}
		}

		internal IEnumerable<string> XColumnNames
		{
			get
			{
				foreach (var dc in XColumns)
				{
					yield return dc.Properties.Name;
				}
			}
		}

		/// <summary>
		/// The columns to use as Y variables. What they represent depends on the <see cref="ComparisonMethod"/> used, for example for linear the dependent variable, for anova they are considered as dependent variables.
		/// </summary>
		[ApiVersion("2.1.0")]
		public DataRelationshipsColumnCollection YColumns
		{
			get
			{
				return yColumns;
			}
		}

		[DoNotUseOutsideAssembly]
		internal IEnumerable<string> YColumnNames
		{
			get
			{
				foreach (var dc in YColumns)
				{
					yield return dc.Properties.Name;
				}
			}
		}

		/// <summary>
		/// Applies the preferences controlling the settings.
		/// </summary>
		[ApiVersion("2.1.0")]
		public void ApplyPreferences()
		{
			var prefs = Context.GetService<PreferenceManager>().GetPreference<DataRelationshipsPreferences>();
			if (prefs.HasValue)
			{
				var dataManager = Context.GetService<DataManager>();
				// Preferences are stored by table name; if that table no longer exists, or no name
				// was saved, the column choices are skipped but the comparison method is still restored.
				if (!string.IsNullOrEmpty(prefs.SourceTableName) && dataManager.Tables.Contains(prefs.SourceTableName))
				{
					DataTable table = dataManager.Tables[prefs.SourceTableName];
					Set<string> xColumnNamesSet = new Set<string>();
					xColumnNamesSet.AddRange(prefs.XColumnNames);
					Set<string> yColumnNamesSet = new Set<string>();
					yColumnNamesSet.AddRange(prefs.YColumnNames);
					List<DataColumn> foundXColumns = new List<DataColumn>();
					List<DataColumn> foundYColumns = new List<DataColumn>();
					// Columns are added in table order, not the order saved in the preferences,
					// and saved names missing from the table are silently dropped.
					foreach (var col in table.Columns)
					{
						if (xColumnNamesSet.Contains(col.Name))
						{
							foundXColumns.Add(col);
						}
						if (yColumnNamesSet.Contains(col.Name))
						{
							foundYColumns.Add(col);
						}
					}
					XColumns.ReplaceAll(foundXColumns);
					YColumns.ReplaceAll(foundYColumns);
				}
				ComparisonMethod = prefs.ComparisonMethod;
			}
		}

		/// <summary>
		/// Saves the preference values for the settings.
		/// </summary>
		[ApiVersion("2.1.0")]
		public void SavePreferences()
		{
			var prefs = Context.GetService<PreferenceManager>().GetPreference<DataRelationshipsPreferences>();
			prefs.ComparisonMethod = this.ComparisonMethod;
			prefs.XColumnNames = new List<string>(XColumnNames);
			prefs.YColumnNames = new List<string>(YColumnNames);
			// SourceDataTable is null when no X columns are set, so the Y column table is used
			// then, and an empty name when neither is set.
			DataTable sourceTable = SourceDataTable;
			if (sourceTable == null)
			{
				var yDependencies = GetColumnDependencies(CalculationDependencyIdentifiers.YColumns);
				if (yDependencies != null)
					sourceTable = yDependencies.DataTable;
			}
			prefs.SourceTableName = sourceTable != null ? sourceTable.Name : string.Empty;
			prefs.Save();
		}

		[DoNotUseOutsideAssembly]
		internal DataRelationshipsCalculationSettings()
		{
			this.CreateProperty(PropertyNames.ComparisonMethod, out this.comparisonMethod, ComparisonMethod.LinearRegression);
			this.xColumns = new DataRelationshipsColumnCollection(this, CalculationDependencyIdentifiers.XColumns);
			this.yColumns = new DataRelationshipsColumnCollection(this, CalculationDependencyIdentifiers.YColumns);
		}

		[DoNotUseOutsideAssembly]
		internal ICollection<DataColumn> GetColumns(CalculationDependencyIdentifier id)
		{
			var columnDependencies = GetColumnDependencies(id);
			if (columnDependencies != null)
				return columnDependencies.Columns;
			return new List<DataColumn>();
		}

		[DoNotUseOutsideAssembly]
		internal void SetColumns(CalculationDependencyIdentifier id, IEnumerable<DataColumn> columns)
		{
			AddDependency(id, columns);
			// Zero means the calculation does not wait for any particular number of columns in
			// this dependency before running.
			this.SetHowManySubDependenciesNeededForCorrectCalculation(id, 0);
		}

		[DoNotUseOutsideAssembly]
		internal Elteno.Dxp.Data.Selections.Selection GetSelectedRows()
		{
			var dataManager = Context.GetService<DataManager>();
			// Both checks are needed: the dependency may still point at a table that has been
			// removed from the data manager.
			if (SourceDataTable == null || !dataManager.Tables.Contains(SourceDataTable))
				return Elteno.Dxp.Data.Selections.Selection.CreateEmpty();
			var ds = DataFilteringSelectionReference;

			if (ds == null)
				return Elteno.Dxp.Data.Selections.Selection.CreateFull();

			// The table is looked up again by name in the data manager before asking for the
			// filtered rows.
			return ds.GetSelection2(dataManager.Tables[SourceDataTable.Name]);
		}

		private DataRelationshipsCalculationSettings(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			this.DeserializeProperty(info, context, PropertyNames.ComparisonMethod, out this.comparisonMethod);
			this.xColumns = new DataRelationshipsColumnCollection(this, CalculationDependencyIdentifiers.XColumns);
			this.yColumns = new DataRelationshipsColumnCollection(this, CalculationDependencyIdentifiers.YColumns);
		}

		/// <inheritdoc/>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			PersistenceVersionAttribute version = context.GetPersistingVersion();
			// The setting is written as-is only for persisting versions 56 and later; older
			// readers get a value they know.
			if (version.IsGreaterThanOrEqual(56, 0))
			{
				this.SerializeProperty(info, context, comparisonMethod);
			}
			else
			{
				var method = this.comparisonMethod.Value;
				// These methods were introduciton in 56.  We must not persist them in previous versions.
				if (method == ComparisonMethod.LinearRegressionWithInterceptAndSlope)
				{
					// Older versions only understand plain regression, so intercept-and-slope is
					// saved downgraded and reopens as LinearRegression there.
					method = ComparisonMethod.LinearRegression;
				}
				// Written under the same name the property uses, so older readers find it where
				// they expect.
				info.AddValue(((UndoableNodeBase)this.comparisonMethod).Name, method, typeof(ComparisonMethod));
			}
		}
	}
}
