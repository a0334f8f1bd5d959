using System.Collections.Generic;

using Elteno.Dxp.Data.DataFunctions.Executors;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.DataFunctions.Executors
{
	/// <summary>
	/// Throws a DataFunctionNotTrustedException when RunFunction is called.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class NotTrustedFunctionClientWrapper : IFunctionClientWrapper
	{
		#region " Fields & Constructors "
		
		private readonly DataFunctionDefinition dataFunctionDefinition;

		/// <summary>
		/// Initializes a new instance of the <see cref="NotTrustedFunctionClientWrapper"/> class.
		/// </summary>
		/// <param name="dataFunctionDefinition">The data function definition.</param>
		public NotTrustedFunctionClientWrapper(DataFunctionDefinition dataFunctionDefinition)
		{
			this.dataFunctionDefinition = dataFunctionDefinition;
		}

		#endregion // Fields

		#region " Methods "

		/// <inheritdoc/>
		public IEnumerable<PromptRequest> RunFunction(DataFunctionInvocation invocation)
		{
			// Every call fails: RunFunction is not an iterator, so the exception is thrown on
			// call, not on enumeration.
			throw DataFunctionExecutionError.CreateDataFunctionNotTrustedException(invocation);
		}

		/// <inheritdoc/>
		public IEnumerable<PromptRequest> PromptForCredentials()
		{
			// No credentials are needed, because the function never runs.
			yield break;
		}

		#endregion // Methods
	}
}
