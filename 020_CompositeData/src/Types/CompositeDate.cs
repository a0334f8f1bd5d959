using System;

namespace Composite.Data.Types
{
    /// <summary>
    /// A value that goes to the server as a SQL DATE: WireEncoder writes the date part of the
    /// DateTime it holds.
    /// </summary>
    internal struct CompositeDate
    {
        private readonly DateTime mValue;

        public CompositeDate(DateTime value)
        {
            mValue = value;
        }

        public DateTime GetDateTime()
        {
            return mValue;
        }
    }
}
