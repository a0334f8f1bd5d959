using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.DataFunctions
{
	/// <summary>
	/// A data function output that adds rows.
	/// </summary>
	[Serializable]
	[PersistenceVersion(6, 0)]
	[ApiVersion("3.1.0")]
	public sealed class RowsOutput : DataFunctionOutput
	{
		/// <summary>
		/// Thin public wrapper; all state lives in the RowsOutputImpl passed in, which Impl casts
		/// back out of OutputMappingImpl.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal RowsOutput(RowsOutputImpl impl)
			: base(impl)
		{
			// The relay must be registered on every construction path, including deserialization,
			// or DataTableReference property events stop firing.
			InitRuntimeProperties();
		}

		/// <summary>
		/// Called by the serialization framework; the base restores the impl, and nothing of this
		/// class's own is read here.
		/// </summary>
		private RowsOutput(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Runtime-only wiring: event relays are not persisted, so they are rebuilt after
			// loading.
			InitRuntimeProperties();
		}

		#region Public properties

		/// <summary>
		/// The target table where rows are added.
		/// </summary>
		public DataTable DataTableReference { [ApiVersion("3.1.0")] get { return Impl.TableReference; } }

		/// <summary>
		/// The mapping of columns from the data source to the data table.
		/// </summary>
		public IDictionary<DataColumnSignature, DataColumnSignature> Map { [ApiVersion("3.1.0")] get { return Impl.Map; } }

		/// <summary>
		/// List of columns from the update statement that should not be added.
		/// </summary>
		public IList<DataColumnSignature> IgnoredColumns { [ApiVersion("3.1.0")] get { return Impl.IgnoredColumns; } }

		/// <summary>
		/// Specifies the update behavior. By default, rows are replaced when being updated,
		/// when this is <code>false</code> new rows are added each time the information is updated.
		/// </summary>
		public bool ReplaceRowsWhenUpdating { [ApiVersion("3.1.0")] get { return Impl.ReplaceRowsWhenUpdating; } }

		/// <summary>
		/// Gets the name of the source column where the resulting rows are added. If not
		/// present then this will not be <code>null</code> but an empty string.
		/// </summary>
		public string RowSourceColumn { [ApiVersion("3.1.0")] get { return Impl.RowSourceColumn; } }

		/// <summary>
		/// Gets the value of the source column where the rows of the result is added.
		/// </summary>
		public string NewRowSourceValue { [ApiVersion("3.1.0")] get { return Impl.NewRowSourceValue; } }

		/// <summary>
		/// Gets the value of the source column where the original rows of the data table are maintained.
		/// </summary>
		public string OriginalRowSourceValue { [ApiVersion("3.1.0")] get { return Impl.OriginalRowSourceValue; } }
		#endregion

		internal Elteno.Dxp.Data.NameMappers.ExternalProducerReference ProducerReference
		{
			get { return Impl.ProducerReference; }
		}

		internal override DataFunctionOutputType OutputType
		{
			get { return DataFunctionOutputType.Rows; }
		}

		/// <summary>
		/// The cast holds because both constructors pass only a RowsOutputImpl to the base.
		/// </summary>
		private RowsOutputImpl Impl { get { return (RowsOutputImpl)OutputMappingImpl; } }

		internal override string SummaryInformationForDisplay
		{
			get
			{
				DataTable table = DataTableReference;
				// A null table is shown as the localized "none" text rather than failing.
				string tableName = table == null ? Properties.Resources.None : table.Name;
				return Localization.Format(Properties.Resources.DataFunctionsRowsOutputAddRowsToTable, tableName);
			}
		}

		internal override T Accept<T>(IDataFunctionOutputVisitor<T> visitor)
		{
			return visitor.Visit(this);
		}

		/// <summary>
		/// No fields of its own to write; all persisted state is written by the impl.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}

		private void InitRuntimeProperties()
		{
			// Forwards the impl's TableReference change to subscribers of this wrapper's
			// DataTableReference name.
			CreateEventRelay(PropertyNames.DataTableReference, TableReferenceTrigger_);
		}

		private static Trigger TableReferenceTrigger_(DocumentNode node)
		{
			// The node is always a RowsOutput here because the relay is registered only from
			// InitRuntimeProperties on this class.
			return Trigger.CreatePropertyTrigger(((RowsOutput)node).Impl, RowsOutputImpl.PropertyNames.TableReference);
		}

		/// <summary>
		/// Defines names that can be used when subscribing the the property events.
		/// </summary>
		[ApiVersion("3.1.0")]
		public new abstract class PropertyNames : DataFunctionOutput.PropertyNames
		{
			/// <summary>
			/// Defines the name that can be used when subscribing to property events for the
			/// <see cref="DataTableReference"/> property.
			/// </summary>
			[ApiVersion("3.1.0")]
			public static readonly PropertyName DataTableReference = CreatePropertyName("DataTableReference");
		}

		private new abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{ }
	}
}
