using System;

namespace DraraNor.LiveView.API
{
    /// <summary>
    /// Base of the event arguments that a query result raises.
    /// </summary>
    public class QueryEventArgs : EventArgs
    {
    }
}
