using System;
using System.Runtime.CompilerServices;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.DataProperties
{
    internal interface IDataPropertyContainerOwner
    {
        /// <summary>
        /// DataPropertyClass selects which set of registry properties applies to this owner.
        /// </summary>
        DataPropertyClass DataPropertyClass { get; }
        /// <summary>
        /// Guid that tells this owner apart from others.
        /// </summary>
        Guid OwnerIdentifier { get; }
        /// <summary>
        /// The overrides object must never be null
        /// 
        /// It may be Immutable or not.
        /// </summary>
        DataPropertyContainerOverrides Overrides { get; }
    }
}
