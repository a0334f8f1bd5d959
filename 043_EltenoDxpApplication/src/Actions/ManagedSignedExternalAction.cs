/*
 * Wraps a signed external action as an undoable property of a document node, so that changes to it
 * take part in the document's undo handling. For persistence serialization the property is neither
 * written nor read, and a fresh empty property is created on load; the signed action is instead
 * loaded from an ASiC-E stream through ReadFromAsice. For any other serialization context the
 * property is written and read back as is.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.SignatureTrust;

namespace Elteno.Dxp.Application.Actions
{
    [Serializable]
    [PersistenceVersion(56, 0)]
    [PersistenceCompatibilityTypeAdded(56, 0)]
    internal class ManagedSignedExternalAction : DocumentNode
    {
        readonly UndoableProperty<SignedExternalAction> _signedExternalAction;

        public ManagedSignedExternalAction()
        {
            CreateProperty(PropertyNames.SignedExternalAction, out _signedExternalAction, null);
        }

        public ManagedSignedExternalAction(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // The persistence branch must mirror GetObjectData, which skips the property in that
            // same context.
            if (context.IsPersistenceSerialization())
            {
                CreateProperty(PropertyNames.SignedExternalAction, out _signedExternalAction, null);
            }
            else
            {
                DeserializeProperty(info, context, PropertyNames.SignedExternalAction, out _signedExternalAction);
            }
        }

        public new abstract class PropertyNames : DocumentNode.PropertyNames
        {
            protected PropertyNames() : base()
            {
            }

            public static readonly PropertyName SignedExternalAction = CreatePropertyName("SignedExternalAction");
        }

        internal SignedExternalAction SignedExternalAction
        {
            get => _signedExternalAction.Value;
            set => _signedExternalAction.Value = value;
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            if (!context.IsPersistenceSerialization())
            {
                SerializeProperty(info, context, _signedExternalAction);
            }
        }

        /// <summary>
        /// Looks up the signature trust service from the node's context and lets the signed action
        /// judge its own trust against it.
        /// </summary>
        public bool IsTrusted()
        {
            var sts = Context.GetService<SignatureTrustService>();
            return SignedExternalAction.IsTrusted(sts);
        }

        /// <summary>
        /// Replaces the current value through the property setter, so the change goes through the
        /// undoable property.
        /// </summary>
        internal void ReadFromAsice(Stream stream, PersistenceManager pm, string signatureVersion)
        {
            SignedExternalAction = Elteno.Dxp.Application.Actions.SignedExternalAction.ReadFromAsice(pm, stream, signatureVersion);
        }
    }
}
