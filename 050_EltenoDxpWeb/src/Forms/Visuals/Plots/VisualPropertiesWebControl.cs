using System;
using System.Drawing;
using System.Text;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms.Framework;
using Elteno.Dxp.Web.Utilities;
using ColorTranslator = Elteno.Dxp.Web.Utilities.ColorTranslator;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots;

/// <summary>
/// Server side of a chart's properties popout: it owns at most one properties control, hosted in a
/// dialog child, and pushes the settings to the browser as scripts.
/// </summary>
internal abstract class VisualPropertiesWebControl<T> : WebControlBase where T : VisualContent
{
    /// <summary>
    /// Initializes a new instance of the <see cref="T:VisualPropertiesWebControl`1" /> class.
    /// </summary>
    /// <param name="content">The content.</param>
    /// <param name="plotWebViewId">The visual webview id.</param>
    /// <param name="skipSetUpForPopout">Setups the for popout.</param>
    protected VisualPropertiesWebControl(T content, Guid plotWebViewId, bool skipSetUpForPopout = false)
    {
        this.content = content;
        WebViewId = plotWebViewId;
        this.skipSetUpForPopout = skipSetUpForPopout;
        // A new identifier is made per instance, so each chart's button has its own id.
        PropertiesButtonId = Identifier.NewIdentifier();
    }

    internal string PropertiesButtonId { get; private set; }
    internal T Content => content;
    protected override bool IsScriptNode => true;

    protected bool IsClientVisible()
    {
        return clientVisible;
    }

    protected abstract VisualPropertiesBase? InitializePropertiesCore(bool openingPopout, bool contextSensitive);

    internal Guid WebViewId { get; }

    /// <summary>
    /// Adds a control.
    /// </summary>
    /// <param name="control">The control.</param>
    /// <remarks>This method adds the control to an internal dialog form control (if it has not already been added), 
    /// whild the control itself is added to the dialog. Because of that, the created control can tell whether it has
    /// been visible in the UI or not by checking the <tt>Visible</tt> property.</remarks>
    public void AddControl(WebControlBase control)
    {
        // The dialog child is created lazily on the first add and then reused for every later
        // properties control.
        if (dialogWebControl == null)
        {
            dialogWebControl = AddControl<DialogWebControl>(new DialogWebControl(), DockStyle.None);
        }

        dialogWebControl.AddControl(control, DockStyle.None);
    }

    public void RemoveControl(WebControlBase control)
    {
        // Only valid after AddControl has run at least once; before that the dialog is null.
        dialogWebControl!.RemoveControl(control);
    }

    internal void ShowPropertiesPopout()
    {
        // Clears and rebuilds the properties before the settings are built, so the bundle reflects
        // the chart's current state.
        PrepareForShowingPropertiesPopout(false);
        var initScripts = CreateSettings(true);
        EnqueueShowPropertiesPopout(initScripts.ToJson());
    }

    /// <summary>
    /// Shows the properties popout in context sensitive mode.
    /// Properties related to one or several features will be shown. What properties to show 
    /// is determined in the actual properties implementing class.
    /// </summary>
    internal void ShowPropertiesPopoutContextSensitive()
    {
        PrepareForShowingPropertiesPopout(true);
        var initScripts = CreateSettings(true, true);
        EnqueueShowPropertiesPopout(initScripts.ToJson());
    }

    internal override void AttachChildren()
    {
        // When set, no children are attached, so the dialog and properties control are never
        // placed in the tree.
        if (skipSetUpForPopout)
        {
            return;
        }

        base.AttachChildren();
    }

    protected void InitializeProperties(bool openingPopout, bool contextSensitive)
    {
        // The new control is created before the old one is removed, so the old one is cleared even
        // when the core returns null.
        var newProperties = InitializePropertiesCore(openingPopout, contextSensitive);
        ClearProperties();

        if (newProperties != null)
        {
            properties = newProperties;
            AddControl(newProperties);
            // The subscription is removed again in ClearProperties; without that step a cleared
            // control would keep sending updates.
            newProperties.Update += HandleUpdates;
        }
    }

