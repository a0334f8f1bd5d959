using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Data.InformationModel;

namespace Elteno.Dxp.Data.Import {
	/// <summary>
	///  Used when calling a prompt dialog, and the callers wants to be able to call back to the data source 
	///  to read a preview. THIS SHOULD ONLY BE USED DURING A PROMPT
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface ICallbackEnabledPromptModel {
		/// <summary>
		/// Only for use while a prompt is showing, as the interface summary requires.
		/// </summary>
		void SetCallbacks(IPromptModelCallbacks callbacks);
	}

	/// <summary>
	/// Lets a prompt call back into its data source for a preview.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IPromptModelCallbacks {
		/// <summary>
		/// maxRowsToRead caps the preview size.
		/// </summary>
		DataRowReader ReadData(int maxRowsToRead);

		object Invoke(object arg);
	}
}
