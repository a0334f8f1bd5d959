using System;

namespace Composite.Data.Types
{
    /// <summary>
    /// A value that goes to the server as a SQL TIME: WireEncoder writes the time of day of the
    /// DateTime it holds.
    /// </summary>
    internal struct CompositeTime
    {
        private readonly DateTime mValue;

        public CompositeTime(DateTime value)
        {
            mValue = value;
        }

        public DateTime GetDateTime()
        {
            return mValue;
        }
    }
}
