/*
 * Wraps a failure raised during serialization and records, as it propagates, the chain of fields
 * and array indices through which the faulting object was reached. Callers wrap any exception with
 * TurnIntoSerException, append steps with AddField and AddArrayIndex, and finally call
 * GetSerializationException, whose message lists that chain. Index steps are held open until a
 * field arrives to prefix them.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Persistence.Xml
{
    [DoNotUseOutsideAssemblyAttribute]
    internal class SerException : Exception
    {
        /// <summary>
        /// Top-level steps in the order they were added, which is also the order the message prints
        /// them.
        /// </summary>
        List<ReferencePathElement> refPath = new List<ReferencePathElement>();
        internal SerException(Exception e) : base("", e) {
        }

        /// <summary>
        /// An existing SerException is returned unchanged, so steps added at outer levels extend
        /// the same path instead of starting over in a new wrapper.
        /// </summary>
        internal static SerException TurnIntoSerException(Exception e) {
            if (e is SerException) {
                return (SerException)e;
            }
            else {
                return new SerException(e);
            }
        }

        internal SerializationException GetSerializationException() {
            // The wrapper's own message is empty, so the text comes from the wrapped exception,
            // followed by one line per top-level step.
            string msg = InnerException.Message + Environment.NewLine + "Object reference chain leading to the fault (closest reference first):" + Environment.NewLine + Environment.NewLine;

            foreach (ReferencePathElement r in refPath) {
                msg += r.ToString() + Environment.NewLine;
            }
            return new SerializationException(msg, InnerException);
        }

        ReferencePathElement GetTop() {
            ReferencePathElement result = null;
            if (refPath.Count > 0) {
                result = refPath[refPath.Count - 1];
            }
            return result;
        }


        internal void AddField(string typeName, string fieldName) {
            Add(new ReferencePathElementField(typeName, fieldName));
        }

        internal void AddArrayIndex(string indices) {
            Add(new ReferencePathElementIndex(indices));
        }

        /// <summary>
        /// An index step on top that still lacks an owner absorbs the new step into its predecessor
        /// chain instead of adding a new line. For example, AddArrayIndex("1"), AddArrayIndex("2"),
        /// AddField("T","f") leaves a single entry printing "    T.f[2][1]".
        /// </summary>
        void Add(ReferencePathElement elem) {
            ReferencePathElementIndex rpi = GetTop() as ReferencePathElementIndex;
            if (rpi != null && rpi.NeedsPredecessor()) {
                rpi.AddPredecessor(elem);
            }
            else {
                refPath.Add(elem);
            }
        }




        private abstract class ReferencePathElement
        {
            public ReferencePathElement pred;
            public abstract bool NeedsPredecessor();
            public void AddPredecessor(ReferencePathElement elem) {
                if (pred == null) {
                    pred = elem;
                }
                else {
                    // The new element goes to the far end of the chain, so the last-added element
                    // becomes the leftmost prefix.
                    pred.AddPredecessor(elem);
                }
            }
            public override string ToString() {
                if (pred != null) {
                    return pred.ToString();
                }
                else {
                    return string.Empty;
                }
            }
        }

        private class ReferencePathElementIndex : ReferencePathElement
        {
            public string indices;
            public ReferencePathElementIndex(string indices)
            {
                this.indices = indices;
            }

            public override string ToString()
            {
                // With no predecessor the base returns an empty string, so a lone index prints as
                // just "[indices]".
                return base.ToString() + "[" + indices + "]";
            }

            public override bool NeedsPredecessor() {
                // Stays open until the predecessor chain ends in a field; a chain made only of
                // indices still needs one.
                return pred == null || pred.NeedsPredecessor();
            }
        }

        private class ReferencePathElementField : ReferencePathElement
        {
            public string objectTypeName;
            public string fieldName;

            public ReferencePathElementField(string typeName, string fieldName)
            {
                this.objectTypeName = typeName;
                this.fieldName = fieldName;
            }

            public override string ToString() {
                return "    " + objectTypeName + "." + fieldName;
            }

            public override bool NeedsPredecessor() {
                // A field ends any chain it joins.
                return false;
            }
        }
    }
}
