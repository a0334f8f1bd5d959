/*
 * Wraps one DataFunctionExpressionFunction in a document node so it can be kept in an undoable
 * property, saved with the document, and managed as a script whose trust approval can change. The
 * value lives in a single UndoableProperty. The public constructor creates it, the serialization
 * constructor restores it, and GetObjectData writes it back. Every IManagedScript member reads the
 * current value. Approval changes build a new value and assign it through the Value setter, so
 * they pass the same name check as any other replacement.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.ScriptTrust;

using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.DataFunctions {
    [Serializable]
    [PersistenceVersion(14, 0)]
    internal sealed class DataFunctionExpressionFunctionNode : DocumentNode, IManagedScript {
        public new abstract class PropertyNames : DocumentNode.PropertyNames {
            protected PropertyNames() { }
            public static readonly PropertyName Value = CreatePropertyName("Value");
        }

        private readonly UndoableProperty<DataFunctionExpressionFunction> value;

        public DataFunctionExpressionFunctionNode(DataFunctionExpressionFunction function) {
            this.CreateProperty(PropertyNames.Value, out this.value, function);
        }

        /// <summary>
        /// Deserialization constructor: the base restores node state first, then the property is
        /// read back under PropertyNames.Value, the same name GetObjectData writes it with.
        /// </summary>
        private DataFunctionExpressionFunctionNode(SerializationInfo info, StreamingContext context) : base(info, context) {
            this.DeserializeProperty(info, context, PropertyNames.Value, out this.value);
        }

        public DataFunctionExpressionFunction Value {
            get { return this.value.Value; }
            set {
                // A replacement must keep the Name. For example, assigning a function named "b" to
                // a node holding "a" throws, so renaming needs a new node. The comparison is plain
                // string inequality, so names that differ only in case count as different.
                if (this.value.Value.Name != value.Name) {
                    throw ExceptionHelper.InvalidOperation("The name of the expression function cannot be changed, create a new node instead.");
                }
                this.value.Value = value;
            }
        }

        /// <summary>
        /// Called when this object is being serialized.
        /// </summary>
        /// <param name="info">A <see cref="SerializationInfo"/> to serialize this object to.</param>
        /// <param name="context">A <see cref="StreamingContext"/> describing the serialization.</param>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
            base.GetObjectData(info, context);
            this.SerializeProperty(info, context, this.value);
        }

        /// <inheritdoc />
        public IManagedScript AsDaldatroScript() {
            // Exposes this node as a script only when the wrapped function is flagged
            // IsDaldatroScript; otherwise callers get null.
            if (!this.Value.IsDaldatroScript) {
                return null;
            }
            return this;
        }

        /// <inheritdoc />
        public IEnumerable<DocumentNode> GetLocations() {
            // The node itself is the only location reported.
            yield return this;
        }

        /// <inheritdoc />
        public void AddAdditionalApprovalForCurrentUser() {
            // The value returns a new instance with the approval added, and assigning it goes
            // through the Value setter. The setter accepts it because the name is unchanged.
            this.Value = this.Value.WithAdditionalApprovalForCurrentUser();
        }

        /// <inheritdoc />
        public void RemoveAdditionalApprovalForCurrentUser() {
            this.Value = this.Value.WithRevokedApprovalForCurrentUser();
        }

        public string DisplayName { get { return Value.Name; } }

        public string Description { get { return Value.Description; } }

        public TypeIdentifier ServiceType { get { return Value.TypeIdentifier; } }

        public string ScriptCode { get { return Value.Script; } }

        public ScriptTrustApproval TrustApproval { get { return Value.TrustApproval; } }

        /// <summary>
        /// The wrapped value itself serves as the trust identity.
        /// </summary>
        public IApprovedScriptTrustIdentity Identity { get { return this.Value; } }
    }
}
