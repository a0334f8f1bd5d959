namespace Elteno.Dxp.Internal
{
    /// <summary>
    /// Review states for ApiReviewAttribute. Approved is the default value, 0.
    /// </summary>
    internal enum ApiReviewStatus
    {
        Approved,
        PendingSpecification,
        Action,
        Investigate,
        ImproveDocumentation
    }
}
