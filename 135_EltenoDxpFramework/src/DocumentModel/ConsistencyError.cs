/*
 * Holds one inconsistency found by a consistency check: a reason, the chain of field frames where
 * it was found, and optional details. GetLogMessage turns these into a single log line.
 */
using System.Collections.Generic;
using System.Linq;

namespace Elteno.Dxp.Framework.DocumentModel
{
    internal class ConsistencyError
    {
        internal ConsistencyError(InconsistentReason reason, List<(string, string)> stack, string details = "")
        {
            Reason = reason;
            Stack = stack;
            Details = details;
        }

        /// <summary>
        /// The parameterless form defaults to EqualsDiffer with an empty stack and empty details.
        /// </summary>
        internal ConsistencyError()
            : this(InconsistentReason.EqualsDiffer, new List<(string, string)>())
        {
        }

        public InconsistentReason Reason { get; }

        public List<(string, string)> Stack { get; }

        public string Details { get; }

        /// <summary>
        /// This two-value form leaves out the details.
        /// </summary>
        internal void Deconstruct(out List<(string, string)> stack, out InconsistentReason reason)
        {
            stack = Stack;
            reason = Reason;
        }

        internal void Deconstruct(out List<(string, string)> stack, out InconsistentReason reason, out string details)
        {
            stack = Stack;
            reason = Reason;
            details = Details;
        }

        /// <summary>
        /// For example, CountDiffer with details "3 vs 4" and stack
        /// [("Columns","Table"),("Root","Doc")] gives "Count differs (3 vs 4) at
        /// Columns(Table)&lt;=Root(Doc)". Empty details still print "()".
        /// </summary>
        public string GetLogMessage()
        {
            (var stack, var cause, var details) = this;
            return ReasonToLogString(cause) + " (" + details + ") at " + PrintStack(stack);
        }

        private static string ReasonToLogString(InconsistentReason reason)
        {
            switch (reason)
            {
                case InconsistentReason.EqualsDiffer:
                    return "Property differs";
                case InconsistentReason.CountDiffer:
                    return "Count differs";
                case InconsistentReason.TypeDiffer:
                    return "Type differs";
                case InconsistentReason.RenameDiffer:
                    return "Expression differs after renames";
                case InconsistentReason.MissingReference:
                    return "Reference missing";
                case InconsistentReason.TypeError:
                    return "Type cast error";
                case InconsistentReason.FieldCountDiffer:
                    return "The number of serialized fields differs";
                case InconsistentReason.MissingField:
                    return "A serialized field is missing";
                default:
                    return string.Format("Inconsistent ({0})", reason);
            }
        }

        private string PrintStack(List<(string, string)> stack)
        {
            // The index from this Select overload is ignored, and an empty stack yields an empty
            // string.
            return string.Join("<=", stack.Select((((string, string) f, int _) => $"{f.Item1}({f.Item2})")));
        }
    }
}
