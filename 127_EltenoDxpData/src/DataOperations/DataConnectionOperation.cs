/*
 * Presents a data connection's column producer as a source data operation with no inputs. The
 * isExternal flag is fixed at construction: true for data-access producers, false for connector
 * imports, and chosen by the caller of the protected constructor. When the flag is set, loading
 * behavior reports NotApplicable and cannot be set, no behaviors are supported, an empty
 * transformation list is returned and replacement is refused. Otherwise loading behavior goes
 * through HasDataLoadingBehaviorCommon, and transformations are read or replaced on the producer
 * according to whether it is a connector import or an on-demand producer. Replacement runs inside
 * EditAndRefreshSynchronously.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.DataOperations
{
	/// <summary>
	/// Represents data from a data connection.
	/// </summary>
	[ApiVersion("7.10.0")]
	public class DataConnectionOperation : DataOperation, IHasTransformations
	{
		private readonly DataColumnProducer producer;
		/// <summary>
		/// When true, loading behavior and transformations are unavailable for this operation.
		/// </summary>
		private readonly bool isExternal;

		internal DataConnectionOperation(ConnectorImportColumnProducer producer) : this(producer, false)
		{
		}

		internal DataConnectionOperation(DataAccessColumnProducer producer) : this(producer, true)
		{
		}

		/// <summary>
		/// Lets subclasses set isExternal directly, whereas the two typed constructors fix it.
		/// </summary>
		[Protected]
		internal DataConnectionOperation(DataColumnProducer producer, bool isExternal) : base(producer)
		{
			this.producer = producer;
			this.isExternal = isExternal;
		}

		/// <inheritdoc />
		public override string DisplayName
		{
			get { return this.producer.GetDataOverviewDataSourceNode().DisplayName; }
		}

		/// <inheritdoc />
		public override IReadOnlyList<DataOperation> Inputs
		{
			get { return new ImmutableList<DataOperation>(new DataOperation[0]); }
		}

		/// <inheritdoc />
		[ApiVersion("7.10.0")]
		public override DataLoadingBehavior DataLoadingBehavior
		{
			get
			{
				// External operations answer NotApplicable without asking the producer.
				if (this.isExternal)
				{
					return DataLoadingBehavior.NotApplicable;
				}

				return HasDataLoadingBehaviorCommon.GetDataLoadingBehavior(this.producer);
			}

			set
			{
				if (this.isExternal)
				{
					// Setting the behavior on an external operation throws instead of being
					// ignored.
					throw new InvalidOperationException("Cannot set DataLoadingBehavior for a DataOperation used in an external DataTable.");
				}

				HasDataLoadingBehaviorCommon.SetDataLoadingBehavior(this.producer, value);
			}
		}

		/// <inheritdoc />
		public override bool CanSetDataLoadingBehavior(DataLoadingBehavior behavior)
		{
			if (this.isExternal)
			{
				return false;
			}

			return HasDataLoadingBehaviorCommon.CanSetDataLoadingBehavior(this.producer, behavior);
		}

		/// <summary>
		/// Yields the three behaviors for a non-external connection. An external one yields
		/// nothing, which matches CanSetDataLoadingBehavior returning false for it.
		/// </summary>
		internal override IEnumerable<DataLoadingBehavior> GetSupportedDataLoadingBehaviors()
		{
			if (this.isExternal)
			{
				yield break;
			}

			yield return DataLoadingBehavior.AlwaysNewData;
			yield return DataLoadingBehavior.NewDataWhenPossible;
			yield return DataLoadingBehavior.StoredData;
		}

		internal override T Accept<T>(IDataOperationVisitor<T> visitor)
		{
			return visitor.Visit(this);
		}

		/// <summary>
		/// Gets the transformations.
		/// The types of the returned elements is selected from the <see cref="N:Elteno.Dxp.Data.Import.InMemoryTransformations" /> namespace.
		/// </summary>
		/// <returns>The transformations.</returns>
		[ApiVersion("10.8.0")]
		public IList<DataTransformation> GetTransformations()
		{
			if (this.isExternal)
			{
				// External operations have no editable transformations, so a new empty list is
				// returned instead of throwing.
				return new List<DataTransformation>();
			}

			var connectorImportColumnProducer = this.producer as ConnectorImportColumnProducer;
			if (connectorImportColumnProducer != null)
			{
				// A new list of clones is built, so changing the returned list leaves the
				// producer's collection as it is; changes are applied through
				// ReplaceTransformations.
				return connectorImportColumnProducer.ImmutableTransformations.Select(t => t.Clone()).ToList();
			}

			var dataOnDemandColumnProducer = this.producer as OnDemand.DataOnDemandColumnProducer;
			if (dataOnDemandColumnProducer != null)
			{
				return dataOnDemandColumnProducer.ClonedTransformations;
			}

			// Reached for a producer that is neither kind, such as one passed through the
			// protected constructor.
			throw new InvalidOperationException(Localization.FormatInvariant("Unhandled producer of type: {0}", this.producer.GetType()));
		}

		/// <summary>
		/// Replaces the current collection of <see cref="DataTransformation"/>'s with a new set.
		/// The supported types are selected from the <see cref="N:Elteno.Dxp.Data.Import.InMemoryTransformations" /> namespace.
		/// </summary>
		/// <param name="transformations">The transformations.</param>
		/// <exception cref="InvalidOperationException">The transformations cannot be replaced. Check <see cref="CanReplaceTransformations"/> for the reason.</exception>
		[ApiVersion("10.8.0")]
		public void ReplaceTransformations(IEnumerable<DataTransformation> transformations)
		{
			Robustness.ValidateArgumentNotNull("transformations", transformations);

			// Checked before editing, so a refused replacement throws before the producer is
			// touched.
			var reason = ReplaceTransformationsNotAllowedReason();
			if (!string.IsNullOrEmpty(reason))
			{
				throw new InvalidOperationException(reason);
			}

			// The lambda receives the producer as p, replaces transformations on whichever of the
			// two producer kinds p is, and returns no prompt requests.
			EditAndRefreshSynchronously(this.producer, (p, loadSettings) =>
			{
				var connectorImportColumnProducer = p as ConnectorImportColumnProducer;
				if (connectorImportColumnProducer != null)
				{
					connectorImportColumnProducer.ReplaceTransformations(transformations, false);
				}
				else
				{
					var dataOnDemandColumnProducer = p as OnDemand.DataOnDemandColumnProducer;
					if (dataOnDemandColumnProducer != null)
					{
						dataOnDemandColumnProducer.ReplaceTransformations(transformations, false);
					}
				}

				return new PromptRequest[0];
			}, true);
		}

		/// <summary>
		/// Gets a value indicating if the transformations can be replaced by the <see cref="ReplaceTransformations"/> method.
		/// </summary>
		/// <returns>True if <see cref="ReplaceTransformations"/> can be used; otherwise false.</returns>
		[ApiVersion("10.8.0")]
		public bool CanReplaceTransformations()
		{
			return string.IsNullOrEmpty(this.ReplaceTransformationsNotAllowedReason());
		}

		private string ReplaceTransformationsNotAllowedReason()
		{
			// The external check comes first. Otherwise the shared HasTransformationsCommon rules
			// decide, and a null or empty reason means replacement is allowed.
			if (this.isExternal)
			{
				return "Not possible since the data operation is used for external data";
			}

			return HasTransformationsCommon.ReplaceTransformationsNotAllowedReason(this.producer);
		}
	}
}
