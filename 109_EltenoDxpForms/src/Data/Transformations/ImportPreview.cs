using System;
using System.Reflection;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Forms.Data.Transformations
{
	/// <summary>
	/// Preview of the data being imported, as it is after one of its transformations (or before
	/// all of them).
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class ImportPreview : PreviewDialog
	{
		/// <summary>
		/// Creates the preview of the loading view after the transformation at the index; a
		/// negative index previews the data with all its transformations.
		/// </summary>
		public ImportPreview(IServiceProvider serviceProvider, LoadingView loadingView, int transformationIndex, IDataPropertyRegistry dataPropertyRegistry)
			: base(CreateCalculator(GetView(loadingView, transformationIndex), dataPropertyRegistry), serviceProvider)
		{
		}

		/// <summary>
		/// Shows the failure wrapped in the exception to the user; returns false (and shows
		/// nothing) when it wraps none, for the caller to rethrow.
		/// </summary>
		public static bool HandleException(TargetInvocationException exception, IWin32Window owner)
		{
			Exception inner = exception?.InnerException;
			if (inner == null)
			{
				return false;
			}

			ErrorDialog.ShowDialog(owner as Form, "Preview", inner.Message, inner);
			return true;
		}

		private static LoadingView GetView(LoadingView loadingView, int transformationIndex)
		{
			var transformations = loadingView.GetTransformations();
			return transformationIndex >= 0 && transformationIndex < transformations.Count ? transformations[transformationIndex] : loadingView;
		}

		private static PreviewCalculator CreateCalculator(LoadingView view, IDataPropertyRegistry dataPropertyRegistry)
		{
			return PreviewCalculator.Create(
				dataPropertyRegistry,
				(toDispose, maxRowsRequested, propertyRegistry, token) =>
				{
					CxxViewResult result = AsyncExecutor.ExecuteFromBackgroundThread(tree => view.GetAtLeastFirstNRowsView(tree, maxRowsRequested, LoadingViewRequestOptions.None));
					return Either<CxxViewResult, DataAdapterError>.CreateLeft(result);
				});
		}
	}
}
