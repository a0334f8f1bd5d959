/*
 * Menu action that opens the transformations dialog for adding transformations on top of an
 * existing table. On OK it loads the full transformed view and adds those transformations to the
 * chosen table. The work runs under a progress display. Cancellation is ignored without a message,
 * and import failures, or failures wrapped in TargetInvocationException, are shown in an error
 * dialog. Loading views made by the model are always disposed on the way out, including early
 * returns.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Forms.Properties;
using static Elteno.Dxp.Application.UserActions;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Forms.Menu;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.Transformations
{
  [DoNotUseOutsideAssembly]
  internal sealed class InsertTransformationsUserAction : ExternalTablesDisabledUserHandler
  {
    public InsertTransformationsUserAction(IServiceProvider serviceProvider) : base(serviceProvider)
    {
    }

    protected override void Invoke(AnalysisApplication mainApp)
    {
      // A snapshot-safe import context over the document feeds the model that both the dialog and
      // the progress operation use.
      EditTransformationsModel model = EditTransformationsModel.CreateForInsertOnTopOfTable(new SnapshotSafeImportContext((DocumentNode) mainApp.Document));
      try
      {
        PromptService promptService = mainApp.GetService<PromptService>();
        // Runs the dialog and the work with a null async prompt handler for the life of this
        // scope.
        using (promptService.WithAsyncPromptServiceHandler((Action) null))
        {
          using (EditTransformationsDialog transformationsDialog = new EditTransformationsDialog(model))
          {
            try
            {
              if (transformationsDialog.ShowDialog((IWin32Window) MainForm.Current) != DialogResult.OK)
                return;
              DataTable table = model.InsertionTable;
              // Nothing is inserted when no target table was picked or when the edited view holds
              // no transformations.
              if (table == null || !model.LoadingView.IsTransformation)
                return;
              mainApp.GetService<ProgressService>().ExecuteWithProgress(Resources.ProgressTitle_InsertTransformations, Resources.ProgressDescription_InsertingTransformations, (ProgressOperation) (() =>
              {
                ProgressService.CurrentProgress.ForceTextLayout();
                // The full view must be built before the producer-ready result below can read
                // FullView from it.
                AsyncExecutor.Execute<Elteno.Dxp.Data.Persistence.CxxViewResult>(promptService, new Func<AsyncTree, AsyncTree.AsyncResult<Elteno.Dxp.Data.Persistence.CxxViewResult>>(model.LoadingView.GetFullView));
                ProducerReadyResult arg = ProducerReadyResult.CreateWithRegisteredProperties(model.LoadingView.FullView, model.LoadingView, table.Context.GetService<DataManager>());
                table.AddTransformations(table.Producer, arg);
              }));
            }
            catch (CanceledException ex)
            {
            }
            catch (TargetInvocationException ex)
            {
              Exception meaningfulInnerException = ExceptionHelper.GetMeaningfulInnerException((Exception) ex);
              // A cancellation wrapped by reflection is handled like a direct one, with no error
              // dialog.
              if (meaningfulInnerException is CanceledException)
                return;
              ErrorDialog.ShowDialog(Resources.InsertTransformations_DialogTitle, Resources.InsertTransformations_CouldNotInsertTransformations, meaningfulInnerException);
              return;
            }
            catch (ImportException ex)
            {
              ErrorDialog.ShowDialog(Resources.InsertTransformations_DialogTitle, Resources.InsertTransformations_CouldNotInsertTransformations, (Exception) ex);
              return;
            }
          }
        }
      }
      finally
      {
        // Runs even on cancel or error, so loading views made by the dialog are not left behind.
        model.LoadingView.DisposeAllLoadingViews();
      }
    }
  }
}
