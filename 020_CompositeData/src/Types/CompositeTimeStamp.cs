using System;

namespace Composite.Data.Types
{
    /// <summary>
    /// A value that goes to the server as a SQL TIMESTAMP: WireEncoder writes the date and time of the
    /// DateTime it holds.
    /// </summary>
    internal struct CompositeTimeStamp
    {
        private readonly DateTime mValue;

        public CompositeTimeStamp(DateTime value)
        {
            mValue = value;
        }

        public DateTime GetDateTime()
        {
            return mValue;
        }
    }
}
