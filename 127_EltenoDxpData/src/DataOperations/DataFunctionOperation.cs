using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.DataOperations
{
	/// <summary>
	/// Represents data from a DataFunction that has been executed.
	/// </summary>
	[ApiVersion("7.10.0")]
	public sealed class DataFunctionOperation : DataOperation, IHasTransformations
	{
		private readonly ExternalColumnProducer producer;

		internal DataFunctionOperation(ExternalColumnProducer producer) : base(producer)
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
			get { return new ImmutableList<DataOperation>(new DataOperation[0]); }
		}

		/// <summary>
		/// Gets the data function.
		/// </summary>
		/// <value>The data function, or null if the producer is stale or has been removed from the function.</value>
		[ApiVersion("7.10.0")]
		public DataFunction DataFunction
		{
			get
			{
				// The function is reached through the producer's refresh computer. When that
				// computer is not a DataFunctionImpl, the result is null rather than an error.
				DataFunctionImpl fx = this.producer.NeedsRefreshComputer as DataFunctionImpl;
				return fx?.Context.GetAncestor<DataFunction>();
			}
		}

		/// <summary>
		/// Gets the output parameter.
		/// </summary>
		/// <value>The output parameter, or null if the producer is stale or has been removed from the function.</value>
		[ApiVersion("7.10.0")]
		public OutputParameter OutputParameter
		{
			get
			{
				DataFunctionImpl fx = this.producer.NeedsRefreshComputer as DataFunctionImpl;
				if (fx == null)
				{
					return null;
				}

				// Scans the definition's outputs for the one whose external reference points back
				// to this producer. Outputs without a mapping or with another reference type are
				// skipped.
				foreach (OutputParameter output in fx.FunctionDefinition.OutputParameters)
				{
					DataFunctionOutputImpl producerOutput;
					if (fx.OutputsImpl.TryGetValue(output, out producerOutput))
					{
						var extReference = producerOutput.Reference as Data.NameMappers.ExternalProducerReference;
						if (extReference != null && extReference.Producer == this.producer)
						{
							return output;
						}
					}
				}

				return null;
			}
		}

		/// <summary>
		/// Gets the transformations.
		/// The supported types are selected from the <see cref="N:Elteno.Dxp.Data.Import.InMemoryTransformations" /> namespace.
		/// </summary>
		/// <returns>The transformations.</returns>
		[ApiVersion("7.10.0")]
		public IList<DataTransformation> GetTransformations()
		{
			// Returns the producer's cloned transformations; changes to the result do not reach
			// the producer.
			return this.producer.ClonedTransformations;
		}

		/// <summary>
		/// Replaces the current collection of <see cref="DataTransformation"/>'s with a new set.
		/// The supported types are selected from the <see cref="N:Elteno.Dxp.Data.Import.InMemoryTransformations" /> namespace.
		/// </summary>
		/// <param name="transformations">The transformations.</param>
		/// <exception cref="InvalidOperationException">The transformations cannot be replaced. Check <see cref="CanReplaceTransformations"/> for the reason.</exception>
		[ApiVersion("7.10.0")]
		public void ReplaceTransformations(IEnumerable<DataTransformation> transformations)
		{
			Robustness.ValidateArgumentNotNull("transformations", transformations);

			var reason = ReplaceTransformationsNotAllowedReason();
			if (!string.IsNullOrEmpty(reason))
			{
				throw new InvalidOperationException(reason);
			}

			EditAndRefreshSynchronously(this.producer, (p, loadSettings) =>
			{
				p.ReplaceTransformations(transformations, false);
				return new PromptRequest[0];
			}, true);
		}

		/// <summary>
		/// Gets a value indicating if the transformations can be replaced by the <see cref="ReplaceTransformations"/> method.
		/// </summary>
		/// <returns>True if <see cref="ReplaceTransformations"/> can be used; otherwise false.</returns>
		[ApiVersion("7.10.0")]
		public bool CanReplaceTransformations()
		{
			return string.IsNullOrEmpty(this.ReplaceTransformationsNotAllowedReason());
		}

		/// <summary>
		/// The function check comes before the output check, so a lost function is reported even if
		/// the output is also gone. Both properties are recomputed on each call.
		/// </summary>
		private string ReplaceTransformationsNotAllowedReason()
		{
			if (this.DataFunction == null)
			{
				return "Not possible since the reference to the DataFunction has been lost.";
			}

			if (this.OutputParameter == null)
			{
				return "Not possible since the output parameter has been removed.";
			}

			return HasTransformationsCommon.ReplaceTransformationsNotAllowedReason(this.producer);
		}

		internal override T Accept<T>(IDataOperationVisitor<T> visitor)
		{
			return visitor.Visit(this);
		}

		internal override string ReloadNotAllowedReason()
		{
			// Reloading is refused; callers must rerun the data function through its own API.
			return "Data function operations cannot be reloaded. Use the DataFunction API.";
		}
	}
}
