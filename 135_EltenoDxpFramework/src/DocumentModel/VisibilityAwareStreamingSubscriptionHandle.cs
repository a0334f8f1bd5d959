/*
 * Wraps a streaming subscription so it can be stopped while the analysis view is hidden and
 * recreated when it is shown again. The factory is kept and called once during construction. When
 * the feature toggle is on, each VisibleChanged event disposes the current subscription and calls
 * the factory again only if the view became visible. Disposing unhooks the event and disposes
 * whatever subscription is live.
 */
using System;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel;

internal class VisibilityAwareStreamingSubscriptionHandle : StreamingSubscriptionHandle
{
    private readonly Func<StreamingSubscriptionHandle> createSubscription;
    private readonly AnalysisView analysisView;
    private StreamingSubscriptionHandle subscription;

    public VisibilityAwareStreamingSubscriptionHandle(Func<StreamingSubscriptionHandle> createSubscription, DocumentView documentView)
    {
        Robustness.ValidateArgumentNotNull(nameof(createSubscription), createSubscription);
        Robustness.ValidateArgumentNotNull(nameof(documentView), documentView);

        this.createSubscription = createSubscription;
        this.analysisView = documentView.AnalysisView;
        if (FeatureToggles.StopStreamingWhenNotVisible)
        {
            analysisView.VisibleChanged += OnVisibleChanged;
        }
        subscription = createSubscription();
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        if (disposing)
        {
            analysisView.VisibleChanged -= OnVisibleChanged;
            subscription?.Dispose();
            subscription = null;
        }
    }

    private void OnVisibleChanged(object sender, bool visible)
    {
        // Disposing first means a repeated visible=true event replaces the subscription rather
        // than stacking a second one.
        if (subscription != null)
        {
            subscription.Dispose();
            subscription = null;
        }

        if (visible)
        {
            subscription = createSubscription();
        }
    }
}