    protected void ClearProperties()
    {
        if (properties == null)
        {
            return;
        }

        // Unsubscribe, detach and dispose, in that order, so a disposed control never raises
        // Update into this popout.
        properties.Update -= HandleUpdates;
        RemoveControl(properties);
        properties.Dispose();
        properties = null;
    }

    protected void HandleUpdates()
    {
        // Updates are dropped while the popout is closed, so property changes cost nothing when
        // nobody is looking.
        if (!clientVisible)
        {
            return;
        }

        if (!IsProfessional && properties == null)
        {
            //If properties do not exist but should be visible client side, create them    
            InitializeProperties(false, false);
        }

        void ClientSideUpdate(StringBuilder sb)
        {
            sb.AppendFormat("Elteno.Visuals.PropertiesPopout.update('{0}',{1});",
                Id,
                JsonSerializer.Serialize(CreateSettings()));
        }

        // The script key includes Id, so several updates queued before the next flush collapse
        // into one per popout.
        EnqueueScript("PropertiesPopout_update" + Id, ClientSideUpdate);
    }

    protected override bool ApplyActionCore(string callbackIdentifier, string arguments)
    {
        // The client reports the popout closed; the control is then disposed until the next show.
        if ("ClosePopout".Equals(callbackIdentifier, StringComparison.Ordinal))
        {
            clientVisible = false;
            ClearProperties();
            return true;
        }

        return base.ApplyActionCore(callbackIdentifier, arguments);
    }

    private void EnqueueShowPropertiesPopout(string settings)
    {
        void ShowAction(StringBuilder sb)
        {
            sb.AppendFormat("Elteno.Visuals.PropertiesPopout.show('{0}',{1} );", Id, settings);
        }

        // The same fixed key is used for every instance, so at most one show script is queued
        // under it.
        EnqueueScript("ShowPopout", ShowAction);
    }

    private void PrepareForShowingPropertiesPopout(bool contextSensitive)
    {
        ClearProperties();
        clientVisible = true;
        // In professional mode no properties control is built here and the bundle carries only the
        // node and view ids.
        if (!IsProfessional && properties == null) //else everything is prepared for us, skip it!
        {
            InitializeProperties(true, contextSensitive);
        }
    }

    private JsonBundle CreateSettings(bool openingPopout = false, bool createContextSensitiveSettings = false)
    {
        var bundle = new JsonBundle();
        bundle["DocumentNodeId"] = Content.DocumentNodeId;
        bundle["viewId"] = WebViewId;

        if (IsProfessional)
        {
            return bundle;
        }

        // The popout opens by default at the parent's top right corner: top comes from Top and
        // left from Right.
        var parentBoundaries = Parent.AbsoluteBounds;
        var defaultPosition = new JsonBundle();
        defaultPosition["top"] = parentBoundaries.Top;
        defaultPosition["left"] = parentBoundaries.Right;
        bundle["DefaultPosition"] = defaultPosition;
        bundle["ButtonId"] = PropertiesButtonId;

        if (properties != null)
        {
            // Properties settings are written before CreateSettingsCore, so a subclass writing the
            // same key overwrites them.
            properties.CreateSettings(bundle);
        }

        CreateSettingsCore(bundle, openingPopout, createContextSensitiveSettings);

        return bundle;
    }

    protected virtual void CreateSettingsCore(JsonBundle bundle, bool openingPopout, bool createContextSensitiveSettings)
    {
    }

    #region Dialog web control

    /// <summary>
    /// Child whose box uses the dialog containment model, so controls added to it appear in a
    /// dialog instead of the chart layout.
    /// </summary>
    private class DialogWebControl : WebControlBase
    {
        protected override Box CreateBoxCore(Box parentBox)
        {
            return new Box(ContainmentModel.Dialog, parentBox.StyleSheet);
        }
    }

    #endregion

    #region Fields

    private readonly bool skipSetUpForPopout;
    private bool clientVisible;

    private DialogWebControl? dialogWebControl;

    private readonly T content;

    private VisualPropertiesBase? properties;

    #endregion
}
