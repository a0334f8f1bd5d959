namespace Elteno.Dxp.Data.AsyncImport
{
	using System.Collections.Generic;
	using Elteno.Dxp.Framework.ApplicationModel;


	/// <summary>
	/// Runs nested loading steps, each with its own child progress, and returns results that later
	/// steps can depend on.
	/// </summary>
	internal abstract class ProgressHandler
	{
		/// <summary>
		/// Registers an operation with its own visible progress; the progresses of the given
		/// dependencies are collected for the result.
		/// </summary>
		internal abstract AsyncTree.AsyncResult<T> ExecuteDeferredAsyncSubOperation<T>(string title, System.Func<ProgressHandler, T> operation, params AsyncTree.AsyncResult[] dependencies);

		/// <summary>
		/// Execute an async sub operation. An additional progress shows the progress of this sub operation.
		/// </summary>
		/// <param name="title"> Progress title.</param>
		/// <param name="operation">
		/// The operation to execute. Should not be council operation.
		/// </param>
		/// <typeparam name="T">Result type of the operation.</typeparam>
		/// <returns>The result of the operation.</returns>
		internal abstract AsyncTree.AsyncResult<T> ExecuteAsyncSubOperation<T>(string title, System.Func<ProgressHandler, T> operation)
			where T : class;


		/// <summary>
		/// The child progress wraps an existing progress instead of creating a new title.
		/// </summary>
		internal abstract AsyncTree.AsyncResult<T> ExecuteAsyncSubOperationWithWrappedProgress<T>(MonitorableProgress progressToWrap,
			List<MonitorableProgress> progressesForDependencies, System.Func<ProgressHandler, T> operation)
			where T : class;

		/// <summary>
		/// Execute an async sub operation but show no progress for the sub operation.
		/// </summary>
		/// <param name="operation">The operation to execute. Should not be council operation.</param>
		/// <typeparam name="T">Result type of the operation.</typeparam>
		/// <returns>The result of the operation.</returns>
		internal abstract AsyncTree.AsyncResult<T> ExecuteInvisibleAsyncSubOperation<T>(System.Func<ProgressHandler, T> operation)
			where T : class;

		/// <summary>
		/// Runs with a progress the caller already created, instead of making one from a title.
		/// </summary>
		internal abstract AsyncTree.AsyncResult<T> ExecuteDeferredAsyncSubOperation<T>(
			Progress subProgress, System.Func<ProgressHandler, T> operation,
			List<MonitorableProgress> progressesForDependencies, params AsyncTree.AsyncResult[] dependencies);
	}
}
