/*
 * Declares an internal delegate that judges an ICredentials object, answering true or false.
 */
using Elteno.Dxp.Data.NameMappers;
using Elteno.Dxp.Framework.DocumentModel;

#pragma warning disable 1591

namespace Elteno.Dxp.Data.DataFunctions
{
    internal delegate bool ValidateCredentials(System.Net.ICredentials credentials);
}
