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
	/// Represents data where columns have been added to original data.
	/// </summary>
	[ApiVersion("7.10.0")]
	public sealed class AddColumnsOperation : DataOperation
	{
		private readonly AddColumnsColumnProducer producer;
		private readonly DataOperation original;
		private readonly DataOperation added;

		/// <summary>
		/// Both inputs are wrapped as data operations once, at construction, so Inputs,
		/// OriginalData and AddedData always return the same instances.
		/// </summary>
		internal AddColumnsOperation(AddColumnsColumnProducer producer) : base(producer)
		{
			this.original = producer.OriginalData.Accept(new DataOperationCreator());
			this.added = producer.AddedData.Accept(new DataOperationCreator());
			this.producer = producer;
		}

		/// <inheritdoc />
		public override string DisplayName
		{
			get { return Resources.DataTableStructuralOverview_AddColumns; }
		}

		/// <inheritdoc />
		public override IReadOnlyList<DataOperation> Inputs
		{
			// Order is fixed: original first, then added, matching the OriginalData and AddedData
			// properties.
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
		/// Gets or sets the add column settings.
		/// </summary>
		/// <value>The column settings.</value>
		/// <exception cref="System.InvalidOperationException">If the settings cannot be set. See the message for details.</exception>
		[ApiVersion("7.10.0")]
		public AddColumnsSettings AddColumnsSettings
		{
			get
			{
				return this.producer.Settings;
			}

			set
			{
				// A null value is rejected before the permission check, so a null argument fails
				// with an argument error even on an embedded table.
				Robustness.ValidateArgumentNotNull("value", value);

				// Runs the same check as CanSetAddColumnsSettings, so a caller that tested it
				// first will not hit this exception.
				string message = SetAddColumnsSettingsNotAllowedReason();
				if (message != null)
				{
					throw new InvalidOperationException(message);
				}

				// The settings are applied and the producer path refreshed synchronously; no
				// prompts are raised because an empty request array is returned.
				EditAndRefreshSynchronously(this.producer, (p, loadSettings) =>
				{
					p.Settings = value;
					return new PromptRequest[0];
				}, true);
			}
		}

		/// <summary>
		/// Gets a value indicating if the <see cref="AddColumnsSettings"/> property can be set.
		/// </summary>
		/// <returns>True if <see cref="AddColumnsSettings"/> can be set; otherwise false.</returns>
		[ApiVersion("7.10.0")]
		public bool CanSetAddColumnsSettings()
		{
			return string.IsNullOrEmpty(SetAddColumnsSettingsNotAllowedReason());
		}

		/// <summary>
		/// Returns null when allowed; otherwise a message that doubles as the exception text. The
		/// embedded check comes first, so its message wins when both conditions hold.
		/// </summary>
		private string SetAddColumnsSettingsNotAllowedReason()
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
