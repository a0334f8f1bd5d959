using System;
using System.Runtime.Serialization;

using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Calculations
{
	/// <summary>
	/// Represents a set of results from the K-means clustering calculation.
	/// </summary>
	[Serializable]
	[ PersistenceVersion ( 2, 0 ) ]
	[ DoNotUseOutsideAssembly ]
	internal
	sealed
	class
	KMeansCalculationResults : CalculationResults
	{
		/// <summary>
		/// Gets the cluster column.
		/// </summary>
		/// <value>The cluster column.</value>
		public
		DataColumn
		ClusterColumn
		{
			get
			{
				// Null before the first run or when the result holds no columns; only the first
				// column is exposed.
				ColumnsCalculationResult r = this.GetColumnsResult ( CalculationResultsIdentifiers.ClusterColumn );
				if ( ( r != null ) && ( r.Columns.Count > 0 ) )
				{
					return r.Columns[ 0 ];
				}

				return null;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="KMeansCalculationResults" /> class.
		/// </summary>
		public
		KMeansCalculationResults
		 ()
		{
			// Empty.
		}

		// Serialization support.
		private
		KMeansCalculationResults
		 (
		SerializationInfo info,
		StreamingContext context
		)
			: base ( info, context )
		{
			// Empty.
		}

		protected
		override
		void
		GetObjectData (
		SerializationInfo info,
		StreamingContext context
		)
		{
			// Serialize version and internal property values.
			base.GetObjectData ( info, context );

			// No other internal/private/hidden properties to serialize.
		}

		/// <summary>
		/// Names of all properties defined by this class.
		/// </summary>
		[ DoNotUseOutsideAssembly ]
		public new abstract class PropertyNames : CalculationResults.PropertyNames
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="PropertyNames" /> class.
			/// </summary>
			protected PropertyNames ()
			{
				// Empty.
			}
		}

		/// <summary>
		/// Identifiers of results.
		/// </summary>
		[ DoNotUseOutsideAssembly ]
		public new abstract class CalculationResultsIdentifiers : CalculationResults.CalculationResultsIdentifiers
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="CalculationResultsIdentifiers" /> class.
			/// </summary>
			protected CalculationResultsIdentifiers ()
			{
				// Empty.
			}

			/// <summary>
			/// The same identifier is used to write the result in the calculation and to read it
			/// back here, so both must stay in step.
			/// </summary>
			internal
			static
			readonly
			CalculationResultsIdentifier ClusterColumn = CalculationResults.CalculationResultsIdentifiers.CreateIdentifier ( "ClusterColumn" );
		}
	}
}
