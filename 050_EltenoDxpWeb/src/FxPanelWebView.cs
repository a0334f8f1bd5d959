/*
 * Runs the Data Function flyout panel in the web client. It answers read and modify calls from the
 * panel's script, keeps one child view per open document, and pushes script updates when the
 * pinned functions change. The constructor gathers services, subscribes to pinned-function and
 * document events, and builds the first child view. Dispose removes those subscriptions and the
 * child view. Modify calls pin a function, unpin one or start an add-data flow, and write audit
 * entries along the way. Reads build the contents, details and icon bundles on a background
 * thread. The impl field is state shared by InitializeCore, OnDocumentChanged and DisposeImpl.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.ScriptTrust;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web
{
/// <summary>
/// Non-document web view backing the Data Function flyout panel.
/// </summary>
internal class FxPanelWebView : NonDocumentWebView
{
    private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(FxPanelWebView));
    private readonly IWebAnalysis webAnalysis;
    private readonly IAnalysisWebView implSpecificView;
    private readonly AddDataEngine addDataEngine;
    private readonly ToolRegistry toolRegistry;
    private readonly LicenseManager licenseManager;
    private readonly ILibraryFunctionDefinitions libraryFunctionDefinitions;
    private readonly FunctionDefinitionsCache cache;
    private readonly PinnedFunctionDefinitions pinnedFunctions;
    private readonly ServerLoggerManager serverLoggerManager;
    /// <summary>
    /// Child view for the current document, or null when no document is open; OnDocumentChanged
    /// replaces it and DisposeImpl clears it.
    /// </summary>
    private FxPanelWebViewImpl impl;

    /// <summary>
    /// Read once in the constructor, so a later change in the library's online state never reaches
    /// InitializeCore.
    /// </summary>
    private readonly bool isOnline;

    public FxPanelWebView(IWebAnalysis webAnalysis, IAnalysisWebView implSpecificView, AddDataEngine addDataEngine)
        : base(webAnalysis)
    {
        this.webAnalysis = webAnalysis;
        this.implSpecificView = implSpecificView;
        this.addDataEngine = addDataEngine;
        this.toolRegistry = this.RequireService<ToolRegistry>();
        this.licenseManager = this.RequireService<LicenseManager>();
        this.libraryFunctionDefinitions = this.RequireService<ILibraryFunctionDefinitions>();
        this.cache = this.RequireService<FunctionDefinitionsCache>();
        this.pinnedFunctions = this.RequireService<PinnedFunctionDefinitions>();
        // Removed again in Dispose; each change queues a script refresh.
        pinnedFunctions.Changed += PinnedFunctionsChanged;
        this.serverLoggerManager = this.RequireService<ServerLoggerManager>();

        this.isOnline = webAnalysis.RequireService<InternalLibraryManager>().IsOnline();
        this.Application.DocumentChanged += AnalysisApplicationDocumentChanged;
        this.Application.DocumentClosing += AnalysisApplicationDocumentClosing;

        // Called directly so that a child view exists, or null has been reported, before any
        // DocumentChanged event fires.
        OnDocumentChanged();
    }

    private AnalysisApplication Application
    {
        get { return webAnalysis.AnalysisApplication; }
    }

    /// <summary>
    /// Checks if the user has a trial or product license that allows using Data Function remote flyout panel
    /// </summary>
    /// <returns>True if the user can see the flyout panel</returns>
    public bool IsFxPanelAvailable()
    {
        return licenseManager.IsEnabled(LicensedFeatures.FxFlyout);
    }

    #region NonDocumentWebView members

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Both document handlers are removed before DisposeImpl, so no document event can
            // create a new child view after it is torn down.
            this.Application.DocumentClosing -= AnalysisApplicationDocumentClosing;
            this.Application.DocumentChanged -= AnalysisApplicationDocumentChanged;
            pinnedFunctions.Changed -= PinnedFunctionsChanged;
            DisposeImpl();
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Emits initialize with this view's id and a JSON bundle of two flags, then documentChanged
    /// with the child's id or null. A freshly loaded panel therefore matches the current document.
    /// With no document open, the script ends in documentChanged(null).
    /// </summary>
    protected override void InitializeCore(System.Text.StringBuilder scriptBuilder)
    {
        var jsonBundle = new JsonBundle()
            .Add("isOnline", isOnline)
            .Add("allowDragAndDropDFD", FeatureToggles.AllowDragAndDropDfd);
        scriptBuilder.AppendFormat("Elteno.Application.FxFlyout.initialize('{0}', {1});", Id, JsonSerializer.Serialize(jsonBundle));
        if (impl != null)
            scriptBuilder.AppendFormat("Elteno.Application.FxFlyout.documentChanged('{0}');", impl.Id);
        else
            scriptBuilder.AppendFormat("Elteno.Application.FxFlyout.documentChanged(null);");
    }

    /// <summary>
    /// Dispatches on the exact, case-sensitive method name, and an unknown name does nothing. For
    /// pin and unpin, a missing or unreadable id skips the call silently.
    /// </summary>
    protected override void InvokeModifyCore(string method, string args)
    {
        if ("PinFunction".Equals(method, StringComparison.Ordinal))
        {
            var json = JsonBundle.Deserialize(args);
            Guid entryId;
            if (json.TryGetGuid("id", out entryId))
            {
                string actionLogOrigin;
                // A missing origin becomes the empty string, so the audit entry always has a value
                // in that slot.
                if (!json.TryGet("actionLogOrigin", out actionLogOrigin))
                    actionLogOrigin = string.Empty;
                PinFunction(entryId, actionLogOrigin);
            }
        }
        else if ("UnpinFunction".Equals(method, StringComparison.Ordinal))
        {
            var json = JsonBundle.Deserialize(args);
            Guid entryId;
            if (json.TryGetGuid("id", out entryId))
            {
                string actionLogOrigin;
                if (!json.TryGet("actionLogOrigin", out actionLogOrigin))
                    actionLogOrigin = string.Empty;
                UnpinFunction(entryId, actionLogOrigin);
            }
        }
        else if ("CreateDataFunction".Equals(method, StringComparison.Ordinal))
        {
            var json = JsonBundle.Deserialize(args);
            if (!json.TryGetGuid("libraryId", out var libraryId))
                return;

            // Only a pinned function can be started, and its stored definition is the one handed
            // to the flow.
            if (!pinnedFunctions.TryGet(libraryId, out PinnedFunctionDefinition definition))
                return;

            // The library entry is optional here: if it fails to load, the flow still starts with
            // a null entry.
            if (!libraryFunctionDefinitions.TryLoadEntry(libraryId, null, out var entry, out var _))
                entry = null;

            if (!json.TryGet("actionLogOrigin", out string actionLogOrigin))
                actionLogOrigin = string.Empty;
            // Carries the logger, origin, session id and analysis id so that the flow can write
            // its own action log entries.
            var context = new DataFunctionActionLogContext(serverLoggerManager, actionLogOrigin, webAnalysis.SessionId, webAnalysis.Id);

            addDataEngine.StartFlow(new DataFunctionAddDataFlow(definition.FunctionDefinition, entry, context));
        }
        else if ("CopyPreference".Equals(method, StringComparison.Ordinal))
        {
            // Copies the pinned-functions preference as JSON text to the clipboard, then shows a
            // confirmation notification.
            string json = pinnedFunctions.GetPreferenceJson();
            this.RequireService<IClipboard>().SetText(json);
            this.RequireService<NotificationService>().AddInformationNotification(WebControlResources.ClipboardConfirmation,
                WebControlResources.PinnedFunctionsClipboardConfirmation);
        }
        else if ("ResetPreference".Equals(method, StringComparison.Ordinal))
            pinnedFunctions.ResetPreference(libraryFunctionDefinitions, this.RequireService<ScriptTrustService>(), ApplicationThread.GetImpl());
    }

    /// <summary>
    /// If the library entry cannot be loaded, nothing is pinned and no audit entry is written.
    /// Otherwise the cached definition is reused only when its modified date equals the entry's; if
    /// not, it is loaded again from the library. Example: cache date D1 and entry date D2 lead to a
    /// reload.
    /// </summary>
    private void PinFunction(Guid libraryEntryId, string actionLogOrigin)
    {
        string[] auditParams;
        DataFunctionDefinition fd = default;
        if (libraryFunctionDefinitions.TryLoadEntry(libraryEntryId, null, out LibraryEntry entry, out Exception _))
        {
            if (cache.TryGet(entry.Id, out PinnedFunctionDefinition existing) && existing.ModifiedDate == entry.ModifiedDate)
                fd = existing.FunctionDefinition;
            else if (!libraryFunctionDefinitions.TryLoadFunctionDefinition(entry, out fd, out Exception _))
            {
                // With no definition loaded, the display name and service type are empty, but the
                // six-slot layout still matches the success entry.
                auditParams = [string.Empty, string.Empty, webAnalysis.SessionId, webAnalysis.Id, null, actionLogOrigin];
                serverLoggerManager.AuditLog(ServerLoggerManager.AuditCategory.DataFunction, "pin_definition", false,
                    libraryEntryId.ToString(), null, auditParams);
                return;
            }

            // The path and modified date stored with the pin later become libraryPath and
            // lastModified in GetFunctionDefinitionDetails.
            pinnedFunctions.PinAndSavePreference(fd, entry.Path, entry.ModifiedDate);
            auditParams = [fd.DisplayName, fd.ServiceType.DisplayName, webAnalysis.SessionId, webAnalysis.Id, null, actionLogOrigin];
            serverLoggerManager.AuditLog(ServerLoggerManager.AuditCategory.DataFunction, "pin_definition", true, libraryEntryId.ToString(), entry.Path ?? string.Empty, auditParams);
        }
    }

    private void UnpinFunction(Guid libraryEntryId, string actionLogOrigin)
    {
        // Returns false when the id is not pinned, which leads to a debug log line and a failed
        // audit entry.
        if (!pinnedFunctions.UnpinAndSavePreference(libraryEntryId, out var definition))
        {
            Logger.DebugFormat("Could not unpin function '{0}' since it is not pinned", libraryEntryId);

            string[] auditParams = [string.Empty, string.Empty, webAnalysis.SessionId, webAnalysis.Id, null, actionLogOrigin];
            serverLoggerManager.AuditLog(ServerLoggerManager.AuditCategory.DataFunction, "unpin_definition", false,
                libraryEntryId.ToString(), null, auditParams);

            return;
        }

        // The success entry takes its names and library path from the definition that was just
        // removed.
        var auditParams2 = new[] { definition.DisplayName, definition.FunctionDefinition.ServiceType.DisplayName, webAnalysis.SessionId, webAnalysis.Id, null, actionLogOrigin };
        serverLoggerManager.AuditLog(ServerLoggerManager.AuditCategory.DataFunction, "unpin_definition", true, libraryEntryId.ToString(), definition.LibraryPath, auditParams2);
    }

    /// <summary>
    /// Each branch falls through to the base class when the method name does not match or the id
    /// cannot be read. GetContents uses the static FxPanelWebViewImpl helper and passes null as its
    /// first argument.
    /// </summary>
    protected override IReadResult InvokeReadOnBackgroundThreadCore(string method, string args)
    {
        if ("GetContents".Equals(method, StringComparison.Ordinal))
            return FxPanelWebViewImpl.GetContentsBundle(null, implSpecificView, toolRegistry, licenseManager, pinnedFunctions).AsReadResult();

        if ("GetFunctionDefinitionDetails".Equals(method, StringComparison.Ordinal))
        {
            var json = JsonBundle.Deserialize(args);
            if (json.TryGetGuid("id", out Guid libraryEntryId))
                return GetFunctionDefinitionDetails(libraryEntryId).AsReadResult();
        }

        if ("GetIcon".Equals(method, StringComparison.Ordinal))
        {
            var json = JsonBundle.Deserialize(args);
            if (json.TryGetGuid("id", out Guid libraryEntryId))
            {
                var result = GetDataFunctionIcon(libraryEntryId, pinnedFunctions, libraryFunctionDefinitions);
                // A null icon bundle gives a null result here, not the base class's handling.
                return result?.AsReadResult();
            }
        }

        return base.InvokeReadOnBackgroundThreadCore(method, args);
    }

    /// <summary>
    /// Takes the first name from the entry's "DataFunctionCategory" property. It returns null when
    /// that property is missing, the list is empty or its first item is null.
    /// </summary>
    private static DataFunctionCategory GetCategoryFromLibraryEntry(LibraryEntry entry)
    {
        if (!entry.Properties.TryGetProperty("DataFunctionCategory", out List<string> list))
            return null;

        var name = list.FirstOrDefault();
        if (name is null)
            return null;

        return DataFunctionCategory.FromName(name);
    }

    /// <summary>
    /// Prefers the category of a pinned definition; otherwise it loads the library entry and reads
    /// its category, falling back to Default. It returns null when a needed entry or definition
    /// cannot be loaded.
    /// </summary>
    internal static JsonBundle GetDataFunctionIcon(Guid libraryEntryId, PinnedFunctionDefinitions pinnedFunctions, ILibraryFunctionDefinitions library)
    {
        DataFunctionDefinition df = null;
        DataFunctionCategory category = null;

        if (pinnedFunctions.TryGet(libraryEntryId, out var pinned))
        {
            df = pinned.FunctionDefinition;
            category = df?.Category;
        }

        LibraryEntry entry = null;
        if (category == null)
        {
            if (!library.TryLoadEntry(libraryEntryId, null, out entry, out var _))
                return null;

            category = GetCategoryFromLibraryEntry(entry) ?? DataFunctionCategory.Default;
        }

        // Example: a pinned definition whose category has a relative icon path returns
        // {"iconPath": ...} without touching the library.
        if (category.IconPathRelative != null)
            return new JsonBundle
            {
                ["iconPath"] = category.IconPathRelative
            };

        // df is null only when category was null, so entry was already loaded in the branch above.
        // A null entry has already returned.
        if (df == null)
        {
            if (!library.TryLoadFunctionDefinition(entry, out df, out var _))
                return null;
        }

        // Used only when the category has no relative path, so the function's own icon bytes are
        // sent as base64.
        return new JsonBundle
        {
            ["iconData"] = Convert.ToBase64String(df.CustomIcon)
        };
    }

    /// <summary>
    /// Built only from the pinned definition, so an id that is not pinned returns null. Parameter
    /// display names fall back to the raw name when no display name is set.
    /// </summary>
    private JsonBundle GetFunctionDefinitionDetails(Guid libraryEntryId)
    {
        JsonBundle GetInputParameterBundle(InputParameter parameter)
        {
            return new JsonBundle
            {
                ["displayName"] = parameter.DisplayName ?? parameter.Name,
                ["description"] = parameter.Description,
                ["optional"] = parameter.IsOptional
            };
        }
        JsonBundle GetOutputParameterBundle(OutputParameter parameter)
        {
            return new JsonBundle
            {
                ["displayName"] = parameter.DisplayName ?? parameter.Name,
                ["description"] = parameter.Description
            };
        }

        if (!pinnedFunctions.TryGet(libraryEntryId, out var definition))
            return null;

        var df = definition.FunctionDefinition;
        var bundle = new JsonBundle
        {
            ["libraryPath"] = definition.LibraryPath,
            ["description"] = df.Description,
            ["inputParameters"] = df.InputParameters.Select(GetInputParameterBundle).ToList(),
            ["outputParameters"] = df.OutputParameters.Select(GetOutputParameterBundle).ToList(),
            ["lastModified"] = LibraryContentWebView.FormatLastModifiedDate(definition.ModifiedDate)
        };
        return bundle;
    }

    #endregion

    private void PinnedFunctionsChanged()
    {
        // The refresh is queued asynchronously on the application thread rather than run on the
        // thread that raised the event.
        ApplicationThread.InvokeAsynchronously(
            new ApplicationInvocation(() => Update("Elteno.Application.FxFlyout.update();")));
    }

    private void OnDocumentChanged()
    {
        // The old child is always disposed first, so at most one child view exists at a time.
        DisposeImpl();
        if (webAnalysis.AnalysisApplication.Document != null)
        {
            // The new child is registered through AddChild before its id is sent, so the script
            // can address it at once.
            impl = AddChild(implSpecificView.CreateFxPanelImpl(webAnalysis.AnalysisApplication.Document));
            Update("Elteno.Application.FxFlyout.documentChanged('{0}');", impl.Id);
        }
        else
            Update("Elteno.Application.FxFlyout.documentChanged(null);");
    }

    private void DisposeImpl()
    {
        if (impl != null)
        {
            // The child is removed, then disposed, then set to null, so a second call finds
            // nothing and does no harm.
            RemoveChild(impl);
            impl.Dispose();
            impl = null;
        }
    }

    private void AnalysisApplicationDocumentChanged(object sender, DocumentChangedEventArgs e) => OnDocumentChanged();

    /// <summary>
    /// Does not dispose at once; DisposeImpl is registered as a close action on the closing
    /// document.
    /// </summary>
    private void AnalysisApplicationDocumentClosing(object sender, ClosingEventArgs<Document> e) => e.AddCloseAction(DisposeImpl);
}
}
