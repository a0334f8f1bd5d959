/*
 * Contract for the view side of the add-data flow. The flow hands the view a prompt request plus
 * success, back, failure and pre-show callbacks, so navigation continues from whichever callback
 * the view invokes. HasCurrentView and CancelCurrentView manage the open view. Start and end
 * notifications bracket both the whole flow and the data addition itself, and OnAddDataEnded is
 * exposed as a handler that receives a result paired with a flag.
 */
using System;

using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.AddData
{
	internal interface IAddDataViewHandler
	{
		void ShowView(PromptRequest promptRequest, AddDataStep previousStep, Action success, Action back, Action<Exception> failure, Action beforeShowView);
		void CancelCurrentView();
		bool HasCurrentView { get; }
		void EnterModalState();
		void ExitModalState(bool showDataPanel);
		void OnAddDataFlowStarted();
		void OnAddDataFlowEnded(bool resetContentBrowser);
		void OnAddDataStarted(AddDataInfo addDataInfo);
		EventHandler<EventArgs<Tuple<AddDataEngine.AddDataResult, bool>>> OnAddDataEnded { get; }
		void SetEnabled(bool enabled);
	}
}
