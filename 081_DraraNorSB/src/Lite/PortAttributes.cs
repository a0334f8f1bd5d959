using System;

namespace DraraNor.SB.Lite
{
    /// <summary>
    /// Marks a class that holds only part of its full counterpart.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    internal class TruncatedClassAttribute : Attribute
    {
        /// <summary>
        /// Carries no data; only its presence on a class matters.
        /// </summary>
        public TruncatedClassAttribute()
        {
        }
    }

    /// <summary>
    /// Marks a class that was written by hand rather than generated.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    internal class ManualPortAttribute : Attribute
    {
        /// <summary>
        /// Carries no data; only its presence on a class matters.
        /// </summary>
        public ManualPortAttribute()
        {
        }
    }
}
