/*
 * Holds an error description and an optional inner context, which it owns. It does not override
 * GetValue, so it reports every key as undefined. Cloning copies the inner context deeply, and
 * disposing releases that inner context.
 */
namespace Elteno.Dxp.Application.Export.PreparedExportReport
{
    internal class ExportSheetExceptionContext : ExportSheetContext
    {
        private readonly string errorDescription;
        private ExportSheetContext innerContext;

        internal ExportSheetExceptionContext(string errorDescription, ExportSheetContext innerContext)
        {
            this.errorDescription = errorDescription;
            this.innerContext = innerContext;
        }

        internal ExportSheetExceptionContext(string errorDescription)
            : this(errorDescription, null)
        {
        }

        internal ExportSheetContext InnerContext { get { return this.innerContext; } }

        internal string ErrorDescription { get { return this.errorDescription; } }

        /// <summary>
        /// Each clone gets its own inner context, so disposing one copy leaves the other usable.
        /// </summary>
        internal override ExportSheetContext Clone()
        {
            return new ExportSheetExceptionContext(this.errorDescription, this.innerContext != null ? this.innerContext.Clone() : null);
        }

        /// <summary>
        /// The inner context is disposed and the field set to null, so a second Dispose does
        /// nothing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (innerContext != null)
                {
                    this.innerContext.Dispose();
                    this.innerContext = null;
                }
            }
            base.Dispose(disposing);
        }
    }
}
