/*
 * Ordered document-node list of curve fit result containers that also exposes its items through
 * the ICurveFitResultContainer interface. Serialization adds nothing beyond what the base list
 * stores.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.FittingModels
{
    [DoNotUseOutsideAssembly]
    [PersistenceVersion(3, 0)]
    internal class CurveFitResultContainerCollection : DocumentNodeList<CurveFitResultContainer>, ICurveFitResultContainerCollection
    {
        public CurveFitResultContainerCollection()
        {
        }

        #region Persistence and serialization

        /// <summary>
        /// Called for nodes to initialize themselves after deserialization.
        /// </summary>
        /// <param name="info">Contains the data provided in <see cref="GetObjectData" /> in a property bag.</param>
        /// <param name="context">Provides streaming context information.</param>
        protected CurveFitResultContainerCollection(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
        
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        #endregion

        /// <summary>
        /// Wraps the base enumerator and yields each container as the interface. The using disposes
        /// the base enumerator when enumeration ends or the caller disposes early.
        /// </summary>
        IEnumerator<ICurveFitResultContainer> IEnumerable<ICurveFitResultContainer>.GetEnumerator()
        {
            using (IEnumerator<CurveFitResultContainer> e = base.GetEnumerator())
            {
                while (e.MoveNext())
                {
                    yield return e.Current;
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            // The non-generic form hands out the base enumerator directly.
            return base.GetEnumerator();
        }
    }
}
