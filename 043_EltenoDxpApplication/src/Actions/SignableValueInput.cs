/*
 * Describes one signable action input whose value comes from a value source and is interpreted
 * through a type handler. It round-trips through versioned serialization, verifies that a signed
 * copy matches it field by field, and passes managed-expression collection on to its source. Data
 * persisted before version 60 stored a primitive parameter type instead of a type handler, so both
 * the reading constructor and GetObjectData branch on version 60.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Data.Expressions;

namespace Elteno.Dxp.Application.Actions
{
    [Serializable]
    [PersistenceVersion(60, 0)]
    [PersistenceCompatibilityTypeAdded(56,0)]
    [PersistenceCompatibilityFieldRemoved(60,0, "ParameterType", typeof(PrimitiveParameterType))] 
    [PersistenceCompatibilityFieldAdded(60,0, "TypeHandler", typeof(TypeHandler))]
    internal sealed class SignableValueInput : SignableExternalActionInput
    {
        /// <summary>
        /// For formats older than 60 only this handler's ParameterType is persisted, and a handler
        /// is rebuilt from it on load.
        /// </summary>
        private readonly TypeHandler typeHandler;
        private readonly SignableValueSource source;

        /// <summary>
        /// Creates a new signable value input.
        /// </summary>
        /// <param name="name">The name of the input.</param>
        /// <param name="description">The description of the input.</param>
        public SignableValueInput(string name, string description, SignableValueSource source, bool required, TypeHandler typeHandler)
            : base(name, required, description)
        {
            this.source = source; 
            this.typeHandler = typeHandler;
        }

        public SignableValueInput(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            source = info.GetValue<SignableValueSource>("Source"); 
            // Example: data persisted at version 59 has no TypeHandler entry, so its ParameterType
            // is read and turned into a handler with TypeHandler.Create; data at 60 or later reads
            // the handler directly.
            if (context.GetPersistedVersion(info, typeof(SignableValueInput)).IsLessThan(60, 0))
            {
                var oldParameterType = info.GetValue<PrimitiveParameterType>("ParameterType"); 
                typeHandler = TypeHandler.Create(oldParameterType);     
            }
            else
            {
                typeHandler = info.GetValue<TypeHandler>("TypeHandler");
            }
        }

        protected override void VerifyConsistencyCore(ConsistencyVerificationContext context, SignableNode signedSignable, string fileFormatVersion)
        {
            base.VerifyConsistencyCore(context, signedSignable, fileFormatVersion);
            // The signed copy must be the same concrete type; on a mismatch a TypeDiffer error is
            // recorded and the remaining comparisons are skipped because its fields cannot be
            // read.
            var inconsistentSignable = signedSignable as SignableValueInput;
            if (inconsistentSignable == null)
            {
                context.AddError(InconsistentReason.TypeDiffer, $"{GetType()} != {signedSignable.GetType()}");
                return;
            }

            // The frame attributes any errors raised by the source comparison to the source field.
            using (context.NewFrame("source", source?.GetType()))
            {
                source.VerifyConsistency(context, inconsistentSignable.source, fileFormatVersion);
            }
            SignableNode.AddErrorIfNotEqual(context, this.typeHandler, inconsistentSignable.typeHandler, nameof(this.typeHandler));
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Source", source);
            // Mirrors the reading constructor: writing for a version below 60 stores the legacy
            // ParameterType taken from the handler, so older readers find the field they expect.
            if (context.GetPersistingVersion().IsGreaterThanOrEqual(60, 0))
            {
                info.AddValue("TypeHandler", typeHandler); 
            } else
            {
                info.AddValue("ParameterType", this.typeHandler.ParameterType);
            }
            
        }

        public override void AddManagedExpressions(List<SignableManagedExpression> managedExpressions)
        {
            // Only the source contributes expressions; with no source the list is left unchanged.
            source?.AddManagedExpressions(managedExpressions);
        }
    }
}
