/*
 * Collects consistency errors during a check that descends through fields, and records the current
 * field path with each error. Callers open a frame with NewFrame, usually in a using block, for
 * each field they enter. AddError snapshots the open frames, and GetVerificationResult turns the
 * collected errors into a result. The table and column substitution maps are only stored and
 * exposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Elteno.Dxp.Framework.DocumentModel
{
    internal class ConsistencyVerificationContext
    {
        private readonly Dictionary<string, string> columnSubstitution;
        private readonly Dictionary<string, string> tableSubstitution;

        private readonly Stack<StackFrame> callStack =
            new Stack<StackFrame>();

        private readonly List<ConsistencyError> errors =
            new List<ConsistencyError>();

        public ConsistencyVerificationContext(Dictionary<string, string> tableSubstitution,
                                              Dictionary<string, string> columnSubstitution)
        {
            this.tableSubstitution = tableSubstitution;
            this.columnSubstitution = columnSubstitution;
        }

        public Dictionary<string, string> ColumnSubstitution => this.columnSubstitution;

        public Dictionary<string, string> TableSubstitution => this.tableSubstitution;

        public void AddError(InconsistentReason reason, string details = "")
        {
            // Enumerating a Stack yields the newest frame first, so the stored path runs from the
            // innermost field outward, matching the "<=" joining in ConsistencyError.
            var stack = callStack.Select(item => (item.FieldName, item.Type.ToString())).ToList();
            var error = new ConsistencyError(reason, stack, details);
            errors.Add(error);
        }

        public void AddErrorTODO()
        {
            AddError(InconsistentReason.TODO);
        }

        public ConsistencyVerificationResult GetVerificationResult()
        {
            if (errors.Any())
            {
                return ConsistencyVerificationResult.CreateInconsistent(errors);
            }

            return ConsistencyVerificationResult.CreateConsistent();
        }

        /// <summary>
        /// The frame is pushed at once, and disposing the returned object pops the top frame.
        /// Frames must therefore be disposed in reverse order of creation, or the wrong frame is
        /// removed.
        /// </summary>
        public IDisposable NewFrame(string name, Type type)
        {
            return new StackContext(new StackFrame { FieldName = name, Type = type }, this);
        }

        public void AddTypeError(SignableNode signableNode, SignableNode otherSignableNode)
        {
            // otherSignableNode may be null and is then reported as "null". signableNode is
            // dereferenced directly and must not be null.
            AddError(InconsistentReason.TypeError,
                     string.Format("{0} cannot be cast to {1}",
                                   otherSignableNode?.GetType().ToString() ?? "null", signableNode.GetType()));
        }

        private class StackFrame
        {
            public Type Type { get; set; }

            public string FieldName { get; set; }
        }

        private sealed class StackContext : IDisposable
        {
            private readonly ConsistencyVerificationContext owner;

            public StackContext(StackFrame frame, ConsistencyVerificationContext owner)
            {
                this.owner = owner;
                this.owner.callStack.Push(frame);
            }

            public void Dispose()
            {
                this.owner.callStack.Pop();
            }
        }
    }
}
