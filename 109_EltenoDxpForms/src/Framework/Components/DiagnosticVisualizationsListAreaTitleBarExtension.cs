/*
 * Adds a help button to the title bar of a diagnostic visualizations list area. The constructor
 * reads the predictive modeling license once and keeps the result. CreateButtons yields at most
 * one button, and only when the model reports that it has a help button. Clicking that button asks
 * the main form to show help for the model's help context id.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using Elteno.Dxp.Application.Predictives;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Web.Forms.Framework;
using Elteno.Dxp.Web.Forms.Visuals.Plots;

using EventArgs = System.EventArgs;
using Resources = Elteno.Dxp.Forms.Properties.Resources;

namespace Elteno.Dxp.Forms.Framework.Components;

/// <summary>
/// Title bar extension for the modeling values list area.
/// </summary>
[DoNotUseOutsideAssembly]
internal sealed class DiagnosticVisualizationsListAreaTitleBarExtension : TitleBarExtension
{
    private readonly bool isLicensedPredictiveModeling;
    private readonly DiagnosticVisualizationsListArea model;

    /// <summary>
    /// Initializes a new instance of the <see cref="DiagnosticVisualizationsListAreaTitleBarExtension" /> class.
    /// </summary>
    public DiagnosticVisualizationsListAreaTitleBarExtension(DiagnosticVisualizationsListArea textArea)
    {
        this.model = textArea;

        var licenseManager = textArea.Context.GetService<LicenseManager>();
        // The license check runs once here; every later CreateButtons call reuses this cached
        // value.
        this.isLicensedPredictiveModeling = licenseManager.IsEnabled(LicensedFeatures.PredictiveModeling);
    }

    /// <summary>
    /// Creates the buttons.
    /// </summary>
    public override IEnumerable<TitleBarButton> CreateButtons()
    {
        // When there is no help button, the iterator yields nothing and the title bar gets an
        // empty sequence.
        if (this.model.HasHelpButton)
        {
            var helpTB = new TitleBarButton("Images/TextArea/predictives_help_button.png");
            helpTB.Tooltip = Resources.DiagnosticVisualizationsListAreaView_TitleBarExtension_Tooltip_Help;
            helpTB.Click += this.HelpTB_Click;
            // Without the license the button is still created and shown, but it cannot be clicked.
            helpTB.Enabled = this.isLicensedPredictiveModeling;
            yield return helpTB;
        }
    }

    private void HelpTB_Click(object sender, EventArgs e)
    {
        MainForm.Current.ShowHelp(this.model.HelpContextId);
    }
}
