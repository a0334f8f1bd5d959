using System;
using System.Web;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Web.Forms;
using Elteno.Dxp.Web.Menus;

namespace Elteno.Dxp.Web
{
    /// <summary>
    /// Interface used by web views to get access to Analysis-wide functionality and MVC controllers.
    /// </summary>
    internal interface IAnalysisWebView : IWebView
    {
        /// <summary>
        /// Gets the Add Data controller.
        /// </summary>
        AddDataController AddDataController { get; }

        /// <summary>
        /// Creates a new <see cref="DataCanvasWebViewImpl"/> and registers it in the Analysis Application.
        /// </summary>
        /// <param name="dataManager">Data Manager that the Data Canvas will display.</param>
        /// <param name="dataUserActions">DataUserActions to use within the Data Canvas.</param>
        /// <returns>A new <see cref="DataCanvasWebViewImpl"/>.</returns>
        DataCanvasWebViewImpl CreateDataCanvasImpl(DataManager dataManager, IDataUserActions dataUserActions);

        /// <summary>
        /// Creates a new <see cref="FxPanelWebViewImpl"/> and registers it in the Analysis Application.
        /// </summary>
        /// <param name="document">The Document that the Panel should show.</param>
        /// <returns>The new Panel.</returns>
        FxPanelWebViewImpl CreateFxPanelImpl(Document document);

        /// <summary>
        /// Creates a new <see cref="DataUserActionsWebView"/>.
        /// </summary>
        /// <param name="dataManager">Data Manager to that the Data User Actions should be bound to.</param>
        /// <param name="addDataEngine">The Add Data Engine to use.</param>
        /// <returns>The new Data User Actions.</returns>
        Forms.Data.DataUserActionsWebView CreateDataUserActionsImpl(DataManager dataManager, AddDataEngine addDataEngine);

        /// <summary>
        /// Enter and exit calls are expected to come in pairs around each modal interaction.
        /// </summary>
        void OnEnterModal();
        void OnExitModal();
        void OnNotificationAction(Notification notification, string actionName);
        /// <summary>
        /// Runs the operation asynchronously, so the caller must not rely on its effects being
        /// visible when this returns.
        /// </summary>
        void PerformAsynchronousUiOperation(Action operation);

        void SetAuthorMode(bool enabled);

        /// <summary>
        /// Tries to get a Menu Item handler for a specified Menu Item identifier.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <param name="handler">Set to a Menu Item Handler for the given identifier.</param>
        /// <returns>True if a handler was found.</returns>
        bool TryGetMenuItemHandler(MenuItemIdentifier identifier, out MenuItemHandler handler);

        /// <summary>
        /// savedWithNewName tells the handler whether the entry now points to a different library
        /// item than before the save.
        /// </summary>
        void PerformActionAfterSave(LibraryEntry entry, SaveAction action, bool savedWithNewName);
		/// <summary>
		/// The return value is the resulting state rather than whether the toggle succeeded.
		/// </summary>
		bool ToggleFullScreen();
    }
}
