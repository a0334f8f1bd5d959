/*
 * Carries two choices for opening a crash dump, an undo setting and whether views are created.
 * Both are fixed at construction and exposed read-only through the two properties.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application
{
    [DoNotUseOutsideAssembly]
    internal class OpenCrashDumpOptions
    {
        private readonly OpenCrashDumpUndoOptions undoOptions;

        private readonly bool createViews;

        public OpenCrashDumpOptions(OpenCrashDumpUndoOptions undoOptions, bool createViews)
        {
            this.undoOptions = undoOptions;
            this.createViews = createViews;
        }

        public OpenCrashDumpUndoOptions UndoOptions
        {
            get { return undoOptions; }
        }

        public bool CreateViews
        {
            get { return createViews; }
        }
    }
}
