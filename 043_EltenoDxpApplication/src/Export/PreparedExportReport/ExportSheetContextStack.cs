/*
 * An ordered list of export sheet contexts that fills "${Report.Key}" placeholders in header and
 * footer text. Process replaces each placeholder by asking every context for the key and joining
 * the values that are defined. It then runs the result through the expression preprocessor and
 * collects its error messages. Push and Pop must pair in last-in, first-out order. Dispose
 * disposes every context the stack holds and leaves the list null.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Elteno.Dxp.Data.Expressions.Preprocessing;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Export.PreparedExportReport
{
    internal class ExportSheetContextStack : IDisposable
    {
        private DisposeTracker disposeTracker;
        private readonly object syncLock = new object();
        private List<ExportSheetContext> contexts = new List<ExportSheetContext>();

        internal ExportSheetContextStack()
        {
            this.disposeTracker = DisposeTrackerLog<ExportSheetContextStack>.CreateDisposeTracker();
        }

        internal ExportSheetContext[] Contexts
        {
            get
            {
                lock (syncLock)
                {
                    // The property returns a copy so callers can enumerate it without holding the
                    // lock. After Dispose it returns null.
                    return contexts != null ? contexts.ToArray() : null;
                }
            }
        }

        public void Dispose()
        {
            DisposeTracker.DisposeAndClear(ref disposeTracker);
            lock (syncLock)
            {
                if (contexts != null)
                {
                    foreach (var context in contexts)
                    {
                        context.Dispose();
                    }
                    contexts = null;
                }
            }
        }

        private string EvaluateMatch(Match match)
        {
            if (!match.Success) { return string.Empty; }
            var matchText = match.Groups[1].Value;
            var c = contexts;
            if (c == null) { return string.Empty; }
            // Contexts are asked in push order. For example, with filter contexts holding "A" and
            // "B" plus an info context, "${Report.Filter}" yields "A, B", because the info context
            // returns the sentinel for that key and is skipped.
            var valueList = c.Select(context => context.GetValue(matchText)).Where(x => x != ExportSheetContext.MethodNotDefined);
            return string.Join(", ", valueList);
        }

        internal string Process(string text, DocumentNode preprocessorContext, out List<string> errors)
        {
            // Only the listed keys are replaced here. Any other "${...}" text is left for the
            // preprocessor below.
            var regEx = "\\${Report.(Bookmark|Filter|FilterSettings|PageNumber|PageCount|PageTitle|Title|Date|Time|User|DefaultFooter)}";
            text = Regex.Replace(text, regEx, EvaluateMatch);

            var preprocessHandler = new Preprocessor(text, PreprocessorContext.From(preprocessorContext, string.Empty));
            text = preprocessHandler.Preprocess();
            // The preprocessor errors are reduced to their messages. The overload below throws
            // them away.
            errors = preprocessHandler.Errors.Select(ppe => ppe.Message).ToList();
            return text;
        }

        internal string Process(string text, DocumentNode preprocessorContext)
        {
            List<string> errors;
            return Process(text, preprocessorContext, out errors);
        }

        internal ExportSheetContextStack Clone()
        {
            var clone = new ExportSheetContextStack();
            foreach (var item in contexts)
            {
                clone.Push(item.Clone());
            }
            return clone;
        }

        internal void Push(ExportSheetContext context)
        {
            contexts.Add(context);
        }

        /// <summary>
        /// Pop only succeeds when the given context is the last one pushed. A mismatch throws, so
        /// nested scopes must unwind in reverse order.
        /// </summary>
        internal void Pop(ExportSheetContext context)
        {
            if (contexts.LastOrDefault() != context)
            {
                throw ExceptionHelper.InvalidOperation("Wrong context on top of stack");
            }
            contexts.Remove(context);
        }
    }
}
