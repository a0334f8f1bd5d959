/*
 * Wraps an implementation object that runs a select statement, or reads one row of one column, and
 * passes its reader, codes, timings and diagnostic outputs straight through. Each constructor
 * hooks Cancel to the current progress so that a progress cancellation reaches the running query,
 * then sets the locale from the current culture. Execute and CreateView report a Cancelled status
 * back to the progress service before returning it. Dispose releases the cancel registrations,
 * then the implementation.
 */
using System;
using System.Threading;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Cxx
{
    internal sealed class CxxQueryExecutor : IDisposable
    {
        private readonly CxxQueryExecutorImpl impl;
        /// <summary>
        /// Collects the cancel registrations made by the constructors and by SetCancelToken so
        /// Dispose can release them together.
        /// </summary>
        private readonly DisposableCollection toDispose = new DisposableCollection();

        public CxxQueryExecutor(CxxSession session, CxxSelectStatement expression, CxxQueryExecutionContext context = null, bool takeOwnership = true)
        {
            // Ownership is forced on when no context was passed, because the context is then
            // created here; only a caller-supplied context with takeOwnership false yields false.
            impl = new CxxQueryExecutorImpl(session, expression, context ?? new CxxQueryExecutionContext(session), takeOwnership || context == null);
            toDispose.Add(ProgressService.CurrentProgress.RegisterCancelCallback(Cancel));
            impl.SetLocale(Localization.CurrentCulture.Name);
        }

        public CxxQueryExecutor(CxxSession session, CxxSelectStatement expression, CxxQueryExecutorFlags flags, CxxQueryExecutionContext context = null, bool takeOwnership = true)
        {
            impl = new CxxQueryExecutorImpl(session, expression, flags, context ?? new CxxQueryExecutionContext(session), takeOwnership || context == null);
            toDispose.Add(ProgressService.CurrentProgress.RegisterCancelCallback(Cancel));
            impl.SetLocale(Localization.CurrentCulture.Name);
        }

        /// <summary>
        /// Targets one column at rowIndex; it takes no context or ownership, unlike the statement
        /// constructors.
        /// </summary>
        public CxxQueryExecutor(CxxSession session, CxxColumnId column, int rowIndex)
        {
            impl = new CxxQueryExecutorImpl(session, column, rowIndex);
            toDispose.Add(ProgressService.CurrentProgress.RegisterCancelCallback(Cancel));
            impl.SetLocale(Localization.CurrentCulture.Name);
        }

        public CxxReader Reader
        {
            get { return impl.Reader; }
        }

        public CxxQueryExecutionInfoCodes InfoCodes
        {
            get { return impl.InfoCodes; }
        }

        public CxxQueryExecutionErrorCodes ErrorCodes
        {
            get { return impl.ErrorCodes; }
        }

        public void SetCancelToken(CancellationToken token)
        {
            // Each call adds another registration, so calling it with several tokens lets any of
            // them cancel the query.
            toDispose.Add(token.Register(Cancel));
        }

        public void Cancel()
        {
            impl.Cancel();
        }

        public CxxQueryExecutionStatus Execute()
        {
            var status = impl.Execute();
            if (status == CxxQueryExecutionStatus.Cancelled)
            {
                // Lets the progress service act on its own cancellation state; the status is still
                // returned if this call returns normally.
                ProgressService.CurrentProgress.CheckCancel();
            }
            return status;
        }

        public CxxQueryExecutionStatus CreateView()
        {
            var status = impl.CreateView();
            if (status == CxxQueryExecutionStatus.Cancelled)
            {
                ProgressService.CurrentProgress.CheckCancel();
            }
            return status;
        }

        public CxxTableId GetMaterializedTable()
        {
            return impl.GetMaterializedTable();
        }

        public double GetTotalExecutionTime()
        {
            return impl.GetTotalExecutionTime();
        }

        public double GetOverheadTime()
        {
            return impl.GetOverheadTime();
        }

        public string[] GetRuleDots()
        {
            return impl.GetRuleDots();
        }

        public string GetTimingDot()
        {
            return impl.GetTimingDot();
        }

        #region IDisposable Members

        public void Dispose()
        {
            // Registrations are released before the implementation is disposed, so a late cancel
            // is not routed to an already disposed implementation.
            toDispose.Dispose();
            impl.Dispose();
        }

        #endregion

        public override string ToString()
        {
            return impl.ToString();
        }
    }
}
