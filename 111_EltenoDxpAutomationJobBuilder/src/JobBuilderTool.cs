/*
 * Adds a licensed menu tool that opens one non-modal job builder window owned by the main
 * application window. The first run creates the form, centres it over the main form and shows it.
 * Later runs restore the window if it is minimized and bring it to the front. When the form is
 * disposed, its handler unhooks itself and clears the field, so the next run builds a fresh form.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;

using Elteno.Dxp.Application;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Automation.Tasks;
using Elteno.Dxp.Forms;

namespace Elteno.Dxp.Automation.JobBuilder
{
    internal sealed class JobBuilderTool : Tool<AnalysisApplication>
    {
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Framework requires to push exceptions up.")]
        public JobBuilderTool()
            : base(JobBuilderLicense.Functions.JobBuilderFunction)
        {
        }

        internal override string MenuText => Properties.Resources.JobBuilderMenuText;

        private JobBuilderForm jobBuilderForm;

        protected override void ExecuteCore(AnalysisApplication context)
        {
            if (jobBuilderForm == null)
            {
                var mainForm = MainForm.Current;
                jobBuilderForm = CreateView(context);
                jobBuilderForm.StartPosition = FormStartPosition.Manual;
                // Manual StartPosition on the line above is what lets this Location take effect.
                // Example: a main form at X=100 with width 1000 and a job form of width 600 gives
                // X = 100 + (1000 - 600) / 2 = 300, using integer division.
                jobBuilderForm.Location = new System.Drawing.Point(mainForm.Location.X + (mainForm.Width - jobBuilderForm.Width) / 2, mainForm.Location.Y + (mainForm.Height - jobBuilderForm.Height) / 2);
                jobBuilderForm.Show(mainForm);
            }
            else
            {
                if (jobBuilderForm.WindowState == FormWindowState.Minimized)
                {
                    // A minimized window is made visible and returned to normal size before it is
                    // activated.
                    jobBuilderForm.Visible = true;
                    jobBuilderForm.WindowState = FormWindowState.Normal;
                }
                jobBuilderForm.Activate();
            }
        }

        private JobBuilderForm CreateView(AnalysisApplication application)
        {
            var view = new JobBuilderForm(application);
            view.Disposed += new EventHandler(JobBuilderForm_Disposed);
            return view;
        }

        private void JobBuilderForm_Disposed(object sender, EventArgs e)
        {
            jobBuilderForm.Disposed -= new EventHandler(JobBuilderForm_Disposed);
            // Clearing the field sends ExecuteCore back to its creation branch; without it the
            // next run would call Activate on a disposed form.
            jobBuilderForm = null;
        }
    }
}
