using System;
using System.Diagnostics;

namespace Elteno.Dxp.Internal.Contracts
{
    /// <summary>
    /// Allows a class to expose common combinations of contract 
    /// requirements as a single contract method.
    /// </summary>
    [Conditional("CONTRACTS_FULL")]
    [AttributeUsage(AttributeTargets.Method, AllowMultiple=false)]
    internal sealed class ContractAbbreviatorAttribute : Attribute
    {
    }
}
