using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.DataOperations
{
	using Elteno.Dxp.Data.Import;
	using Elteno.Dxp.Data.Producers;
	using Elteno.Dxp.Data.Producers.Visitors;
	using Elteno.Dxp.Framework.ApplicationModel;
	using Elteno.Dxp.Framework.ImmutableCollections;

	/// <summary>
	/// Represents data where rows have been added to original data.
	/// </summary>
	[ApiVersion("7.10.0")]
	public sealed class AddRowsOperation : DataOperation
	{
		private readonly AddRowsColumnProducer producer;
		private readonly DataOperation original;
		private readonly DataOperation added;

		/// <summary>
		/// Both inputs are wrapped once, at construction, so the inputs and the matching properties
		/// always return the same instances.
		/// </summary>
		internal AddRowsOperation(AddRowsColumnProducer producer) : base(producer)
		{
			this.original = producer.OriginalData.Accept(new DataOperationCreator());
			this.added = producer.AddedData.Accept(new DataOperationCreator());
			this.producer = producer;
		}

		/// <inheritdoc />
		public override string DisplayName
		{
			get { return Resources.DataTableStructuralOverview_AddRows; }
		}

		/// <inheritdoc />
		public override IReadOnlyList<DataOperation> Inputs
		{
			// Order is fixed: original first, then added, matching OriginalData and AddedData.
			get { return new ImmutableList<DataOperation>(new[] { this.original, this.added }); }
		}

		/// <summary>
		/// Gets the original data operation.
		/// </summary>
		/// <value>The original data operation.</value>
		[ApiVersion("7.10.0")]
		public DataOperation OriginalData
		{
			get { return this.original; }
		}

		/// <summary>
		/// Gets the added data operation.
		/// </summary>
		/// <value>The added data operation.</value>
		[ApiVersion("7.10.0")]
		public DataOperation AddedData
		{
			get { return this.added; }
		}

		/// <summary>
		/// Gets or sets the add row settings.
		/// </summary>
		/// <value>The settings.</value>
		/// <exception cref="System.InvalidOperationException">If the settings cannot be set. See the message for details.</exception>
		[ApiVersion("7.10.0")]
		public AddRowsSettings AddRowsSettings
		{
			get
			{
				return this.producer.Settings;
			}

			set
			{
				// Null is rejected before the permission check, so a null argument fails with an
				// argument error even when setting is not allowed.
				Robustness.ValidateArgumentNotNull("value", value);

				string message = SetAddRowsSettingsNotAllowedReason();
				if (message != null)
				{
					throw new InvalidOperationException(message);
				}

				// Applies the settings and refreshes synchronously with no prompts, signalled by
				// the empty request array.
				EditAndRefreshSynchronously(this.producer, (p, loadSettings) =>
				{
					p.Settings = value;
					return new PromptRequest[0];
				}, true);
			}
		}

		/// <summary>
		/// Gets a value indicating if the <see cref="AddRowsSettings"/> property can be set.
		/// </summary>
		/// <returns>True if <see cref="AddRowsSettings"/> can be set; otherwise false.</returns>
		[ApiVersion("7.10.0")]
		public bool CanSetAddRowsSettings()
		{
			return string.IsNullOrEmpty(SetAddRowsSettingsNotAllowedReason());
		}

		/// <summary>
		/// Returns null when allowed. The embedded check runs before the refreshability check, so
		/// its message takes precedence.
		/// </summary>
		private string SetAddRowsSettingsNotAllowedReason()
		{
			if (IsTopEmbedded(this.producer))
			{
				return IsTopEmbeddedExceptionMessage;
			}

			if (!CanProducerPathBeRefreshed(this.producer))
			{
				return CanProducerPathBeRefreshedExceptionMessage;
			}

			return null;
		}

		internal override T Accept<T>(IDataOperationVisitor<T> visitor)
		{
			return visitor.Visit(this);
		}
	}
}
