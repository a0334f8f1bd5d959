/*
 * Opens the information designer as a single modeless window and brings it back to the front on
 * later invocations. The handler keeps the open form in a field, and the form's closed event
 * clears that field, so the next invocation creates a fresh form. The action is enabled only while
 * the connectivity service reports that it is online. Information-model failures while creating or
 * activating the form are shown through the designer's own recoverable-error message.
 */
using Elteno.Dxp.Forms.Framework.Menu;
using System;
using Elteno.Dxp.Application;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Forms.Data.InformationDesigner;
using Elteno.Dxp.Forms.Data.InformationDesigner.Cache;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using DesignerForm = Elteno.Dxp.Forms.Data.InformationDesigner.DesignerForm;

namespace Elteno.Dxp.Forms.Data
{
    [DoNotUseOutsideAssembly]
    internal sealed class InformationDesignerUserActionHandler : UserActionHandlerBase
    {
        private readonly ConnectivityService connectivityService;
        private readonly IServiceProvider serviceProvider;
        /// <summary>
        /// Holds the open designer, or null when none is open. It is set on creation and reset by
        /// InfoFormFormClosed.
        /// </summary>
        private DesignerForm infoForm;

        public InformationDesignerUserActionHandler(IServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider;
            connectivityService = serviceProvider.GetService<ConnectivityService>();
        }

        protected override bool IsEnabledImpl
        {
            get { return connectivityService.IsOnline; }
        }

        protected override void HandleActionImpl(object sender, EventArgs e)
        {
            try
            {
                if (infoForm == null)
                {
                    var infoManager = serviceProvider.GetService<InternalInformationModelManager>();
                    // The controller and the information-model manager are both taken from the
                    // same service provider that was handed to this handler.
                    infoForm = new DesignerForm(new DesignerFormController(serviceProvider), infoManager);
                    infoForm.FormClosed += InfoFormFormClosed;

                    var mainForm = MainForm.Current;
                    infoForm.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
                    // Centers the designer over the main form. For example, a main form at (100,
                    // 50) sized 1000×800 and a designer sized 400×300 give (100+500−200,
                    // 50+400−150) = (400, 300).
                    infoForm.Location = new System.Drawing.Point(
                        mainForm.Left + (mainForm.Width / 2) - (infoForm.Width / 2),
                        mainForm.Top + (mainForm.Height / 2) - (infoForm.Height / 2));
                    // Showing it with the main form as owner keeps it a modeless owned window
                    // instead of a modal dialog.
                    infoForm.Show(mainForm);
                }
                else
                {
                    // A minimized designer is restored to normal size before activation; otherwise
                    // Activate alone would leave it minimized.
                    if (infoForm.WindowState == System.Windows.Forms.FormWindowState.Minimized)
                    {
                        infoForm.Visible = true;
                        infoForm.WindowState = System.Windows.Forms.FormWindowState.Normal;
                    }

                    infoForm.Activate();
                }
            }
            catch (InformationModelException ex)
            {
                DesignerForm.ShowRecoverableExceptionMessage(ex, (CachedItem)null, false, Resources.IsDesignerFormActivateFailure,
                                                             Resources.IsInformationDesignerName,
                                              Resources.IsInformationServicesName);
            }
        }

        private void InfoFormFormClosed(object sender, EventArgs e)
        {
            // Unsubscribing and clearing the field lets the closed form be released and makes the
            // next action build a new one.
            infoForm.FormClosed -= InfoFormFormClosed;
            infoForm = null;
        }
    }
}
