/*
 * Wraps a frozen column producer as a data operation with exactly one input, built from the
 * producer's base producer. Having an input makes the base Reload checks refuse it as a non-source
 * operation, and its DataLoadingBehavior stays NotApplicable, so setting it throws.
 */
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;
using System.Collections.Generic;
using Elteno.Dxp.Data.Producers.Visitors;

namespace Elteno.Dxp.Data.DataOperations
{
	/// <summary>
	/// Represents a <see cref="DataOperation"/> supporting <see cref="FrozenColumnProducer"/>s.
	/// </summary>
	[ApiVersion("7.10.0")]
	public sealed class FreezeColumnOperation : DataOperation
	{
		private readonly DataOperation original;
		
		internal FreezeColumnOperation(FrozenColumnProducer producer)
			: base(producer)
		{
			// Created once here by visiting the base producer, so OriginalData and Inputs hand
			// back the same instance on every call.
			this.original = producer.BaseProducer.Accept(new DataOperationCreator());
		}

		/// <inheritdoc />
		public override string DisplayName => Resources.DataTableStructuralOverview_FrozenNodeTitle;

		/// <summary>
		/// Gets the original.
		/// </summary>
		[ApiVersion("7.10.0")]
		public DataOperation OriginalData => this.original;

		/// <inheritdoc />
		public override IReadOnlyList<DataOperation> Inputs => new ImmutableList<DataOperation>(new[] { this.original });

		/// <summary>
		/// Double dispatch lets a visitor pick its FreezeColumnOperation overload.
		/// </summary>
		internal override T Accept<T>(IDataOperationVisitor<T> visitor)
		{
			return visitor.Visit(this);
		}
	}
}
