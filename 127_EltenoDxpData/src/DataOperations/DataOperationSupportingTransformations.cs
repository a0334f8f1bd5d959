using System.Collections.Generic;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.DataOperations
{
	/// <summary>
	/// Represents a <see cref="DataOperation"/> supporting transformations, which is any <see cref="DataSourceOperation"/>,
	/// <see cref="DataTransformationsOperation"/> or <see cref="DataTableDataSourceOperation"/>.
	/// </summary>
	[ApiVersion("7.10.0")]
	public sealed class DataOperationSupportingTransformations
	{
		/// <summary>
		/// Any implementation here is also a DataOperation, and the DataOperation property relies
		/// on that cast.
		/// </summary>
		private readonly IHasTransformations operation;

		internal DataOperationSupportingTransformations(IHasTransformations operation)
		{
			this.operation = operation;
		}

		/// <summary>
		/// The <see cref="DataOperation"/> corresponding this.
		/// </summary>
		[ApiVersion("7.10.0")]
		public DataOperation DataOperation => (DataOperation) operation;
		
		/// <summary>
		/// Gets whether the transformations can be changed.
		/// </summary>
		[ApiVersion("7.10.0")]
		public bool CanReplaceTransformations()
		{
			return operation.CanReplaceTransformations();
		}

		/// <summary>
		/// Returns a copy of the transformations.
		/// </summary>
		[ApiVersion("7.10.0")]
		public IList<DataTransformation> GetTransformations()
		{
			return operation.GetTransformations();
		}

		/// <summary>
		/// Replaces the current transformations.
		/// </summary>
		[ApiVersion("7.10.0")]
		public void ReplaceTransformations(IEnumerable<DataTransformation> transformations)
		{
			operation.ReplaceTransformations(transformations);
		}
	}
}
