using System;
using System.Diagnostics;

namespace Elteno.Dxp.Internal.Contracts
{
    /// <summary>
    /// Allows a class to expose methods that provide argument validation
    /// logic for a set of related methods.
    /// </summary>
    [Conditional("CONTRACTS_FULL")]
    [AttributeUsage(AttributeTargets.Method, AllowMultiple=false)]
    internal sealed class ContractArgumentValidatorAttribute : Attribute
    {
    }
}
