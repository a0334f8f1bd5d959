using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Calculations {
	[PersistenceVersion(2, 0)]
	[DoNotUseOutsideAssembly]
	[Serializable]
	internal class LineSimilarityResult : CalculationResults {

		#region Propertynames for serialization

		/// <summary>
		/// Names of serializable properties specific to this class.
		/// </summary>
		[DoNotUseOutsideAssembly]
		public new abstract class PropertyNames : CalculationResults.PropertyNames {
			/// <summary>
			/// Property Name for <see cref="SimilarityColumn"/>
			/// </summary>
			public static readonly PropertyName SimilarityColumn = DocumentNode.PropertyNames.CreatePropertyName("SimilarityColumn");

			/// <summary>
			/// Property Name for <see cref="RankColumn"/>
			/// </summary>
			public static readonly PropertyName RankColumn = DocumentNode.PropertyNames.CreatePropertyName("RankColumn");

		}

		#endregion

		#region ResultNames

		#region CalculationResultsIdentifiers

		/// <summary>
		/// The required calculation result set names for <see cref="LineSimilarityCalculation"/>.
		/// </summary>
		[DoNotUseOutsideAssembly]
		public new abstract class CalculationResultsIdentifiers : CalculationResults.CalculationResultsIdentifiers {
			/// <summary>
			/// A result set containing the resulting rank column, if there is one.
			/// </summary>
			internal static readonly CalculationResultsIdentifier RankColumn = CreateIdentifier("RankColumn");

			/// <summary>
			/// A result set containing the resulting similarity column, if there is one.
			/// </summary>
			internal static readonly CalculationResultsIdentifier SimilarityColumn = CreateIdentifier("SimilarityColumn");
		}

		#endregion

		#endregion

		/// <summary>
		/// The columns are not stored as fields. They are read from named result sets of the base
		/// class.
		/// </summary>
		public LineSimilarityResult() {	}

		/// <summary>Constructor for deserialization</summary>
		/// <param name="info">Serialization info</param>
		/// <param name="context">Serialization context</param>
		protected LineSimilarityResult(SerializationInfo info, StreamingContext context) : base(info, context) {}

		/// <summary>
		/// Gets the similarity column
		/// </summary>
		public DataColumn SimilarityColumn {
			// Returns null when the result set is missing or empty. Only the first column of the
			// set is used.
			get {
				ColumnsCalculationResult result = GetColumnsResult(CalculationResultsIdentifiers.SimilarityColumn);
				if (result == null || result.Columns.Count == 0) {
					return null;
				}
				return result.Columns[0];
			}
		}

		/// <summary>
		/// Gets the rank column
		/// </summary>
		public DataColumn RankColumn {
			get {
				// Follows the same rule as SimilarityColumn: null when there is no rank column,
				// otherwise the first column.
				ColumnsCalculationResult result = GetColumnsResult(CalculationResultsIdentifiers.RankColumn);
				if (result == null || result.Columns.Count == 0) {
					return null;
				}
				return result.Columns[0];
			}
		}

		/// <summary>
		/// Adds no state of its own, so only the base data is serialized.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
		}
	}
}
