/*
 * Abstract lookup from user certificates to the server user owning each.
 */
using System.Collections.Generic;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Framework.SignatureTrust
{
    internal abstract class ServerUsersForCertsServiceBase
    {
        public abstract Dictionary<UserCertificate, UserInfo> GetUsersForCerts(Set<UserCertificate> certificates);
    }
}
