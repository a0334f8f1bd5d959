/*
 * Keeps a stack of operation contexts for each async flow. Each context has a random id, which is
 * sent as an HTTP header, and a server base URI that is pinned for load balancing. Create pushes a
 * context onto the stack, Dispose pops one, and Apply installs a single context when none is
 * active. The stack is immutable and held in an AsyncLocal, so every push or pop stores a new
 * value. Child async flows work on their own copy, and their changes never reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using log4net;

using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Services.Http;

internal class HttpOperationContext : IDisposable
{
    #region Public method

    // All requests which are not initiated by the user, fox example automatic login, will get a new context
    public static HttpOperationContext Current
    {
        get
        {
            var currentContext = CurrentContexts;
            // Returns null both when the flow has never had a stack and when its stack is empty;
            // otherwise the top is the last item.
            if (currentContext == null || currentContext.IsEmpty)
            {
                return null;
            }

            return currentContext.Peek();
        }
    }

    public const string HttpHeader = "Elteno.OperationId";

    private static readonly AsyncLocal<ImmutableContextStack> asyncLocalContext = new();

    private static readonly ILog Log = LogManager.GetLogger(typeof(HttpOperationContext));

    private HttpOperationContext()
    {
        OperationId = Guid.NewGuid();
    }

    private static ImmutableContextStack CurrentContexts
    {
        get
        {
            return asyncLocalContext.Value;
        }

        set
        {
            asyncLocalContext.Value = value;
        }
    }

    internal Guid OperationId { get; }

    internal Uri EltenoServerBaseUri { get; set; }

    internal bool OperationInitiated { get; set; }

    public static HttpOperationContext Create()
    {
        HttpOperationContext context = new();

        // The first context in a flow starts a new one-item stack; later ones are pushed as a new
        // copy.
        CurrentContexts = CurrentContexts == null
            ? ImmutableContextStack.Create(context)
            : CurrentContexts.Push(context);

        if (EltenoHttpClient.HttpTraceEnabled(Log))
        {
            Log.Debug($"New operation context {context.OperationId} is created");
        }

        return context;
    }

    /// <summary>
    /// The first call for a context stores serverBaseUri and returns false, so the caller uses its
    /// own URI. Later calls return the stored URI. For example, a call with A stores A and returns
    /// false; a later call with B returns true with A.
    /// </summary>
    public static bool TryGetLoadBalancingUriCurrentContextIfOne(Uri serverBaseUri, out Uri uriFromContext)
    {
        uriFromContext = null;

        HttpOperationContext context = Current;
        if (context == null)
        {
            return false;
        }

        if (context.EltenoServerBaseUri == null)
        {
            context.EltenoServerBaseUri = serverBaseUri;
            if (EltenoHttpClient.HttpTraceEnabled(Log))
            {
                Log.Debug($"Load Balanced to {serverBaseUri} with new operation context {context.OperationId}.");
            }

            // Adding an operation context
            return false;
        }

        // Marks the pinned URI as reused, after which WillDoRetryOnServerRequest no longer clears
        // it.
        context.OperationInitiated = true;
        uriFromContext = context.EltenoServerBaseUri;
        if (EltenoHttpClient.HttpTraceEnabled(Log))
        {
            Log.Debug($"Load Balanced, using current operation context {context.OperationId} to {context.EltenoServerBaseUri}.");
        }

        return true;
    }

    #endregion

    #region IDisposable Members

    public static void Apply(HttpOperationContext context)
    {
        Robustness.ValidateArgumentNotNull(nameof(context), context);
        // Only valid when no context is active, because it replaces the flow's whole stack with
        // this one context.
        Robustness.Validate(Current == null, "There is already an active context.");

        CurrentContexts = ImmutableContextStack.Create(context);

        if (EltenoHttpClient.HttpTraceEnabled(Log))
        {
            Log.Debug($"Operation context {context.OperationId} is applied");
        }
    }

    /// <summary>
    /// Removes the top of the stack, which is this context when contexts are disposed in the
    /// reverse order of their creation.
    /// </summary>
    public void Dispose()
    {
        ImmutableContextStack contextStack = CurrentContexts;

        if (contextStack == null)
        {
            // should not happened, but in any case dispose should not throw
            Log.Warn("Disposing OperationContext although it has not been created.");

            return;
        }

        if (!contextStack.IsEmpty)
        {
            contextStack = contextStack.Pop();
        }
        else
        {
            Log.Warn("Disposing OperationContext greater number of times than it was created.");
        }

        // An empty stack is stored as null, so the next Create starts a fresh stack and Current
        // returns null.
        if (contextStack.IsEmpty)
        {
            asyncLocalContext.Value = null;
        }
        else
        {
            CurrentContexts = contextStack;
        }

        if (EltenoHttpClient.HttpTraceEnabled(Log))
        {
            Log.Debug($"Operation context {OperationId} is disposed, contexts on the stack: {contextStack.PrintItems()}");
        }
    }

    #endregion

    /// <summary>
    /// If the first request fails before the pinned URI has been reused, the URI is cleared so the
    /// next load-balancing call can pin a different server.
    /// </summary>
    internal void WillDoRetryOnServerRequest()
    {
        if (!OperationInitiated)
        {
            Log.Debug("Reset operation context url since first request failed.");
            EltenoServerBaseUri = null;
        }
    }

    internal void SetContextHttpHeader(EltenoHttpRequest request, Uri requestUri)
    {
        Robustness.ValidateArgumentNotNull(nameof(request), request);
        // The value is OperationId in URL-friendly base64, the same value that the WCF overload
        // writes.
        request.SetHeaderValue(HttpHeader, OperationId.AsUrlFriendlyBase64String());

        if (EltenoHttpClient.IsHttpTraceEnabled)
        {
            Log.Debug($"{nameof(SetContextHttpHeader)}({requestUri}): Set {HttpHeader} header = '{OperationId.AsUrlFriendlyBase64String()}.");
        }
    }

    /// <summary>
    /// Sets the operation header on a request of the older <see cref="System.Net.HttpWebRequest"/> path.
    /// </summary>
    internal void SetContextHttpHeader(System.Net.HttpWebRequest request)
    {
        // Wraps the request so it goes through the same header and trace logic as the
        // EltenoHttpRequest overload.
        SetContextHttpHeader(EltenoHttpRequest.Wrap(request), request.RequestUri);
    }

    /// <summary>
    /// Sets the operation header on a SOAP request that WCF sends.
    /// </summary>
    internal void SetContextHttpHeader(System.ServiceModel.Channels.HttpRequestMessageProperty request, Uri requestUri)
    {
        Robustness.ValidateArgumentNotNull(nameof(request), request);
        request.Headers[HttpHeader] = OperationId.AsUrlFriendlyBase64String();

        if (EltenoHttpClient.IsHttpTraceEnabled)
        {
            Log.Debug($"{nameof(SetContextHttpHeader)}({requestUri}): Set {HttpHeader} header = '{OperationId.AsUrlFriendlyBase64String()}.");
        }
    }

    /// <summary>
    /// Each Push or Pop copies the items into a new list instead of changing this one, so a stack
    /// captured by another async flow stays unchanged. The top is the last item.
    /// </summary>
    private sealed class ImmutableContextStack
    {
        private readonly IReadOnlyList<HttpOperationContext> items;

        private ImmutableContextStack(IEnumerable<HttpOperationContext> items)
        {
            this.items = items.ToList();
        }

        public static ImmutableContextStack Create(params HttpOperationContext[] items)
        {
            return new ImmutableContextStack(items);
        }

        public bool IsEmpty => items.Count == 0;

        public HttpOperationContext Peek()
        {
            return items.LastOrDefault();
        }

        public ImmutableContextStack Push(HttpOperationContext item)
        {
            return new ImmutableContextStack(items.Concat(new[] { item }));
        }

        public ImmutableContextStack Pop()
        {
            // Drops the last item; callers check IsEmpty before popping.
            return new ImmutableContextStack(items.Take(items.Count - 1));
        }

        public string PrintItems()
        {
            // Lists the ids from bottom to top separated by commas, for Dispose's trace message.
            return string.Join(",",
                items.Select(i => i.OperationId));
        }
    }
}
