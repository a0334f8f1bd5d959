using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Data.Expressions;

namespace Elteno.Dxp.Application.Actions
{
    /// <summary>
    /// Base class for value sources.
    /// </summary>
    [Serializable]
    [PersistenceVersion(56,0)] 
    [PersistenceCompatibilityTypeAdded(56,0)]
    internal abstract class SignableValueSource : SignableNode
    {
        /// <summary>
        /// Implementations append their expressions to the caller's list rather than returning a
        /// new one.
        /// </summary>
        public abstract void AddManagedExpressions(List<SignableManagedExpression> mangedExpressions);

        /// <summary>
        /// Creates a new signable value source.
        /// </summary>
        protected SignableValueSource()
        {
        }

        /// <summary>
        /// Creates a new signable value source.
        /// </summary>
        protected SignableValueSource(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Adds no fields of its own; derived sources must still call this so the base node data is
        /// written.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
    }
}
