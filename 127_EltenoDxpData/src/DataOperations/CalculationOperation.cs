/*
 * Presents a calculation's column producer as a source data operation with no inputs; its display
 * name and calculation are read from that producer on each access, and reloading is refused with a
 * fixed reason.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.DataOperations
{
	/// <summary>
	/// Represents data from a calculation.
	/// </summary>
	[ApiVersion("7.10.0")]
	public sealed class CalculationOperation : DataOperation
	{
		private readonly CalculationColumnProducer producer;

		internal CalculationOperation(CalculationColumnProducer producer) : base(producer)
		{
			this.producer = producer;
		}

		/// <inheritdoc />
		public override string DisplayName
		{
			get { return this.producer.GetDataOverviewDataSourceNode().DisplayName; }
		}

		/// <inheritdoc />
		public override IReadOnlyList<DataOperation> Inputs
		{
			// A calculation is a source node, so the input list is always empty; a new list is
			// built on each read.
			get { return new ImmutableList<DataOperation>(new DataOperation[0]); }
		}

		/// <summary>
		/// Gets the calculation.
		/// </summary>
		/// <value>The calculation.</value>
		[ApiVersion("7.10.0")]
		public Calculation Calculation
		{
			get { return this.producer.Calculation; }
		}

		internal override T Accept<T>(IDataOperationVisitor<T> visitor)
		{
			return visitor.Visit(this);
		}

		/// <summary>
		/// This reason is never null, so reload through this operation is not permitted and callers
		/// are sent to the Calculation API.
		/// </summary>
		internal override string ReloadNotAllowedReason()
		{
			return "Calculation operations cannot be reloaded. Use the Calculation API.";
		}
	}
}
