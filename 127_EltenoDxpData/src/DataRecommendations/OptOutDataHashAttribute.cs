using System;

namespace Elteno.Dxp.Data.DataRecommendations
{
    /// <summary>
    /// Marks a class whose instances are left out of data hashing: their state is runtime-only
    /// (inputs of an add-data flow) and does not take part in a hash of the document's data.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    internal sealed class OptOutDataHashAttribute : Attribute
    {
    }
}
