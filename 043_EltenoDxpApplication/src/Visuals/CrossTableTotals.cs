namespace Elteno.Dxp.Application.Visuals
{
	using System;
	using System.Runtime.Serialization;

	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal;

	/// <summary>
	/// Settings for the totals in a CrossTable.
	/// </summary>
	[Serializable]
	[ApiVersion("7.11.0")]
	[PersistenceVersion(32, 0)]
	[PersistenceCompatibilityTypeAdded(32, 0)]
	public sealed class CrossTableTotals : DocumentNode
	{
		/// <summary>
		/// Calculation mode used by the cross table totals.
		/// </summary>
		[ApiVersion("7.11.0")]
		[PersistenceVersion(32, 0)]
		[PersistenceCompatibilityTypeAdded(32, 0)]
		public enum CalculationMode
		{
			/// <summary>
			/// This option calculates means, minima and maxima over row values, disregarding cell modifications.
			/// </summary>
			[ApiVersion("7.11.0")]
			UnderlyingRowValues,
			/// <summary>
			/// This option calculates means, minima and maxima from the cell values, as they are modified row by row.
			/// </summary>
			[ApiVersion("7.11.0")]
			SumOfCellValues
		}

		/// <summary>
		/// Names for updatable properties of this type.
		/// </summary>
		[ApiVersion("7.11.0")]
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Protected constructor to prevent instantiation.
			/// </summary>
			protected PropertyNames()
			{
			}

			/// <summary>
			/// The name of the <see cref="IndexedTotalsCalculationMode"/> property.
			/// </summary>
			[ApiVersion("7.11.0")]
			public static readonly PropertyName IndexedTotalsCalculationMode = CreatePropertyName("IndexedTotalsCalculationMode");
		}

		private readonly UndoableDictionary<CategoryKey, CalculationMode> totalsCalculations;
		[NonSerialized]
		private readonly IndexedTotalsCalculationMode indexedTotalsCalculationMode;

		internal CrossTableTotals()
		{
			// The dictionary is the only part that is saved and undoable. The indexed wrapper is
			// rebuilt over it in both constructors, which is why it is marked NonSerialized.
			CreateProperty(PropertyNames.IndexedTotalsCalculationMode, out totalsCalculations);
			indexedTotalsCalculationMode = new IndexedTotalsCalculationMode(totalsCalculations);
			// The root mode is set only for new documents. A loaded document keeps the root value
			// found in the saved dictionary.
			indexedTotalsCalculationMode.RootValue = CalculationMode.UnderlyingRowValues;
		}

		internal CrossTableTotals(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.IndexedTotalsCalculationMode, out totalsCalculations);
			indexedTotalsCalculationMode = new IndexedTotalsCalculationMode(totalsCalculations);
		}

		/// <summary>
		/// Gets the indexed calculation mode.
		/// </summary>
		[ApiVersion("7.11.0")]
		public IndexedTotalsCalculationMode IndexedTotalsCalculationMode
		{
			get { return indexedTotalsCalculationMode; }
		}

		/// <summary>
		/// Gets the default calculation mode.
		/// </summary>
		[ApiVersion("7.11.0")]
		public CalculationMode DefaultCalculationMode
		{
			// The default mode is the root entry of the indexed settings, so setting it goes
			// through the same undoable dictionary.
			get { return IndexedTotalsCalculationMode.RootValue; }
			set { IndexedTotalsCalculationMode.RootValue = value; }
		}

		/// <inheritdoc/>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, totalsCalculations);
		}
	}
}
