using System;
using System.Collections.Generic;
using System.Linq;

using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Data.Producers.Visitors;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.Properties;

namespace Elteno.Dxp.Data.DataOperations
{
	/// <summary>
	/// Represents a <see cref="DataOperation"/> supporting <see cref="DataTransformationColumnProducer"/>s.
	/// </summary>
	[ApiVersion("7.10.0")]
	public sealed class DataTransformationsOperation : DataOperation, IHasTransformations
	{
		private readonly DataTransformationColumnProducer producer;
		private readonly DataOperation original;
		
		internal DataTransformationsOperation(DataTransformationColumnProducer producer)
			: base(producer)
		{
			// The input operation is built once, when this object is constructed, so later changes
			// to OriginalData are not seen by this instance.
			this.original = producer.OriginalData.Accept(new DataOperationCreator());
			this.producer = producer;
		}

		/// <inheritdoc />
		public override string DisplayName => Resources.DataTableHistory_Transformations;

		/// <summary>
		/// Gets the original which the transformations are performed on.
		/// </summary>
		[ApiVersion("7.10.0")]
		public DataOperation OriginalData => this.original;

		/// <inheritdoc />
		public override IReadOnlyList<DataOperation> Inputs => new ImmutableList<DataOperation>(new[] { this.original });

		/// <summary>
		/// Gets whether the transformations can be changed for this operation.
		/// </summary>
		[ApiVersion("7.10.0")]
		public bool CanReplaceTransformations()
		{
			return HasTransformationsCommon.CanReplaceTransformations(this.producer);
		}

		/// <summary>
		/// Returns a list of the transformations for this operation.
		/// </summary>
		/// <remarks>The list is a clone of the actual transformations list.</remarks>
		[ApiVersion("7.10.0")]
		public IList<DataTransformation> GetTransformations()
		{
			return this.producer.ClonedTransformations;
		}

		/// <summary>
		/// Replaces the current list of transformations and refreshes the transformations of this operation including all children.
		/// </summary>
		[ApiVersion("7.10.0")]
		public void ReplaceTransformations(IEnumerable<DataTransformation> transformations)
		{
			Robustness.ValidateArgumentNotNull(nameof(transformations), transformations);
			var transformationsList = transformations.ToList();
			// An empty list is refused because this operation only exists to hold transformations;
			// removing them needs a different edit.
			if (transformationsList.Count == 0)
			{
				throw new InvalidOperationException("DataTransformationsOperation can not have an empty list of transformations.");
			}
			HasTransformationsCommon.ThrowIfNotCanReplaceTransformations(this.producer);
			
			EditAndRefreshSynchronously(
				this.producer,
				(p, _) =>
					{
						// Notifications are not copied, and the true flag passed below makes the edit
						// refresh this producer afterwards.
						p.ReplaceTransformations(transformationsList, copyNotifications: false);
						return System.Array.Empty<Framework.ApplicationModel.PromptRequest>(); // No prompting
					},
				true);
		}
		
		internal override T Accept<T>(IDataOperationVisitor<T> visitor)
		{
			return visitor.Visit(this);
		}
	}
}
