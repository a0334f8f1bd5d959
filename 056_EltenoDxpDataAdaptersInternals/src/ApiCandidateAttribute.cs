/*
 * Repeatable, parameterless marker attribute for any target, emitted only where UNIT_TEST is
 * defined.
 */
using System;
using System.Diagnostics;

namespace Elteno.Dxp.Data.Adapters.Internals
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    [Conditional("UNIT_TEST")]
    internal sealed class ApiCandidateAttribute : Attribute
    {
        public ApiCandidateAttribute()
        {
        }
    }
}
