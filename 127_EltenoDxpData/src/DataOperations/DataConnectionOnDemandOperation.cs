using System.Collections.Generic;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.OnDemand;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.DataOperations
{
	/// <summary>
	/// Represents data from a data connection that can be loaded on demand.
	/// </summary>
	[ApiVersion("7.10.0")]
	public sealed class DataConnectionOnDemandOperation : DataConnectionOperation
	{
		/// <summary>
		/// The in-database connector producer is passed as external, and the data-on-demand
		/// producer as not external.
		/// </summary>
		internal DataConnectionOnDemandOperation(ConnectorInDbDataOnDemandColumnProducer producer)
			: base(producer, true)
		{
		}

		internal DataConnectionOnDemandOperation(DataOnDemandColumnProducer producer)
			: base(producer, false)
		{
		}

		/// <summary>
		/// Gets or sets the data loading behavior.
		/// This is not applicable for this operation and cannot be set.
		/// </summary>
		public override DataLoadingBehavior DataLoadingBehavior
		{
			get { return DataLoadingBehavior.NotApplicable; }
			// Always throws, even when the value equals NotApplicable, which matches
			// CanSetDataLoadingBehavior always returning false.
			set { throw ExceptionHelper.InvalidOperation("Cannot set DataLoadingBehavior for DataOperation of type '{0}'.", this.GetType().Name); }
		}

		/// <summary>
		/// Gets a value indicating whether the <see cref="DataLoadingBehavior"/> can be set to <paramref name="behavior"/> or not.
		/// The data loading behavior cannot be set for this operation.
		/// </summary>
		/// <param name="behavior">The data loading behavior.</param>
		/// <returns>Always false.</returns>
		public override bool CanSetDataLoadingBehavior(DataLoadingBehavior behavior)
		{
			return false;
		}

		internal override IEnumerable<DataLoadingBehavior> GetSupportedDataLoadingBehaviors()
		{
			// No behaviors are supported, so the sequence is empty.
			yield break;
		}

		internal override void ReloadCore(DataLoadSettings loadSettings)
		{
			// Data-on-demand producers refresh through their own on-demand path; every other
			// producer, such as the in-database one, falls back to the base reload.
			DataOnDemandColumnProducer dataOnDemandProducer = this.Producer as DataOnDemandColumnProducer;
			if (dataOnDemandProducer != null)
			{
				DataOnDemandCommon.RefreshSynchronously(dataOnDemandProducer, loadSettings);
			}
			else
			{
				base.ReloadCore(loadSettings);
			}
		}

		internal override T Accept<T>(IDataOperationVisitor<T> visitor)
		{
			return visitor.Visit(this);
		}
	}
}
