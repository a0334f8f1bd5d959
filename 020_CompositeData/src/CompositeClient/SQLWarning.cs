using System;
using System.Threading;

namespace Composite.Data.CompositeClient;

/// <summary>
/// Warning that links into a singly linked chain through next, so several warnings can be reported
/// from one call.
/// </summary>
public class SQLWarning : ApplicationException
{
    private volatile SQLWarning next;

    public SQLWarning()
    {
    }

    public SQLWarning(string message) : base(message)
    {
    }

    public SQLWarning(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    public SQLWarning getNextWarning()
    {
        return next;
    }

    public void setNextWarning(SQLWarning ex)
    {
        // Walks to the current tail and appends there, so a warning passed in is added after every
        // warning already linked.
        var nextWarning = this;

        // some synchronization in regard to parallel access to the same exception
        while (true) {
            var c = nextWarning.next;
            if (c != null) {
                nextWarning = c;
                continue;
            }

            // concurrency checked so only one thread at a time can
            //   enter the if. Importantly, only one thread will pass the
            //   if with a c==null!
            if (Interlocked.CompareExchange(ref nextWarning.next, ex, null) != null) {
                nextWarning = nextWarning.next;
                continue;
            }

            break;
        }
    }
}
